/// <summary>
/// Writes bytes, integers, doubles and text into a caller-supplied byte array at a moving cursor,
/// with no growth or bounds checks, so the array must already be large enough; Buf returns that
/// same array once writing is done.
/// </summary>
public class BufferWriter
{
    private byte[] m_buffer;
    private int m_nOffset;

    public byte[] Buf { get { return m_buffer; } }

    public void Reset(byte[] buffer = null, int nOffset = 0)
    {
        // A null buffer keeps the previous array and only moves the cursor, so one array can be
        // reused.
        this.m_nOffset = nOffset;

        if (buffer != null)
        {
            this.m_buffer = buffer;
        }
    }

    public void Seek(int nPos)
    {
        this.m_nOffset = nPos;
    }

    public int Tell()
    {
        return this.m_nOffset;
    }

    public void WriteByte(byte n)
    {
        this.m_buffer[this.m_nOffset] = n;
        this.m_nOffset++;
    }

    public void WriteBytes(byte[] src, int nSrcOffset, int nSrcLength)
    {
        System.Buffer.BlockCopy(src, nSrcOffset, this.m_buffer, this.m_nOffset, nSrcLength);
        this.m_nOffset += nSrcLength;
    }

    public void WriteChar8(double n)
    {
        // Invariant culture keeps '.' as the decimal point, and each char is cut to its low byte,
        // so 1.5 writes the three bytes of "1.5".
        string text = n.ToString(System.Globalization.CultureInfo.InvariantCulture);
        for (int i = 0; i < text.Length; i++)
        {
            this.m_buffer[this.m_nOffset + i] = (byte)text[i];
        }
        this.m_nOffset += text.Length;
    }

    public void WriteChar8(int n)
    {
        string text = n.ToString();
        for (int i = 0; i < text.Length; i++)
        {
            this.m_buffer[this.m_nOffset + i] = (byte)text[i];
        }
        this.m_nOffset += text.Length;
    }

    public void WriteChar8(string str)
    {
        for (int i = 0; i < str.Length; i++)
        {
            this.m_buffer[this.m_nOffset + i] = (byte)str[i];
        }
        this.m_nOffset += str.Length;
    }

    public void WriteInt(int n)
    {
        // Lowest byte first, so 0x01020304 is written as 04 03 02 01.
        this.m_buffer[this.m_nOffset] = (byte)n;
        this.m_buffer[this.m_nOffset + 1] = (byte)(n >> 8);
        this.m_buffer[this.m_nOffset + 2] = (byte)(n >> 16);
        this.m_buffer[this.m_nOffset + 3] = (byte)(n >> 24);
        this.m_nOffset += 4;
    }

    public void WriteIntes(int[] src, int nSrcOffset, int nSrcLength)
    {
        // BlockCopy counts bytes, so int indices are scaled by 4: offset 2 and length 3 copy
        // source bytes 8 to 19.
        System.Buffer.BlockCopy(src, 4 * nSrcOffset, this.m_buffer, this.m_nOffset, 4 * nSrcLength);
        this.m_nOffset += 4 * nSrcLength;
    }

    public void WriteNumber(double n)
    {
        // The eight bytes come in the machine's byte order, as BitConverter gives them.
        System.Buffer.BlockCopy(System.BitConverter.GetBytes(n), 0, this.m_buffer, this.m_nOffset, 8);
        this.m_nOffset += 8;
    }

    public void WriteUint16(ushort n)
    {
        this.m_buffer[this.m_nOffset] = (byte)n;
        this.m_buffer[this.m_nOffset + 1] = (byte)(n >> 8);
        this.m_nOffset += 2;
    }
}

/// <summary>
/// Reads bytes and 16- and 32-bit integers in sequence from a byte array, moving one cursor forward
/// after each read; Reset sets the array and start position, Seek moves the cursor, and Tell
/// reports it.
/// </summary>
public class BufferReader
{
    private byte[] m_buffer;
    private int m_nOffset;

    public void Clear()
    {
        this.m_buffer = null;
        this.m_nOffset = 0;
    }

    public byte[] GetBuffer()
    {
        return this.m_buffer;
    }

    public byte ReadByte()
    {
        // The cursor advances by one even though the byte is returned from the old position.
        return this.m_buffer[this.m_nOffset++];
    }

    public void ReadBytes(byte[] dst, int dstOffset, int len)
    {
        System.Buffer.BlockCopy(this.m_buffer, this.m_nOffset, dst, dstOffset, len);
        this.m_nOffset += len;
    }

    public int ReadInt()
    {
        // BitConverter reads in the machine's byte order, and the cursor moves 4 bytes only after
        // the read succeeds.
        int result = System.BitConverter.ToInt32(this.m_buffer, this.m_nOffset);
        this.m_nOffset += 4;
        return result;
    }

    public ushort ReadUint16()
    {
        ushort result = System.BitConverter.ToUInt16(this.m_buffer, this.m_nOffset);
        this.m_nOffset += 2;
        return result;
    }

    public void Reset(byte[] buffer, int nOffset = 0)
    {
        // The array is kept by reference, so later changes to it show up in reads.
        this.m_buffer = buffer;
        this.m_nOffset = nOffset;
    }

    public void Seek(int nPos)
    {
        this.m_nOffset = nPos;
    }

    public int Tell()
    {
        return this.m_nOffset;
    }
}

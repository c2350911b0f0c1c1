/*
 * Converts numeric values between the host's byte order and big- or little-endian order. Each
 * public method checks BitConverter.IsLittleEndian and either returns its argument unchanged or
 * passes it to the private swapByteOrder overload of the same type. Integer swaps move bytes with
 * shifts and masks, while float and double reverse the byte array from BitConverter.GetBytes.
 * Swapping is its own inverse, so the same call that converts a host value to big-endian also
 * converts a big-endian value back to host order.
 */
using System;

public class Converter
{
    /// <summary>
    /// 转换到大端
    /// </summary>
    public static int GetBigEndian(Int32 value)
    {
        // On little-endian hosts the bytes are reversed, e.g. 0x12345678 becomes 0x78563412.
        if (BitConverter.IsLittleEndian)
        {
            return swapByteOrder(value);
        }

        return value;
    }

    public static ushort GetBigEndian(ushort value)
    {
        if (BitConverter.IsLittleEndian)
        {
            return swapByteOrder(value);
        }

        return value;
    }

    public static uint GetBigEndian(uint value)
    {
        if (BitConverter.IsLittleEndian)
        {
            return swapByteOrder(value);
        }

        return value;
    }

    public static long GetBigEndian(long value)
    {
        if (BitConverter.IsLittleEndian)
        {
            return swapByteOrder(value);
        }

        return value;
    }

    public static double GetBigEndian(double value)
    {
        if (BitConverter.IsLittleEndian)
        {
            return swapByteOrder(value);
        }

        return value;
    }

    public static float GetBigEndian(float value)
    {
        if (BitConverter.IsLittleEndian)
        {
            return swapByteOrder(value);
        }

        return value;
    }

    /// <summary>
    /// 转换到小端
    /// </summary>
    public static int GetLittleEndian(int value)
    {
        // Swaps only on big-endian hosts; on little-endian hardware these methods return their
        // input.
        if (BitConverter.IsLittleEndian)
        {
            return value;
        }

        return swapByteOrder(value);
    }

    public static uint GetLittleEndian(uint value)
    {
        if (BitConverter.IsLittleEndian)
        {
            return value;
        }

        return swapByteOrder(value);
    }

    public static ushort GetLittleEndian(ushort value)
    {
        if (BitConverter.IsLittleEndian)
        {
            return value;
        }

        return swapByteOrder(value);
    }

    public static double GetLittleEndian(double value)
    {
        if (BitConverter.IsLittleEndian)
        {
            return value;
        }

        return swapByteOrder(value);
    }

    private static int swapByteOrder(int value)
    {
        // Each mask keeps one moved byte: 0x12345678 gives 0x78 | 0x5600 | 0x340000 | 0x12000000 =
        // 0x78563412, and the 0xFF mask on value >> 24 drops the sign bits that an arithmetic
        // shift copies in for negative input.
        int ret32v = (int)((0xFF & (value >> 24)) | (0xFF00 & (value >> 8)) | (0xFF0000 & (value << 8)) | (0xFF000000 & (value << 24)));

        return ret32v;
    }

    private static long swapByteOrder(long value)
    {
        // Working on ulong makes the right shifts logical, so no sign bits enter the result.
        ulong ret64u = (ulong)value;
        ulong retu = (ulong)
                (((0xFF & (ret64u >> 56)) |
                (0xFF00 & (ret64u >> 40)) |
                (0xFF0000 & (ret64u >> 24)) |
                (0xFF000000 & (ret64u >> 8)) |
                (0xFF00000000 & (ret64u << 8)) |
                (0xFF0000000000 & (ret64u << 24)) |
                (0xFF000000000000 & (ret64u << 40)) |
                (0xFF00000000000000 & (ret64u << 56))));
        return (long)retu;
    }

    private static ushort swapByteOrder(ushort value)
    {
        // The ushort is promoted to int for the shifts and the masks keep two bytes, e.g. 0xABCD
        // becomes 0xCDAB.
        return (ushort)((0xFF & (value >> 8)) | (0xFF00 & (value << 8)));
    }

    private static uint swapByteOrder(uint value)
    {
        uint ret32v = (uint)((0xFF & (value >> 24)) | (0xFF00 & (value >> 8)) | (0xFF0000 & (value << 8)) | (0xFF000000 & (value << 24)));

        return ret32v;
    }

    private static double swapByteOrder(double value)
    {
        // All eight bytes are reversed; the returned double matters only as a bit pattern for
        // byte-level transfer, not as a number.
        byte[] memPoint = BitConverter.GetBytes(value);
        Array.Reverse(memPoint, 0, memPoint.Length);
        return BitConverter.ToDouble(memPoint, 0);
    }

    private static float swapByteOrder(float value)
    {
        byte[] memPoint = BitConverter.GetBytes(value);
        Array.Reverse(memPoint, 0, memPoint.Length);
        return BitConverter.ToSingle(memPoint, 0);
    }
}

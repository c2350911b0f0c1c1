// Stand-in for NGUI's BetterList<T> and the game fork's BetterListConfig (Tasharen's NGUI add-on, which cannot be had):
// a growable array whose released buffers are kept for reuse; the config counts allocated and cached elements.
using System.Collections.Generic;

public static class BetterListConfig
{
    public static long ms_CacheLength, ms_AllocLength;
    internal static event System.Action Clearing;

    public static void Clear()
    {
        if (Clearing != null) Clearing();
        ms_CacheLength = 0;
    }
}

public class BetterList<T>
{
    public delegate int CompareFunc(T left, T right);
    public static int SpecailReservedSize;
    static readonly Stack<T[]> s_Cache = new Stack<T[]>();
    static BetterList() { BetterListConfig.Clearing += () => s_Cache.Clear(); }

    T[] buffer;
    public int size;

    public T this[int i] { get { return buffer[i]; } set { buffer[i] = value; } }

    public void Add(T item)
    {
        if (buffer == null || size == buffer.Length)
        {
            T[] nb = null;
            if (buffer == null && s_Cache.Count > 0) { nb = s_Cache.Pop(); BetterListConfig.ms_CacheLength -= nb.Length; }
            else
            {
                nb = new T[buffer == null ? System.Math.Max(32, SpecailReservedSize) : buffer.Length << 1];
                BetterListConfig.ms_AllocLength += nb.Length;
                if (buffer != null) System.Array.Copy(buffer, nb, size);
            }
            buffer = nb;
        }
        buffer[size++] = item;
    }

    public void RemoveAt(int index)
    {
        if (index < 0 || index >= size) return;
        --size;
        System.Array.Copy(buffer, index + 1, buffer, index, size - index);
        buffer[size] = default(T);
    }

    public void Release()
    {
        if (buffer != null)
        {
            System.Array.Clear(buffer, 0, size);
            s_Cache.Push(buffer);
            BetterListConfig.ms_CacheLength += buffer.Length;
        }
        buffer = null;
        size = 0;
    }

    public void Sort(CompareFunc comparer)
    {
        // Array.Sort is not stable, so equal elements may trade places. NGUI's BetterList.Sort
        // swaps only neighbours that are out of order.
        if (size > 1) System.Array.Sort(buffer, 0, size, Comparer<T>.Create((a, b) => comparer(a, b)));
    }
}

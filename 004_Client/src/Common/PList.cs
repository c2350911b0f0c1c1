/*
 * Items live in the first m_Size slots of m_Buffer, which is allocated lazily and doubled when
 * full; every index check compares against m_Size rather than the buffer length, and removal
 * shifts later items down.
 */
using System;

// The game's pooled list: keeps its buffer on Clear, frees it on Release.
public class PList<T>
{
    T[] m_Buffer;
    int m_Size;

    public PList() { }

    public PList(int capacity)
    {
        if (capacity > 0)
        {
            m_Buffer = new T[capacity];
        }
    }

    public int Size { get { return m_Size; } }

    public int Count { get { return m_Size; } }

    public T this[int i]
    {
        get
        {
            // The uint cast turns a negative index into a huge one, so one comparison rejects both
            // i < 0 and i >= m_Size.
            if ((uint)i >= (uint)m_Size) throw new ArgumentOutOfRangeException("i");
            return m_Buffer[i];
        }
        set
        {
            if ((uint)i >= (uint)m_Size) throw new ArgumentOutOfRangeException("i");
            m_Buffer[i] = value;
        }
    }

    void Grow()
    {
        if (m_Buffer == null)
        {
            // The first growth allocates four slots, also after Release or when the capacity
            // constructor got 0 or less.
            m_Buffer = new T[4];
        }
        else if (m_Size == m_Buffer.Length)
        {
            // Capacity goes 4, 8, 16; Grow runs before each Add and Insert, so a free slot is
            // there for the write.
            Array.Resize(ref m_Buffer, m_Size * 2);
        }
    }

    public void Add(T item)
    {
        Grow();
        m_Buffer[m_Size++] = item;
    }

    public void Insert(int index, T item)
    {
        if ((uint)index > (uint)m_Size) throw new ArgumentOutOfRangeException("index");
        Grow();
        Array.Copy(m_Buffer, index, m_Buffer, index + 1, m_Size - index);
        m_Buffer[index] = item;
        m_Size++;
    }

    int IndexOf(T item)
    {
        return m_Buffer == null ? -1 : Array.IndexOf(m_Buffer, item, 0, m_Size);
    }

    public bool Contains(T item)
    {
        return IndexOf(item) >= 0;
    }

    public bool Remove(T item)
    {
        int i = IndexOf(item);
        if (i < 0) return false;
        RemoveAt(i);
        return true;
    }

    public void RemoveAt(int index)
    {
        if ((uint)index >= (uint)m_Size) throw new ArgumentOutOfRangeException("index");
        m_Size--;
        Array.Copy(m_Buffer, index + 1, m_Buffer, index, m_Size - index);
        // Clearing the vacated last slot drops its reference so the item can be collected.
        m_Buffer[m_Size] = default(T);
    }

    public void Clear()
    {
        if (m_Buffer != null) Array.Clear(m_Buffer, 0, m_Size);
        m_Size = 0;
    }

    public void Release()
    {
        m_Buffer = null;
        m_Size = 0;
    }

    public T[] ToArray()
    {
        T[] arr = new T[m_Size];
        if (m_Size > 0) Array.Copy(m_Buffer, arr, m_Size);
        return arr;
    }
}

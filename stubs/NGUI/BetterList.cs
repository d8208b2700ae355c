// Stand-in for NGUI's BetterList<T>: a growable list whose count is the public field `size`.
using System;

public class BetterList<T>
{
    private T[] buffer = new T[8];
    public int size;

    public T this[int i]
    {
        get => buffer[i];
        set => buffer[i] = value;
    }

    public void Add(T item)
    {
        if (size == buffer.Length) Array.Resize(ref buffer, size * 2);
        buffer[size++] = item;
    }

    public void RemoveAt(int index)
    {
        if (index < 0 || index >= size) return;
        size--;
        Array.Copy(buffer, index + 1, buffer, index, size - index);
        buffer[size] = default;
    }

    public void Clear()
    {
        Array.Clear(buffer, 0, size);
        size = 0;
    }
}

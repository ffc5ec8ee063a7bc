// Stand-in for NGUI's BetterList: a list whose backing array and size are open to the caller.
using System;
using System.Collections.Generic;

public class BetterList<T>
{
	public T[] buffer;
	public int size;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void AllocateMore()
	{
		var newList = buffer != null ? new T[Math.Max(buffer.Length << 1, 32)] : new T[32];
		if (buffer != null && size > 0) Array.Copy(buffer, newList, size);
		buffer = newList;
	}

	/// <summary>Makes room for at least count items; size stays.</summary>
	public void Reserve(int count)
	{
		if (buffer == null || buffer.Length < count)
		{
			var newList = new T[count];
			if (buffer != null && size > 0) Array.Copy(buffer, newList, size);
			buffer = newList;
		}
	}

	/// <summary>Sets size to count, growing the buffer when it is too small.</summary>
	public void Resize(int count)
	{
		Reserve(count);
		size = count;
	}

	/// <summary>Sets size to count with a buffer of exactly that length.</summary>
	public void ResizeTrimmed(int count)
	{
		var newList = new T[count];
		if (buffer != null) Array.Copy(buffer, newList, Math.Min(size, count));
		buffer = newList;
		size = count;
	}

	public void Clear() { size = 0; }

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length) AllocateMore();
		buffer[size++] = item;
	}

	public void AddRange(IEnumerable<T> items)
	{
		foreach (var item in items) Add(item);
	}

	public T[] ToArray()
	{
		var list = new T[size];
		if (size > 0) Array.Copy(buffer, list, size);
		return list;
	}
}

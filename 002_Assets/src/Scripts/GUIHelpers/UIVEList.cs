/*
 * Array-backed list that grows in steps divisible by three and keeps its buffer on Clear; ToArray
 * returns that buffer, padding a tail under 30 with the last item or else trimming it.
 */
using UnityEngine;
using System;

public class UIVEList<T>
{	
	public UIVEList()
	{
		size = 0;
		data = new T[0];
	}
	
	int size;
	T[] data;
	
	public int Count {
		get {
			return size;
		}
	}

	public void Add(T item)
	{
		if(data.Length < size+1)
		{
			int previous = data.Length;
			// Starting from zero, capacity goes 6, then 15, then 33.
			int n = Math.Max (previous * 2, 3) + 3;
			n -= n % 3;
			Array.Resize(ref data, n);
		}
		
		data[size] = item;
		size++;
	}
	
	public T[] ToArray()
	{
		if(data.Length != size)
		{
			if( data.Length - size < 30 && size > 1 )
			{
				for(int i=size;i<data.Length;++i)
				{
					data[i] = data[size-1];
				}
			}
			else
			{
				// Resize to the exact size
				Array.Resize(ref data, size);
			}
		}
		
		return data;
	}
	
	public void Clear()
	{
		size = 0;
	}
}

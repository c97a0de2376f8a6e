/*
 * Pools reusable objects and arrays so callers can recycle instances instead of allocating new
 * ones. Get pops the most recently returned item from the end of a list, or first adds a new one
 * when the list is empty. Release and QuickRelease push an item back and set the caller's variable
 * to default through ref. The Concurrent variants do the same work under a lock on the pool list,
 * and the plain variants take no lock. Array allocators keep their list in a static field, so
 * every instance of the same element type shares one pool, while object allocators keep one list
 * per instance.
 */
using System;
using System.Collections.Generic;

// T must have an empty constructor
public class DEConcurrentAllocator<T> where T : new() {
	/// <summary>
	/// Runs on every object Get hands out, whether newly created or recycled.
	/// </summary>
	System.Action<T> onAllocateAction;
	/// <summary>
	/// Runs only in QuickRelease; Release adds the object without calling it.
	/// </summary>
	System.Action<T> onReleaseAction;

	public DEConcurrentAllocator(System.Action<T> onAllocateAction = null, System.Action<T> onReleaseAction = null) {
		this.onAllocateAction = onAllocateAction;
		this.onReleaseAction = onReleaseAction;
	}

	public override string ToString() {
		return "DEConcurrentAllocator<" + typeof(T).ToString() + "> count=" + availableObjects.Count;
	}

	/// <summary>
	/// Idle objects, used as a stack. This list is also the lock object for Get, QuickRelease and
	/// Release.
	/// </summary>
	List<T> availableObjects = new List<T>();

	public T Get() {
		lock(availableObjects) {
			// An empty pool is seeded with one new instance so the pop below always has an item to
			// take.
			if(availableObjects.Count == 0)
				availableObjects.Add(new T());

			// Taking from the end keeps removal cheap and reuses the most recently released object
			// first.
			var result = availableObjects[availableObjects.Count - 1];
			availableObjects.RemoveAt(availableObjects.Count - 1);

			if(onAllocateAction != null)
				onAllocateAction(result);

			return result;
		}
	}

	/// <summary>
	/// Adds the object without checking whether it is already pooled, so one object released twice
	/// can later be handed out twice.
	/// </summary>
	public void QuickRelease(ref T o) {
		if(o != null) {
			lock(availableObjects) {
				if(onReleaseAction != null)
					onReleaseAction(o);
				availableObjects.Add(o);
				// Clears the caller's variable so it no longer points at the pooled object.
				o = default(T);
			}
		}
	}

	public void Release(ref T o) {
		if(o != null) {
			lock(availableObjects) {
				// Contains is a linear scan. If the object is already pooled, nothing is added and
				// the caller's reference is left set.
				if(!availableObjects.Contains(o)) {
					availableObjects.Add(o);
					o = default(T);
				}
			}
		}
	}
}

public class DEConcurrentArrayAllocator<T> where T : new() {
	/// <summary>
	/// Static per element type, so all DEConcurrentArrayAllocator&lt;int&gt; instances share this
	/// list. It is separate from DEArrayAllocator's list.
	/// </summary>
	private static List<T[]> availableObjects = new List<T[]>();

	public DEConcurrentArrayAllocator() { }
		
	public T[] Get(int minSize) {
		lock(availableObjects) {
			if(availableObjects.Count == 0)
				availableObjects.Add(new T[minSize]);

			// find one that is large enough
			T[] result = null;
			// Scans from the end and returns the most recent array of at least minSize, which may
			// be longer than asked; with pooled lengths [8, 32, 16], Get(10) returns the 16-length
			// array.
			for(int i = availableObjects.Count - 1; i >= 0; i--) {
				if(availableObjects[i].Length >= minSize) {
					result = availableObjects[i];
					availableObjects.RemoveAt(i);
					return result;
				}
			}

			// if not, just give the last one to the user and extend it
			result = availableObjects[availableObjects.Count - 1];
			// No pooled array was long enough, so the last one is taken out of the pool and
			// replaced by a new minSize array without copying; with pool [4], Get(10) discards the
			// 4-length array and returns a new 10-length one.
			availableObjects.RemoveAt(availableObjects.Count - 1);

			if(result.Length < minSize)
				result = new T[minSize];
			return result;
		}
	}
		
	/// <summary>
	/// Null is ignored and a duplicate is not added. Arrays go back uncleared, so a later Get can
	/// see old contents.
	/// </summary>
	public void Release(ref T[] l) {
		if(l == null)
			return;
		
		lock(availableObjects) {
			if(!availableObjects.Contains(l)) {
				availableObjects.Add(l);
				l = null;
			}
		}
	}
}

/// <summary>
/// Same pooling as DEConcurrentAllocator, but no method takes a lock.
/// </summary>
public class DEAllocator<T>  where T : new() {

	System.Action<T> onAllocateAction;
	System.Action<T> onReleaseAction;

	public DEAllocator(System.Action<T> onAllocateAction = null, System.Action<T> onReleaseAction = null) {
		this.onAllocateAction = onAllocateAction;
		this.onReleaseAction = onReleaseAction;
	}

	public override string ToString() {
		return "DEAllocator<" + typeof(T).ToString() + "> count=" + availableObjects.Count;
	}
		
	List<T> availableObjects = new List<T>();
		
	public T Get() {
		if(availableObjects.Count == 0)
			availableObjects.Add(new T());
			
		var result = availableObjects[availableObjects.Count-1];
		availableObjects.RemoveAt(availableObjects.Count-1);

		if(onAllocateAction != null)
			onAllocateAction(result);

		return result;
	}
		
	public void QuickRelease(ref T o) {
		if(o != null) {
			if(onReleaseAction != null)
				onReleaseAction(o);
			availableObjects.Add(o);
			o = default(T);
		}
	}

	public void Release(ref T o) {
		if(o != null && !availableObjects.Contains(o)) {
			availableObjects.Add(o);
			o = default(T);
		}
	}
}

public class DEArrayAllocator<T> where T : new() {
	/// <summary>
	/// Static per element type and shared by all DEArrayAllocator instances of that type.
	/// </summary>
	private static List<T[]> availableObjects = new List<T[]>();
		
	public DEArrayAllocator() { }
		
	public T[] Get(int minSize) {
		if(availableObjects.Count == 0)
			availableObjects.Add(new T[minSize]);

		// find one that is large enough
		T[] result = null;
		// Same scan as the concurrent version: the newest array of at least minSize wins.
		for(int i = availableObjects.Count - 1; i >= 0; i--) {
			if(availableObjects[i].Length >= minSize) {
				result = availableObjects[i];
				availableObjects.RemoveAt(i);
				return result;
			}
		}
			
		// if not, just give the last one to the user and extend it
		result = availableObjects[availableObjects.Count - 1];
		availableObjects.RemoveAt(availableObjects.Count - 1);
			
		if(result.Length < minSize)
			result = new T[minSize];
			
		return result;
	}
		
	public void Release(ref T[] l) {
		if(l == null)
			return;

		if(!availableObjects.Contains(l)) {
			availableObjects.Add(l);
			l = null;
		}
	}
}

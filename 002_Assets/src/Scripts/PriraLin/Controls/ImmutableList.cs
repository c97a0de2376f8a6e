/*
 * Wraps its own copy of a list and exposes a count, an indexer and enumeration but no way to
 * change it; later changes to the source list do not show through, though the elements themselves
 * are shared.
 */
using System.Collections;
using System.Collections.Generic;

namespace Priralin
{
	/// <summary>
	/// A read-only copy of a list.
	/// </summary>
	public class ImmutableList<T> : IEnumerable<T>
	{
		readonly List<T> items;

		public ImmutableList(List<T> list)
		{
			items = new List<T>(list);
		}

		public int Count
		{
			get { return items.Count; }
		}

		public T this[int i]
		{
			get { return items[i]; }
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}

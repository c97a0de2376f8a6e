/*
 * Holds UIGroup objects in the order they were added, updates each one every tick, finds or
 * removes the first of a given type, and shuts them all down at the end.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class UIGroupManager
{
	public UIGroupManager ()
	{
	}

	List<UIGroup> groups = new List<UIGroup>();

	/// <summary>
	/// Matches subclasses of T as well, and returns null if there is no match or Shutdown has run.
	/// </summary>
	public T GetFirst<T>() where T : UIGroup
	{
		for(int i=0;groups!=null&&i<groups.Count;i++)
		{
			if(groups[i] is T)
			{
				return groups[i] as T;
			}
		}

		return null;
	}

	public T RemoveFirst<T>() where T : UIGroup
	{
		var group = GetFirst<T>();
		if(group!=null)
		{
			// The group is shut down before it is removed, so the caller gets back a group that is
			// already shut down.
			group.Shutdown();
			groups.Remove(group);
		}
		return group;
	}

	public void Add(UIGroup g)
	{
		if(g!=null)
		{
			groups.Add (g);
		}
	}

	public void Update()
	{
		if(groups==null)
		{
			return;
		}
		for(int i = 0; i < groups.Count; i ++)
		{
			var g = groups[i];
			g.Update();
		}
	}

	public void Shutdown()
	{
		for(int i=0;groups!=null&&i<groups.Count;i++)
		{
			groups[i].Shutdown();
		}
		// After this, GetFirst, RemoveFirst and Update do nothing, but Add would throw on the null
		// list.
		groups = null;
	}
}

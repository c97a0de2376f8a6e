using UnityEngine;

public static class TransformExtensions
{
	/// <summary>
	/// The first descendant (depth first, at any depth) with this name, or null.
	/// </summary>
	public static Transform FindDeepChild(this Transform parent, string name)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name == name)
			{
				return child;
			}
			Transform found = child.FindDeepChild(name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
}

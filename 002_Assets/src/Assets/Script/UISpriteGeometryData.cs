/*
 * Keeps a sprite's 3D points in an array that is null when empty, and rebuilds the array on each
 * add or delete.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UISpriteGeometryData
{
	public UISprite3DPoint[] points;

	public int pointCount {
		get { return points == null ? 0 : points.Length;}
	}

	/// <summary>
	/// Each point is replaced by its own Copy() result rather than shared, and a null array stays
	/// null.
	/// </summary>
	public UISpriteGeometryData Copy() {
		UISpriteGeometryData data = new UISpriteGeometryData();
		if (points != null) {
			data.points = new UISprite3DPoint[points.Length];
			for (int i = 0; i < points.Length;i++) {
				data.points[i] = points[i].Copy();
			}
		}
		return data;
	}

	public int CountPointsWithNamesStartingWith(string namePrefix) {
		int count = 0;
		// A null or empty prefix gives 0, and null points or null ids are skipped.
		for (int i = 0; !string.IsNullOrEmpty(namePrefix) &&  points != null && i < points.Length ;i++) {
			if (points[i] != null && points[i].id != null && points[i].id.StartsWith(namePrefix)) {
				count ++;
			}
		}
		return count;
	}

	public void Add(UISprite3DPoint item) {
		if (points == null) {
			points = new UISprite3DPoint[0];
		}
		List<UISprite3DPoint> l = new List<UISprite3DPoint>(points);
		l.Add(item);
		points = l.ToArray();
	}

	public UISprite3DPoint GetPointByIndex(int index) {
		return points[index];
	}

	/// <summary>
	/// Removing the last point resets the array to null, the same as before any Add.
	/// </summary>
	public void DeletePointByIndex(int index) {
		List<UISprite3DPoint> l = new List<UISprite3DPoint>(points);
		l.RemoveAt(index);
		points = l.ToArray();
		if (points.Length == 0) {
			points = null;
		}
	}

	public UISprite3DPoint GetPointById(string id) {
		for (int i = 0; points != null && i < points.Length;i++) {
			// The first match wins, so with duplicate ids the earliest point is returned.
			if (points[i].id == id) return points[i];
		}
		return null;
	}
}

/*
 * Wraps a Unity Vector3 with an id, exposing each axis as a double property that narrows to float
 * on set, and Copy returns a separate duplicate.
 */
using UnityEngine;

public class UISprite3DPoint {

	public string id;
	Vector3 v;

	public double x {get{return v.x;}set {v.x = (float) value;}}
	public double y {
		get { return v.y;}
		set { v.y = (float) value;}
	}
	public double z {
		get {
			return v.z;
		}
		set {
			v.z = (float) value;
		}
	}
	public Vector3 Get() { return v; }
	public void Set(Vector3 v) { this.v = v; }

	public UISprite3DPoint Copy() {
		UISprite3DPoint p = new UISprite3DPoint();
		p.id = id;
		p.v = new Vector3(v.x,v.y,v.z);
		return p;

	}
}

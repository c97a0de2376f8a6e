using UnityEngine;

public class RenderObjectHandler
{
	public RenderObject owner; 

	public RenderObjectHandler()
	{
	}

	protected DEObject deObject { get { return owner != null ? owner.GetDEObject(): null; } }
	
	//
	// Return false when this handler needs to be removed
	//
	// Do whatever you need to do, and then check after
	//
	public virtual bool Update()
	{
		return true;
	}
}

using System;

/// <summary>
/// Apply this attribute to any field that shoud not be serialized by DESerializer.
/// </summary>
public class DESerializer_Exclude : Attribute
{
	public DESerializer_Exclude() : base() {}
}

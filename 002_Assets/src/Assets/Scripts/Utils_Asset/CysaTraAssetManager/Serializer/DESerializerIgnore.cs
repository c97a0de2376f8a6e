using System;

/// <summary>
/// Apply this attribute to any property that shoud not be serialized by DESerializer.
/// </summary>
public class DEObjectData_DontSerialize : Attribute
{
	public DEObjectData_DontSerialize() : base() {}
}

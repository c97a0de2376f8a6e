using System;

/// <summary>
/// Serializers may reorder fields and properties alphabetically for you.
/// You can manually set the order of a specific field or property by using this attribute.
/// </summary>
public class DESerializer_Order : Attribute
{
	public int	order;
	
	public DESerializer_Order(int order) : base()
	{
		this.order = order;
	}
}

using System;

/// <summary>
/// Describes a setting for the people who tune it (shown by tools that list DEGameSettings).
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DEDescriptionAttribute : Attribute
{
	public readonly string description;

	public DEDescriptionAttribute(string description)
	{
		this.description = description;
	}
}

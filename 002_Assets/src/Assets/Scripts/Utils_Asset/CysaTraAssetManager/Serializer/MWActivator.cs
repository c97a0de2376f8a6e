using System;

/// <summary>
/// Creates objects of a type known only at run time, through the type's parameterless constructor
/// (public or not, as the deserializer and the item registry need).
/// </summary>
public static class MWActivator
{
	public static object CreateInstance(Type type)
	{
		return Activator.CreateInstance(type, true);
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// DESerializer is a crude, but fast serialization system.
/// The data is read from a byte[] using DEBufferReader.
/// The fields and property names are not serialized!
/// Instead, the object property "order" is utilized when writing/reading bytes.
/// DESerializer is subject to changes in future releases.
/// </summary>
public static class DEDeserializer
{
	/// <summary>
	/// Deserializes an Object from an array of bytes.
	/// </summary>
	public static T FromBytes<T>(byte[] bytes)
	{
		DEBufferReader reader = new DEBufferReader(bytes);
		T obj = DEDeserializer.Deserialize<T>(reader);
		return obj;
	}
	
	/// <summary>
	/// Deserializes an Object from a DEBufferReader.
	/// </summary>
	public static T Deserialize<T>(DEBufferReader reader)
	{
		if (reader == null || reader.BytesLeft() <= 0)
		{
			DEDebug.LogError("Deserialize<T> - no bytes to deserialize.");
			return default(T);
		}
		
		byte dataFormatVersion = reader.ReadByte();
		
		if (dataFormatVersion != DESerializableItem.dataFormatVersion)
		{
			DEDebug.LogError("Invalid data format version. expected=" + DESerializableItem.dataFormatVersion + " current=" + dataFormatVersion);
			return default(T);
		}

		return DEDeserializer.DoDeserialize<T>(reader);
	}
	
	public static T DoDeserialize<T>(DEBufferReader reader)
	{
		Type objType = typeof(T);
		
		if (objType == typeof(string))
		{
			return (T)(object)reader.ReadStringStoredAsUTF8();
		}
		else if (objType == typeof(int))
		{
			return (T)(object)reader.ReadInt();
		}
		else if (objType == typeof(long))
		{
			return (T)(object)reader.ReadLong();
		}
		else if (objType == typeof(float))
		{
			return (T)(object)reader.ReadFloat();
		}
		else if (objType == typeof(double))
		{
			return (T)(object)reader.ReadDouble();
		}
		else if (objType == typeof(System.DateTime))
		{
			return (T)(object)reader.ReadDateTime();
		}
		else if (objType == typeof(System.TimeSpan))
		{
			return (T)(object)reader.ReadTimeSpan();
		}
		else if (objType == typeof(System.DateTimeOffset))
		{
			return (T)(object)reader.ReadDateTimeOffset();
		}
		else if (objType == typeof(byte))
		{
			return (T)(object)reader.ReadByte();
		}
		else if (objType == typeof(bool))
		{
			return (T)(object)reader.ReadBool();
		}
		else if (objType.IsArray)
		{
			return DeserializeArray<T>(reader);
		}
		else if (typeof(IList).IsAssignableFrom(objType) && objType.IsGenericType)
		{
			return DeserializeList<T>(reader);
		}
		else if (objType.IsClass)
		{
			return DeserializePlainObject<T>(reader);
		}
		else
		{
			DEDebug.LogError("DoDeserialize<T> - Unsupported type: " + objType.Name);
		}
		
		return default(T);
	}

	private static T DeserializeArray<T>(DEBufferReader reader)
	{
		byte objOktet = reader.ReadByte();

		// check for whether this object should be constructed or not.
		if (objOktet == 0)
		{
			return default(T);
		}
		else if (objOktet != 1)
		{
			DEDebug.LogError("deserialization error: b != 1");
			return default(T);
		}

		int elementsCount		= reader.ReadInt();

		// every element takes at least one byte, so the count can't exceed what is left.
		if (elementsCount < 0 || elementsCount > reader.BytesLeft())
		{
			DEDebug.LogError("DeserializeArray<T> - invalid elements count=" + elementsCount);
			return default(T);
		}

		Type elementType		= typeof(T).GetElementType();

		object dstArray			= Array.CreateInstance(elementType, elementsCount);
		
		MethodInfo deserializeMethod	= typeof(DEDeserializer).GetMethod("DoDeserialize", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		MethodInfo deserializeMethodSpecific = deserializeMethod.MakeGenericMethod(elementType);

		for (int idx = 0; idx < elementsCount; ++idx)
		{
			IList listObject = (IList)dstArray;
			listObject[idx] = deserializeMethodSpecific.Invoke(null, new object[]{ reader });
		}

		return (T)dstArray;
	}
	
	private static T DeserializeList<T>(DEBufferReader reader)
	{
		byte objOktet			= reader.ReadByte();
		
		// check for whether this object should be constructed or not.
		if (objOktet == 0)
		{
			return default(T);
		}
		else if (objOktet != 1)
		{
			DEDebug.LogError("deserialization error: b != 1");
			return default(T);
		}
		
		int elementsCount				= reader.ReadInt();

		// every element takes at least one byte, so the count can't exceed what is left.
		if (elementsCount < 0 || elementsCount > reader.BytesLeft())
		{
			DEDebug.LogError("DeserializeList<T> - invalid elements count=" + elementsCount);
			return default(T);
		}

		Type elementType				= typeof(T).GetGenericArguments()[0];

		Type concreteType				= typeof(List<>);
		Type listType					= concreteType.MakeGenericType(elementType);

		var dstList						= Activator.CreateInstance(listType);

		MethodInfo deserializeMethod	= typeof(DEDeserializer).GetMethod("DoDeserialize", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		MethodInfo deserializeMethodSpecific = deserializeMethod.MakeGenericMethod(elementType);
		
		MethodInfo addMethodSpecific	= listType.GetMethod("Add");

		for (int idx = 0; idx < elementsCount; ++idx)
		{
			object element = deserializeMethodSpecific.Invoke(null, new object[]{ reader });
			addMethodSpecific.Invoke(dstList, new object[]{ element });
		}

		return (T)dstList;
	}

	private static T DeserializePlainObject<T>(DEBufferReader reader)
	{
		byte objOktet			= reader.ReadByte();
		
		// check for whether this object should be constructed or not.
		if (objOktet == 0)
		{
			return default(T);
		}
		else if (objOktet != 1)
		{
			DEDebug.LogError("DeserializePlainObject<T> - b != 1");
		}
		
		// create an instance of obj
		T obj									= default(T);
		bool objTIsStruct						= default(T) != null;
		
		// only create obj if it's an class.
		if (!objTIsStruct)
		{
			obj									= (T)MWActivator.CreateInstance(typeof(T));
		}
		
		if (obj == null)
		{
			DEDebug.LogError("DeserializePlainObject - Object of class " + typeof(T).FullName + " doesn't have a default constructor. Unable to deserialize. Things will break!");
			return default(T);
		}
		
		// get the obj serializable items (properties and fields)
		List<DESerializableItem> items			= DESerializableItem.GetSerializableItems(obj);
		
		int itemsLength							= reader.ReadByte();
		
		for (int itemIdx = 0; items != null && itemIdx < items.Count && itemIdx < itemsLength; ++itemIdx)
		{
			bool readResult = items[itemIdx].Read(obj, reader);
			
			if (!readResult)
			{
				DEDebug.LogError("DESerializer.Deserialize<T> - error deserializing " + items[itemIdx].ToString());
				return default(T);
			}
		}
		
		return obj;
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// DESerializer is a crude, but fast serialization system.
/// The data is written in a byte[] using DEBufferWriter.
/// The fields and property names are not serialized!
/// Instead, the object property "order" is utilized when writing/reading bytes.
/// DESerializer is subject to changes in future releases.
/// </summary>
public static class DESerializer
{
	/// <summary>
	/// Serializes an Object to a byte array
	/// </summary>
	public static byte[] ToBytes<T>(T obj)
	{
		DEBufferWriter writer = DESerializer.Serialize(obj);
		
		if (writer == null)
		{
			DEDebug.LogError("ToBytes<T> - unable to serialize object");
			
			return null;
		}

		// The bytes are taken before FreeMemory releases the writer.
		byte[] bytes = writer.GetBytes();
		
		writer.FreeMemory();

		return bytes;
	}

	/// <summary>
	/// Serializes an Object to a DEBufferWriter
	/// </summary>
	public static DEBufferWriter Serialize<T>(T obj)
	{
		DEBufferWriter writer = DEBufferWriter.Get();

		if (writer == null)
		{
			DEDebug.LogError("Unable to obtain writer!");
			
			return null;
		}
		
		// The version byte always leads the buffer, ahead of any object data.
		writer.AddByte(DESerializableItem.dataFormatVersion);

		// serialize the object
		if (DoSerialize(obj, writer))
		{
			return writer;
		}
		
		// if the above fails, the object was not serialized properlly.
		writer.FreeMemory();
		// On failure the partly filled writer is released and null is returned, so callers never
		// receive partial output.
		writer = null;
		
		return writer;
	}
	
	/// <summary>
	/// DESerializableItem and SerializeIList call this by name through reflection, so renaming it
	/// or adding an overload breaks them. Dispatch uses the static T, not the runtime type.
	/// </summary>
	public static bool DoSerialize<T>(T obj, DEBufferWriter writer)
	{
		Type objType = typeof(T);

		if (objType == typeof(string))
		{
			writer.AddStringAsUTF8((string)(object)obj);
		}
		else if (objType == typeof(int))
		{
			writer.AddInt((int)(object)obj);
		}
		else if (objType == typeof(long))
		{
			writer.AddLong((long)(object)obj);
		}
		else if (objType == typeof(float))
		{
			writer.AddFloat((float)(object)obj);
		}
		else if (objType == typeof(double))
		{
			writer.AddDouble((double)(object)obj);
		}
		else if (objType == typeof(System.DateTime))
		{
			writer.AddDateTime((System.DateTime)(object)obj);
		}
		else if (objType == typeof(System.TimeSpan))
		{
			writer.AddTimeSpan((System.TimeSpan)(object)obj);
		}
		else if (objType == typeof(System.DateTimeOffset))
		{
			writer.AddDateTimeOffset((System.DateTimeOffset)(object)obj);
		}
		else if (objType == typeof(byte))
		{
			writer.AddByte((byte)(object)obj);
		}
		else if (objType == typeof(bool))
		{
			writer.AddBool((bool)(object)obj);
		}
		else if (objType.IsArray)
		{
			// Arrays and generic lists are tested before IsClass because they are classes too. A
			// non-generic IList falls through to SerializePlainObject.
			return SerializeIList<T>(obj as IList, writer);
		}
		else if (typeof(IList).IsAssignableFrom(objType) && objType.IsGenericType)
		{
			return SerializeIList<T>(obj as IList, writer);
		}
		else if (objType.IsClass)
		{
			return SerializePlainObject(obj, writer);
		}
		else
		{
			DEDebug.LogError("DoSerialize<T> - Unsupported type: " + objType.Name);
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Serializes an IList to the writer
	/// </summary>
	private static bool SerializeIList<T>(IList list, DEBufferWriter writer)
	{
		if (list == null)
		{
			// The layout is a marker byte (0 null, 1 present), then an int count, then each
			// element.
			writer.AddByte(0);	// indicates object is null
			return true;
		}
		
		writer.AddByte(1);	// indicates object is definded

		int count = list.Count;
		Type type = list.GetType().GetElementType();
		
		// Arrays report their element type; generic lists use their first type argument instead.
		if (type == null && list.GetType().GetGenericArguments().Length > 0)
		{
			type = list.GetType().GetGenericArguments()[0];
		}
		
		MethodInfo serializeMethod = typeof(DESerializer).GetMethod("DoSerialize", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		MethodInfo serializeMethodSpecific = serializeMethod.MakeGenericMethod(type);

		writer.AddInt(count);
		
		for (int i = 0; i < count; ++i)
		{
			object obj = list[i];
			if (!(bool)serializeMethodSpecific.Invoke(null, new object[]{ obj, writer }))
			{
				// Writing stops at the first failing element, and bytes already written stay in
				// the writer.
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Serializes an class instance, like MWInjectorRule to the writer
	/// </summary>
	private static bool SerializePlainObject<T>(T obj, DEBufferWriter writer)
	{
		// check for null
		if (obj == null)
		{
			writer.AddByte(0);	// indicates object is null
			return true;
		}
		
		writer.AddByte(1);	// indicates object is defined
		
		// get the obj serializable items (properties and fields)
		List<DESerializableItem> items = DESerializableItem.GetSerializableItems(obj);
		
		// write the amount of items
		writer.AddByte(items != null ? (byte)items.Count : (byte)0);
		
		// it is unusual to have an obj with more than 255 properties and fields, 
		// but you never know! we can handle up to 255 by using a byte on the buffer.
		if (items != null && items.Count > 255)
		{
			// The count byte was already written here; a cast of 256 would store 0, so more than
			// 255 items makes the whole write fail.
			DEDebug.LogError("SerializePlainObject - Exceeded max number of serializable properties and fields in type=" + typeof(T).Name);
			return false;
		}
		
		// finally, write the items
		for(int i = 0; items != null && i < items.Count; ++i)
		{
			bool writeResult = items[i].Write(obj, writer);
		
			if (!writeResult)
			{
				DEDebug.LogError("DESerializer.Serialize<T> - error serializing " + items[i].ToString());
				return false;
			}
		}

		return true;
	}
}

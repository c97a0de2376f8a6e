using System.Collections.Generic;
using System.Reflection;
using System.Linq;

/// <summary>
/// Defines a Field or a Property of a class that can be serialized by DESerializer.
/// </summary>
internal struct DESerializableItem
{
	/// <summary>
	/// The serialized data format version
	/// The serialized data should contain this number in the first (0) byte.
	/// It should be used to identify what version was written in the bytes
	/// read in the buffer so that older versions won't misinterpret as data.
	/// </summary>
	public const byte dataFormatVersion = 160; // 1.6.0

	/// <summary>
	/// The field associated with this item
	/// </summary>
	private FieldInfo fieldInfo;
	
	/// <summary>
	/// The property associated with this item.
	/// propertyInfo and fieldInfo are mutually exclusive.
	/// </summary>
	private PropertyInfo propertyInfo;

	/// <summary>
	/// Constructor used for field serialization
	/// </summary>
	public DESerializableItem(FieldInfo fieldInfo)
	{
		this.fieldInfo = fieldInfo;
		this.propertyInfo = null;
	}

	/// <summary>
	/// Constructor used for property serialization
	/// </summary>
	public DESerializableItem(PropertyInfo propertyInfo)
	{
		this.fieldInfo = null;
		this.propertyInfo = propertyInfo;
	}

	/// <summary>
	/// We can cache the list of serializable items for each type T.
	/// </summary>
	private static Dictionary<string, List<DESerializableItem>> cachedSerializableItems = new Dictionary<string, List<DESerializableItem>>();

	/// <summary>
	/// Returns the custom order attribute associated with the field or property, if any.
	/// </summary>
	public DESerializer_Order GetOrder()
	{
		// field order
		if (fieldInfo != null)
		{
			// Passing true makes an order attribute inherited from a base member count too.
			return fieldInfo.GetCustomAttribute<DESerializer_Order>(true);
		}

		// or property order
		if (propertyInfo != null)
		{
			return propertyInfo.GetCustomAttribute<DESerializer_Order>(true);
		}
		
		// Only a default-constructed struct has both members null.
		DEDebug.LogError("GetOrder - fieldInfo == null && propertyInfo == null");
		
		return null;
	}
	
	/// <summary>
	/// Returns the name of the field or the property
	/// </summary>
	public string GetName()
	{
		if (fieldInfo != null)
		{
			return fieldInfo.Name;
		}
		else if (propertyInfo != null)
		{
			return propertyInfo.Name;
		}
		
		DEDebug.LogError("GetName - fieldInfo == null && propertyInfo == null");
		
		return string.Empty;
	}
	
	/// <summary>
	/// Comparison is utilized to sort the fields and property names alphabetically.
	/// </summary>
	public int CompareTo(DESerializableItem other)
	{
		DESerializer_Order order_self	= GetOrder();
		DESerializer_Order order_other	= other.GetOrder();
		
		// when both objects have a defined order we should be able to compare them.
		if (order_self != null && order_other != null)
		{
			// Equal order values compare as 0, and List.Sort is unstable, so members sharing an
			// order value may be written in either sequence.
			return order_self.order.CompareTo(order_other.order);
		}
		else if (order_self != null)
		{
			// Members with an order attribute always sort after all members without one.
			return 1;
		}
		else if (order_other != null)
		{
			return -1;
		}
		
		// when there's no sort order defined for either field or property, compare by their name.
		return GetName().CompareTo(other.GetName());
	}
	
	/// <summary>
	/// Serializes this DESerializableItem
	/// </summary>
	public bool Write(object obj, DEBufferWriter writer)
	{
		if (fieldInfo != null)
		{
			return WriteField(obj, writer);
		}
		else if (propertyInfo != null)
		{
			return WriteProperty(obj, writer);
		}
		
		DEDebug.LogError("DESerializableItem.Write - fieldInfo and propertyInfo are null");
		
		return false;
	}
	
	/// <summary>
	/// Writes a field. we know what the field is because this DESerializableItem 
	/// was instantiated with a FieldInfo
	/// </summary>
	private bool WriteField(object obj, DEBufferWriter writer)
	{
		// Types are matched exactly, so enums, nullable types and other structs fall through to
		// the error branch.
		if (fieldInfo.FieldType == typeof(string))
		{
			writer.AddStringAsUTF8((string)fieldInfo.GetValue(obj));
		}
		else if (fieldInfo.FieldType == typeof(int))
		{
			writer.AddInt((int)fieldInfo.GetValue(obj));
		}
		else if (fieldInfo.FieldType == typeof(long))
		{
			writer.AddLong((long)fieldInfo.GetValue(obj));
		}
		else if (fieldInfo.FieldType == typeof(float))
		{
			writer.AddFloat((float)fieldInfo.GetValue(obj));
		}
		else if (fieldInfo.FieldType == typeof(double))
		{
			writer.AddDouble((double)fieldInfo.GetValue(obj));
		}
		else if (fieldInfo.FieldType == typeof(System.DateTime))
		{
			writer.AddDateTime((System.DateTime)fieldInfo.GetValue(obj));
		}
		else if (fieldInfo.FieldType == typeof(System.TimeSpan))
		{
			writer.AddTimeSpan((System.TimeSpan)fieldInfo.GetValue(obj));
		}
		else if (fieldInfo.FieldType == typeof(System.DateTimeOffset))
		{
			System.DateTimeOffset dateTimeOffset = (System.DateTimeOffset)fieldInfo.GetValue(obj);

			writer.AddDateTimeOffset(dateTimeOffset);
		}
		else if (fieldInfo.FieldType == typeof(byte))
		{
			writer.AddByte((byte)fieldInfo.GetValue(obj));
		}
		else if (fieldInfo.FieldType == typeof(bool))
		{
			writer.AddBool((bool)fieldInfo.GetValue(obj));
		}
		else if (fieldInfo.FieldType.IsClass)
		{
			// GetMethod by name alone requires DoSerialize to have no overloads, otherwise it
			// throws AmbiguousMatchException. The generic argument is the declared member type, so
			// arrays and generic lists are routed to SerializeIList.
			MethodInfo genericWriteMethod = typeof(DESerializer).GetMethod("DoSerialize", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			MethodInfo specificWriteMethod = genericWriteMethod.MakeGenericMethod((fieldInfo.FieldType));
			
			specificWriteMethod.Invoke(null, new object[]{ fieldInfo.GetValue(obj), writer });
		}
		else
		{
			DEDebug.LogError("WriteField - Unsupported type=" + fieldInfo.FieldType.Name + " field=" + fieldInfo.Name);
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Writes a property. we know for a fact that this DESerializableItem
	/// was instantiated with a PropertyInfo.
	/// </summary>
	private bool WriteProperty(object obj, DEBufferWriter writer)
	{
		if (propertyInfo.PropertyType == typeof(string))
		{
			// A null index argument is passed because only non-indexed properties are expected
			// here.
			writer.AddStringAsUTF8((string)propertyInfo.GetValue(obj, null));
		}
		else if (propertyInfo.PropertyType == typeof(int))
		{
			writer.AddInt((int)propertyInfo.GetValue(obj, null));
		}
		else if (propertyInfo.PropertyType == typeof(long))
		{
			writer.AddLong((long)propertyInfo.GetValue(obj, null));
		}
		else if (propertyInfo.PropertyType == typeof(float))
		{
			writer.AddFloat((float)propertyInfo.GetValue(obj, null));
		}
		else if (propertyInfo.PropertyType == typeof(double))
		{
			writer.AddDouble((double)propertyInfo.GetValue(obj, null));
		}
		else if (propertyInfo.PropertyType == typeof(System.DateTime))
		{
			writer.AddDateTime((System.DateTime)propertyInfo.GetValue(obj, null));
		}
		else if (propertyInfo.PropertyType == typeof(System.TimeSpan))
		{
			writer.AddTimeSpan((System.TimeSpan)propertyInfo.GetValue(obj, null));
		}
		else if (propertyInfo.PropertyType == typeof(System.DateTimeOffset))
		{
			writer.AddDateTimeOffset((System.DateTimeOffset)propertyInfo.GetValue(obj, null));
		}
		else if (propertyInfo.PropertyType == typeof(byte))
		{
			writer.AddByte((byte)propertyInfo.GetValue(obj, null));
		}
		else if (propertyInfo.PropertyType == typeof(bool))
		{
			writer.AddBool((bool)propertyInfo.GetValue(obj, null));
		}
		else if (propertyInfo.PropertyType.IsClass)
		{
			MethodInfo genericWriteMethod = typeof(DESerializer).GetMethod("DoSerialize", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			MethodInfo specificWriteMethod = genericWriteMethod.MakeGenericMethod((propertyInfo.PropertyType));
			
			specificWriteMethod.Invoke(null, new object[]{ propertyInfo.GetValue(obj, null), writer });
		}
		else
		{
			DEDebug.LogError("WriteProperty - Unsupported type=" + propertyInfo.PropertyType.Name + " property=" + propertyInfo.Name);
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Deserializes this DESerializableItem
	/// </summary>
	public bool Read(object obj, DEBufferReader reader)
	{
		if (fieldInfo != null)
		{
			return ReadField(obj, reader);
		}
		else if (propertyInfo != null)
		{
			return ReadProperty(obj, reader);
		}
		
		DEDebug.LogError("DESerializableItem.Read - fieldInfo and propertyInfo are null");
		
		return false;
	}
	
	/// <summary>
	/// Deserializes a field
	/// </summary>
	private bool ReadField(object obj, DEBufferReader reader)
	{
		// Each branch must consume exactly the bytes the matching WriteField branch produced; the
		// buffer carries no member names or tags to recover from a mismatch.
		if (fieldInfo.FieldType == typeof(string))
		{
			fieldInfo.SetValue(obj, reader.ReadStringStoredAsUTF8());
		}
		else if (fieldInfo.FieldType == typeof(int))
		{
			fieldInfo.SetValue(obj, reader.ReadInt());
		}
		else if (fieldInfo.FieldType == typeof(long))
		{
			fieldInfo.SetValue(obj, reader.ReadLong());
		}
		else if (fieldInfo.FieldType == typeof(float))
		{
			fieldInfo.SetValue(obj, reader.ReadFloat());
		}
		else if (fieldInfo.FieldType == typeof(double))
		{
			fieldInfo.SetValue(obj, reader.ReadDouble());
		}
		else if (fieldInfo.FieldType == typeof(System.DateTime))
		{
			fieldInfo.SetValue(obj, reader.ReadDateTime());
		}
		else if (fieldInfo.FieldType == typeof(System.TimeSpan))
		{
			fieldInfo.SetValue(obj, reader.ReadTimeSpan());
		}
		else if (fieldInfo.FieldType == typeof(System.DateTimeOffset))
		{
			fieldInfo.SetValue(obj, reader.ReadDateTimeOffset());
		}
		else if (fieldInfo.FieldType == typeof(byte))
		{
			fieldInfo.SetValue(obj, reader.ReadByte());
		}
		else if (fieldInfo.FieldType == typeof(bool))
		{
			fieldInfo.SetValue(obj, reader.ReadBool());
		}
		else if (fieldInfo.FieldType.IsClass)
		{
			// DoDeserialize is also looked up by name, so it must not be overloaded either.
			MethodInfo genericReadMethod = typeof(DEDeserializer).GetMethod("DoDeserialize", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			MethodInfo specificReadMethod = genericReadMethod.MakeGenericMethod((fieldInfo.FieldType));
			
			// The nested call gets only the reader, and the member is replaced with whatever value
			// it returns.
			object value = specificReadMethod.Invoke(null, new object[]{ reader });
			fieldInfo.SetValue(obj, value);
		}
		else
		{
			DEDebug.LogError("ReadField - Unsupported type=" + fieldInfo.FieldType.Name + " field=" + fieldInfo.Name);
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Deserializes a property
	/// </summary>
	private bool ReadProperty(object obj, DEBufferReader reader)
	{
		if (propertyInfo.PropertyType == typeof(string))
		{
			// A public setter is guaranteed here, because GetSerializableItems drops properties
			// without one.
			propertyInfo.SetValue(obj, reader.ReadStringStoredAsUTF8(), null);
		}
		else if (propertyInfo.PropertyType == typeof(int))
		{
			propertyInfo.SetValue(obj, reader.ReadInt(), null);
		}
		else if (propertyInfo.PropertyType == typeof(long))
		{
			propertyInfo.SetValue(obj, reader.ReadLong(), null);
		}
		else if (propertyInfo.PropertyType == typeof(float))
		{
			propertyInfo.SetValue(obj, reader.ReadFloat(), null);
		}
		else if (propertyInfo.PropertyType == typeof(double))
		{
			propertyInfo.SetValue(obj, reader.ReadDouble(), null);
		}
		else if (propertyInfo.PropertyType == typeof(System.DateTime))
		{
			propertyInfo.SetValue(obj, reader.ReadDateTime(), null);
		}
		else if (propertyInfo.PropertyType == typeof(System.TimeSpan))
		{
			propertyInfo.SetValue(obj, reader.ReadTimeSpan(), null);
		}
		else if (propertyInfo.PropertyType == typeof(System.DateTimeOffset))
		{
			propertyInfo.SetValue(obj, reader.ReadDateTimeOffset(), null);
		}
		else if (propertyInfo.PropertyType == typeof(byte))
		{
			propertyInfo.SetValue(obj, reader.ReadByte(), null);
		}
		else if (propertyInfo.PropertyType == typeof(bool))
		{
			propertyInfo.SetValue(obj, reader.ReadBool(), null);
		}
		else if (propertyInfo.PropertyType.IsClass)
		{
			MethodInfo genericReadMethod = typeof(DEDeserializer).GetMethod("DoDeserialize", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			MethodInfo specificReadMethod = genericReadMethod.MakeGenericMethod((propertyInfo.PropertyType));
			
			object value = specificReadMethod.Invoke(null, new object[]{ reader });
			propertyInfo.SetValue(obj, value, null);
		}
		else
		{
			DEDebug.LogError("ReadProperty - Unsupported type=" + propertyInfo.PropertyType.Name + " property=" + propertyInfo.Name);
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Retrieves a list of serializable items
	/// </summary>
	/// <param name="obj">Objects to indrospect</param>
	public static List<DESerializableItem> GetSerializableItems<T>(T obj)
	{
		// The key uses the runtime type when obj is set, so a subclass passed as its base T gets
		// its own member list.
		string objTypeKey = (obj == null ? typeof(T) : obj.GetType()).AssemblyQualifiedName;
		
		// object of the same type have cached serializable items.
		if (DESerializableItem.cachedSerializableItems.ContainsKey(objTypeKey))
		{
			return DESerializableItem.cachedSerializableItems[objTypeKey];
		}
		
		List<DESerializableItem>	items	= new List<DESerializableItem>();
		
		// just return an empty array if null is passed as obj!
		if (obj == null)
		{
			// This empty list is not cached, so a later non-null call for the same type still
			// builds the real list.
			return items;
		}
		
		// Only instance members are collected, so static and const fields never take part. Private
		// members declared on base classes are not returned by these calls.
		BindingFlags bindingAttr		= BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		FieldInfo[] allFields			= obj.GetType().GetFields(bindingAttr);

		// first collect the fields
		for(int f = 0; f < allFields.Length; ++f)
		{
			FieldInfo fieldInfo = allFields[f];

			// Auto-property backing fields are skipped because the property itself is collected
			// below. Fields are excluded by DESerializer_Exclude, while properties use
			// DEObjectData_DontSerialize instead.
			if
			(
				fieldInfo 							== null	||
				fieldInfo.Name						== null	||
				fieldInfo.GetCustomAttribute<DESerializer_Exclude>(true) != null ||
				fieldInfo.Name.Contains("k__BackingField")
			)
			{
				continue;
			}

			items.Add(new DESerializableItem(allFields[f]));
		}
		
		PropertyInfo[] allProperties	= obj.GetType().GetProperties(bindingAttr);

		// then collect the properties
		for(int i = 0; allProperties != null && i < allProperties.Length; ++i)
		{
			PropertyInfo propertyInfo	= allProperties[i];
			
			// GetSetMethod() without arguments returns only a public setter, so a property with a
			// non-public setter is skipped even though CanWrite is true. Combined with the
			// backing-field filter, an auto-property with a private setter is not written at all.
			if
			(
				propertyInfo					== null ||
				propertyInfo.Name				== null ||
				propertyInfo.GetCustomAttribute<DEObjectData_DontSerialize>(true) != null ||
				!propertyInfo.CanWrite			||
				propertyInfo.GetSetMethod() == null
			)
			{
				continue;
			}
			
			items.Add(new DESerializableItem(allProperties[i]));
		}
		
		// sort fields and properties alphabeticaly
		items.Sort((DESerializableItem a, DESerializableItem b) => a.CompareTo(b));
		
		// The cached, sorted list fixes the byte layout for this type. Because names are never
		// written, adding, renaming or reordering members changes how existing data decodes.
		DESerializableItem.cachedSerializableItems.Add(objTypeKey, items);
		
		return items;
	}
}

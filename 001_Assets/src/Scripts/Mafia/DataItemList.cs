/*
 * DataConvertible is the contract that lets DataItemList serialize its items. DataItemList keeps
 * them in a list and stores item i under the decimal string of i. Reading needs T to have a public
 * static FromData(DEObjectData), found by reflection, because the interface declares only ToData.
 */
using System.Collections.Generic;

public interface DataConvertible
{
	DEObjectData ToData();
}

public class DataItemList<T> where T : DataConvertible
{
	public int count{ get{ return list.Count; } }

	public List<T> list = new List<T>();
	
	public void Add(T item)
	{
		// Add never puts a null into the list.
		if( item != null )
		{
			this.list.Add(item);
		}
	}

	public T GetAt(int index)
	{
		// Only the upper bound is checked; an index at or past the end logs an error and returns
		// default(T).
		if( index >= list.Count )
		{
			DEDebug.LogError("Invalid index!");
			return default(T);
		}
		return list[index];
	}
	
	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();

		for( int i=0; i < count; i++ )
		{
			data.SetData(i.ToString(),GetAt(i).ToData());
		}
		
		return data;
	}
	
	public override string ToString()
	{
		return ToData().ToString();
	}
	
	public static DataItemList<T> FromData(DEObjectData data)
	{
		if( data == null ) return null;
		
		int i=0;
		DataItemList<T> result = new DataItemList<T>();
		// Reading stops at the first missing key. Null item data or a null FromData result is
		// skipped while counting goes on, so the list can be shorter than the number of keys.
		while( data.ContainsKey(i.ToString()) )
		{
			DEObjectData itemData = data.GetData(i.ToString());
			if( itemData != null )
			{
				// The method is looked up by name and parameter type. If it is missing, the whole
				// read returns null rather than a partial list.
				System.Reflection.MethodInfo methodInfo = typeof(T).GetMethod("FromData",new System.Type[]{typeof(DEObjectData)});
				if( methodInfo == null )
				{
					DEDebug.LogError("methodInfo = null");
					return null;
				}
				
				T item = (T)methodInfo.Invoke(null,new object[]{itemData});
				if( item != null )
				{
					result.Add(item);
				}
			}
			i++;
		}
		return result;
	}
	
	public static DataItemList<T> FromString(string s)
	{
		DEObjectData data = DEObjectData.FromString(s);
		return FromData(data);
	}
}

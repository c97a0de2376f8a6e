/// <summary>
/// Makes any class serializable using DESerializer.
/// To serialize your object:
/// 
///		DEObjectDataSerializable<POI> poiData = new DEObjectDataSerializable<POI>(poi);
///		DEObjectData data = poiData.ToData();
///		byte[] rawData = data.ToBytes();
///		
/// To deserialize your object:
/// 
///		byte[] rawData = GetSomeBytesFrom ISODatabase or WEB
///		DEObjectData data = DEObjectData.FromBytes(rawData);
///		POI poi = DEObjectDataSerializable<POI>.FromData(data);
/// </summary>
public class DEObjectDataSerializable<T> where T : new()
{
	/// <summary>
	/// Converts this object to DEObjectData
	/// </summary>
	public DEObjectData ToData()
	{
		return DEObjectData.ToObjectData(this);
	}

	/// <summary>
	/// Converts a DEObjectData back to an object of type T
	/// </summary>
	public static T FromData(DEObjectData data)
	{
		return DEObjectData.FromObjectData<T>(data);
	}
}

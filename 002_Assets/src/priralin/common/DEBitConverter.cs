/*
 * Converts string, DateTime, int, uint and DEObjectData values to and from byte arrays by checking
 * typeof(T) at run time. Strings are stored as raw UTF-16 code units, two bytes per char, with no
 * length prefix. DateTime is written as its ToString text and read back with DateTime.TryParse.
 * Ints use BitConverter in machine byte order, and DEObjectData uses its own ToBytes and
 * FromBytes. Unsupported types log an error and yield default or null instead of throwing.
 * CanConvert accepts the same five types.
 */
using System;
using System.Text;


public static class DEBitConverter {
	public static bool CanConvert(Type t) {
		if(t == typeof(string) || t == typeof(DateTime) || t == typeof(int) || t == typeof(uint) || t == typeof(DEObjectData))
			return true;
		return false;
	}

	public static T FromBytes<T>(byte[] value) {
		if(value == null) {
			DEDebug.LogErrorWithStackTrace("DEBitConverter.ConvertFromBytes<T>: value is null!");
			return default(T);
		}
        
		// The cast through object boxes the converted value so it can be returned as T once the
		// type check has matched.
		if(typeof(T) == typeof(string))
			return (T)(object)ConvertFromByteArray(value);
		else if(typeof(T) == typeof(DateTime))
			return (T)(object)BytesToDateTime(value);
		else if(typeof(T) == typeof(int))
			return (T)(object)BitConverter.ToInt32(value, 0);
		else if(typeof(T) == typeof(uint))
			return (T)(object)BitConverter.ToUInt32(value, 0);
        else if(typeof(T) == typeof(DEObjectData))
			return (T)(object)DEObjectData.FromBytes(value);

		// Reached for any T not matched above.
		DEDebug.LogErrorWithStackTrace("DEBitConverter - Unable to convert to type " + typeof(T) + ". Returning default value");
		return default(T);
	}

	public static byte[] ToBytes<T>(T value) {
		// Has no null check; a null string yields null from ConvertToByteArray.
		if(typeof(T) == typeof(string))
			return ConvertToByteArray((string)(object)value);
		else if(typeof(T) == typeof(DateTime))
			return ConvertToByteArray((DateTime)(object)value);
		else if(typeof(T) == typeof(int))
			return BitConverter.GetBytes((int)(object)value);
		else if(typeof(T) == typeof(uint))
			return BitConverter.GetBytes((uint)(object)value);
        else if(typeof(T) == typeof(DEObjectData))
			return ((DEObjectData)(object)value).ToBytes();

		DEDebug.LogErrorWithStackTrace("DEBitConverter.ConvertToByteA<T>() - Unable to convert to type " + typeof(T) + ". Returning null.");
		return null;
	}
	
	/// <summary>
	/// Buffer.BlockCopy copies the chars' memory layout, so "AB" becomes 4 bytes whose order
	/// follows the machine: 41 00 42 00 on a little-endian one.
	/// </summary>
	static byte[] ConvertToByteArray(string s) {
		if(s == null)
			return null;
		//take our string and convert it to a byte array
		byte[] bytes = new byte[s.Length * 2];
		
		//the .net framework guarantees taht char is 16 bits
        Buffer.BlockCopy(s.ToCharArray(), 0, bytes, 0, bytes.Length);
		
		return bytes;
	}
	
	static string ConvertFromByteArray(byte[] bytes) {
		if(bytes == null)
			return null;
		// Every two bytes become one char, so a 4-byte input yields a 2-char string.
		char[] chars = new char[bytes.Length / 2];
		
        Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
		
		return new string(chars);
	}

	public static byte[] ConvertToByteArray(DateTime dt) {
		// Uses the default ToString format under the current culture, which holds no fractions of
		// a second. Those are not restored, and reading back relies on TryParse accepting the same
		// text.
		return ConvertToByteArray(dt.ToString());
	}

	public static DateTime BytesToDateTime(byte[] bytes) {
		var dtStr = ConvertFromByteArray(bytes);
		DateTime result;
		if (DateTime.TryParse(dtStr, out result))
			return result;

		DEDebug.LogError("Unable to convert date time: " + dtStr);
		// A parse failure is logged and turns into DateTime.MinValue instead of an exception.
		return DateTime.MinValue;
	}

	/// <summary>
	/// Round-trips one value of each kind except uint through ToBytes and FromBytes and logs the
	/// results for inspection.
	/// </summary>
	public static void DoTests() {
		// test deobjectdata
		DEObjectData objectData = new DEObjectData();
        objectData.SetString("name", "alex");
        DEDebug.Log(DEBitConverter.FromBytes<DEObjectData>(DEBitConverter.ToBytes(objectData)).ToString());
        
		// test string
        DEDebug.Log(DEBitConverter.FromBytes<string>(DEBitConverter.ToBytes("TESTING MY NAME IS ALEX")));
        
		// test int
        DEDebug.Log(DEBitConverter.FromBytes<int>(DEBitConverter.ToBytes(1234123412)).ToString());
        
		// test date time
        DEDebug.Log(DEBitConverter.FromBytes<DateTime>(DEBitConverter.ToBytes(DateTime.Now)).ToString());
	}
}

using System;
using UnityEngine;
using System.Text;

/// <summary>
/// Converts various data types into and out of byte arrays
/// </summary>
public static class DEBitConverter {
	static System.Text.UnicodeEncoding encoder = new System.Text.UnicodeEncoding();
	
	// return true if DEBitConverter can convert to and from T
	public static bool CanConvert(Type t) {
		if( t == typeof( string ) ||
			t == typeof( DateTime ) ||
			t == typeof( Int32 ) ||
			t == typeof( UInt32 ) ||
			t == typeof( DEObjectData ) ) {
			return true;
		}
		return false;
	}
	
	public static T FromBytes<T>( byte[] value ) {
		if( value == null ) {
			DEDebug.LogErrorWithStackTrace( "DEBitConverter.ConvertFromBytes<T>: value is null!" );
			return default(T);
		}		
		if( typeof(T) == typeof( string ) ) {
			return (T)((object)ConvertFromByteArray( value ) );
		}
		if( typeof(T) == typeof( DateTime ) ) {
			return (T)((object)BytesToDateTime( value ) );
		}
		if( typeof(T) == typeof( Int32 ) ) {
			return (T)((object)BitConverter.ToInt32( value, 0 ) );
		}
		if( typeof(T) == typeof( UInt32 ) ) {
			return (T)((object)BitConverter.ToUInt32( value, 0 ) );
		}
		if( typeof(T) == typeof( DEObjectData ) ) {
			return (T)((object)DEObjectData.FromBytes( value ) );
		}
		DEDebug.LogErrorWithStackTrace( "DEBitConverter - Unable to convert to type " + typeof(T) + ". Returning default value" );
		return default(T);
 	}
	
	/// <summary>
	/// Converts various data types into a byte array
	/// </summary>
	/// <param name="value">Value.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static byte[] ToBytes<T>( T value ) {
		if( typeof(T) == typeof( string ) ) {
			return ConvertToByteArray( (string)((object)(value)) );
		}
		if( typeof(T) == typeof( DateTime ) ) {
			return ConvertToByteArray( (DateTime)((object)(value)) );
		}
		if( typeof(T) == typeof( Int32 ) ) {
			return BitConverter.GetBytes( (Int32)((object)value) );
		}
		if( typeof(T) == typeof( UInt32 ) ) {
			return BitConverter.GetBytes( (UInt32)((object)value) );
		}
		if( typeof(T) == typeof( DEObjectData ) ) {
			return ((DEObjectData)(object)(value)).ToBytes();
		}				
		
		DEDebug.LogErrorWithStackTrace( "DEBitConverter.ConvertToByteA<T>() - Unable to convert to type " + typeof(T) + ". Returning null." );
		return null;
	}
	
	/// <summary>
	/// Converts a string to a byte array for transmission
	/// </summary>
	/// <returns>The to byte array.</returns>
	/// <param name="s">The string to convert</param>
	private static byte[] ConvertToByteArray( string s ) {
		if( s == null ) {
			return null;
		}
		byte[] b = new byte[s.Length * 2];
		Buffer.BlockCopy( s.ToCharArray(), 0, b, 0, b.Length );
		return b;
	}
	
	/// <summary>
	/// Converts a byte array into a string
	/// </summary>
	/// <returns>The from byte array.</returns>
	/// <param name="bytes">The byte array to convert to a string</param>
	private static string ConvertFromByteArray( byte[] bytes ) {
		if( bytes == null ) {
			return null;
		}
        char[] chrs = new char[bytes.Length / 2];
        Buffer.BlockCopy( bytes, 0, chrs, 0, bytes.Length );
        return new string( chrs );
	}
	
	/// <summary>
	/// Converts a DateTime to a byte array holding its string form
	/// </summary>
	/// <returns>The to byte array.</returns>
	/// <param name="dt">Value.</param>
	public static byte[] ConvertToByteArray( DateTime dt ) {
		return ConvertToByteArray( dt.ToString() );
	}
	
	/// <summary>
	/// Parses the DateTime stored as a string in the byte array in <paramref name="bytes"/>, and returns it
	/// </summary>
	/// <returns>The to date time.</returns>
	/// <param name="bytes">Bytes.</param>
	public static DateTime BytesToDateTime( byte[] bytes ) {
		string s = ConvertFromByteArray( bytes );
		
		DateTime t;
		
		if( DateTime.TryParse( s, out t ) ) {
			return t;
		} else {
			DEDebug.LogError( "Unable to convert date time: " + s );
			return DateTime.MinValue;
		}
		
	}
	
	public static void DoTests() {
		DEObjectData data = new DEObjectData();
		data.SetString("name", "alex" );
		DEDebug.Log( FromBytes<DEObjectData>( ToBytes<DEObjectData>( data ) ).ToString() );
		DEDebug.Log( FromBytes<string>( ToBytes<string>( "TESTING MY NAME IS ALEX" ) ) );
		DEDebug.Log( FromBytes<int>( ToBytes<int>( 1234123412 ) ).ToString() );
		DEDebug.Log( FromBytes<DateTime>( ToBytes<DateTime>( DateTime.Now ) ).ToString() );
	}
};

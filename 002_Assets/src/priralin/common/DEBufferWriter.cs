/*
 * Serializes values into a pooled DEByteBuffer in the layout DEBufferReader reads back. Writers
 * are made only through Get, which pairs a new writer with a buffer taken from a static
 * DEAllocator pool. Release returns that buffer and leaves the writer with none, so any later Add
 * call throws NullReferenceException. Float and double conversion goes through static scratch
 * arrays shared by every writer.
 */
using System;
using System.Text;


public class DEBufferWriter {
	DEByteBuffer buffer;
	
	/// <summary>
	/// Private so writers can only be created through Get, which attaches a buffer.
	/// </summary>
	DEBufferWriter() { }
	
	/// <summary>
	/// The delegate is the pool's allocate callback, so buffers are cleared when handed out rather
	/// than when returned.
	/// </summary>
	static DEAllocator<DEByteBuffer> byteBufferPool = new DEAllocator<DEByteBuffer>(delegate(DEByteBuffer b) { b.Clear(); } );
	
	/// <summary>
	/// Shared scratch space that spares float and double writes a per-call allocation.
	/// </summary>
	static byte[] floatBytes = new byte[4];
	static float[] floatArray = new float[1];
	
	static byte[] doubleBytes = new byte[8];
	static double[] doubleArray = new double[1];
	
	public DEByteBuffer GetBuffer() {
		return buffer;
	}
	
	public static DEBufferWriter Get() {
		return new DEBufferWriter() { buffer = byteBufferPool.Get() };
	}
	
	public static void Release(DEBufferWriter writer) {
		if(writer != null) {
			// The ref parameter nulls the field only if the buffer was not already pooled; the
			// next line clears it in either case.
			byteBufferPool.Release( ref writer.buffer );
			writer.buffer = null;
		}
	}
	
	public void FreeMemory() {
		if(buffer != null) {
			buffer.FreeMemory();
		}
	}
	
	/// <summary>
	/// Writes a 4-byte byte count followed by the UTF-8 bytes, or -1 for null. For example, "hé" is
	/// written as length 3, then 68 C3 A9.
	/// </summary>
	public void AddStringAsUTF8(string s) {
		if(s != null) {
			//take our string and convert it to a byte array
			var bytes = Encoding.UTF8.GetBytes(s);
			if(bytes != null) {
				AddInt(bytes.Length);
				for(int i = 0; i < bytes.Length; i++) {
					buffer.Add(bytes[i]);
				}
			} else {
				AddInt(0);
			}
		} else {
			// Add null entry
			AddInt(-1);
		}
	}
	
	/// <summary>
	/// On a little-endian machine the most significant byte goes first, so 258 is written as 00 00
	/// 01 02, mirroring ReadInt.
	/// </summary>
	public void AddInt(int intValue) {
		if(BitConverter.IsLittleEndian) {
			buffer.Add( (byte)(intValue >> 24) );
			buffer.Add( (byte)(intValue >> 16) );
			buffer.Add( (byte)(intValue >> 8) );
			buffer.Add( (byte)(intValue) );
		} else {
			buffer.Add( (byte)(intValue) );
			buffer.Add( (byte)(intValue >> 8) );
			buffer.Add( (byte)(intValue >> 16) );
			buffer.Add( (byte)(intValue >> 24) );
		}
	}

	public void AddDateTime(DateTime dateTime) {
		AddLong(dateTime.Ticks);
	}

	public void AddTimeSpan(TimeSpan timeSpan) {
		AddLong(timeSpan.Ticks);
	}

	public void AddDateTimeOffset(DateTimeOffset dt) {
		// Stores the local date-time ticks and the offset ticks separately, in the order
		// ReadDateTimeOffset expects.
		long dtTicks = dt.DateTime.Ticks;
		long tsTicks = dt.Offset.Ticks;
		AddLong(dtTicks);
		AddLong(tsTicks);
	}
	
	public void AddLong(long longValue) {
		if(BitConverter.IsLittleEndian) {
			buffer.Add( (byte)(longValue >> 56) );
			buffer.Add( (byte)(longValue >> 48) );
			buffer.Add( (byte)(longValue >> 40) );
			buffer.Add( (byte)(longValue >> 32) );
			buffer.Add( (byte)(longValue >> 24) );
			buffer.Add( (byte)(longValue >> 16) );
			buffer.Add( (byte)(longValue >> 8) );
			buffer.Add( (byte)(longValue) );
		} else {
			buffer.Add( (byte)(longValue) );
			buffer.Add( (byte)(longValue >> 8) );
			buffer.Add( (byte)(longValue >> 16) );
			buffer.Add( (byte)(longValue >> 24) );
			buffer.Add( (byte)(longValue >> 32) );
			buffer.Add( (byte)(longValue >> 40) );
			buffer.Add( (byte)(longValue >> 48) );
			buffer.Add( (byte)(longValue >> 56) );
		}
	}
	
    public void AddFloat(float floatValue)
    {
		floatArray[0] = floatValue;
		// BlockCopy gives the machine's byte order. Reversing on big-endian machines keeps floats
		// little-endian in the buffer.
		Buffer.BlockCopy(floatArray, 0, floatBytes, 0, floatBytes.Length);
        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(floatBytes);
        }
		for(int i = 0; i < floatBytes.Length; i++) {
			buffer.Add( floatBytes[i] );
		}
    }
	
    public void AddDouble(double doubleValue)
    {
		doubleArray[0] = doubleValue;
		// Same little-endian rule as AddFloat, over eight bytes.
		Buffer.BlockCopy(doubleArray, 0, doubleBytes, 0, doubleBytes.Length);
        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(doubleBytes);
        }
		for(int i = 0; i < doubleBytes.Length; i++) {
			buffer.Add( doubleBytes[i] );
		}
    }
	
	
	public void AddByte(byte b) {
		buffer.Add(b);
	}
	
	public void AddBool(bool b) {
		AddByte(b ? (byte)1 : (byte)0);
	}
	
	public byte[] GetBytes() {
		// Returns a copy of only the bytes written so far.
		return buffer.ToArray();
	}
	
	public void AddBytes(byte[] bytes) {
		// Length-prefixed like AddStringAsUTF8. A null array throws at bytes.Length.
		AddInt(bytes.Length);
		
		for(int i = 0; i < bytes.Length; i++) {
			AddByte(bytes[i]);
		}
	}
				
	//// Legacy methods
	
	public void AddStringAsUTF8_Legacy(string s) {
		// Each char is cut to its low byte, then a zero terminator follows. A null string writes
		// only the terminator, which the legacy reader returns as "".
		if(s != null) {
			for(int i = 0; i < s.Length; i++) {
				// NOTE: Instead of writing the bytes for the string as UTF-8, this writes
				// them as the characters
				buffer.Add((byte)s[i]);
			}
		}
		// Add a terminating null character
		buffer.Add(0);
	}
	
	public void AddStringAsUnicode_Legacy(string s) {
		// Writes a byte-count prefix, then UTF-16 code units in machine order. A null string
		// throws here.
		byte[] bytes = new byte[s.Length * 2];
        Buffer.BlockCopy(s.ToCharArray(), 0, bytes, 0, bytes.Length);
		AddInt(bytes.Length);
		for(int i = 0; i < bytes.Length; i++) {
			buffer.Add(bytes[i]);
		}
	}
	
	/// <summary>
	/// True when every char is below 256 and so survives the one-byte-per-char legacy write; null
	/// counts as representable.
	/// </summary>
	public static bool CanBeRepresentedAsUTF8_Legacy(string s) {
		if(s != null) {
			for(int i = 0; i < s.Length; i++) {
				if(s[i] >= 256)
					return false;
			}
		}
		return true;
	}
}

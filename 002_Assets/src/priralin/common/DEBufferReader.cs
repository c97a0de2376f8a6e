/*
 * Reads values one after another from a byte array through a cursor that each Read call moves past
 * the bytes it used. Values must therefore be read in the same order and with the same types
 * DEBufferWriter wrote them. No method checks bounds, so reading past the end throws from the
 * array access or BitConverter. ResetCursor rewinds the cursor to the start for another pass.
 */
using System;
using System.Text;
using System.Collections.Generic;


public class DEBufferReader {
	byte[] buffer;
	int pos;
	
	/// <summary>
	/// Reused scratch list for the null-terminated legacy string read.
	/// </summary>
	List<byte> tmp = new List<byte>();
	
	public DEBufferReader(byte[] buffer) {
		this.buffer = buffer;
		this.pos = 0;
	}
	
	/// <summary>
	/// Lazily created scratch arrays, used only on big-endian machines to reverse float and double
	/// bytes.
	/// </summary>
	byte[] _tmp4Bytes;
	byte[] tmp4Bytes {
		get {
			if(_tmp4Bytes != null)
				return _tmp4Bytes;
			_tmp4Bytes = new byte[4];
			return _tmp4Bytes;
		}
	}
	
	byte[] _tmp8Bytes;
	byte[] tmp8Bytes {
		get {
			if(_tmp8Bytes != null)
				return _tmp8Bytes;
			_tmp8Bytes = new byte[8];
			return _tmp8Bytes;
		}
	}
	
	public void ResetCursor() {
		this.pos = 0;
	}
	
	// If null, -1 will be written, if "" a 0 will be written, otherwise its data
	public string ReadStringStoredAsUTF8() {
		// A 4-byte length prefix comes first: -1 (any negative) gives null, 0 gives "". On a
		// little-endian machine, 00 00 00 03 61 62 63 reads as "abc" and moves the cursor 7 bytes.
		int len = ReadInt();
		if(len > 0) {
			var s = Encoding.UTF8.GetString(buffer, pos, len);
			pos += len;
			return s;
		} else if(len == 0) {
			return string.Empty;
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// Collects bytes up to a zero byte or the end of the buffer, then steps over the terminator.
	/// If no terminator exists, the cursor ends one past the buffer and BytesLeft reports -1.
	/// </summary>
	public string ReadStringStoredAsUTF8_Legacy() {
		tmp.Clear();
		while(pos < buffer.Length && buffer[pos] != 0) {
			tmp.Add( buffer[pos] );
			pos++;
		}
		//skip the null byte
		pos++;
		return Encoding.UTF8.GetString(tmp.ToArray(), 0, tmp.Count);
	}
	
	/// <summary>
	/// The prefix counts bytes, two per char, in machine order.
	/// </summary>
	public string ReadStringStoredAsUnicode_Legacy() {
		//get its length
		int len = ReadInt();
		byte[] bytes = new byte[len];
		for(int i = 0; i < bytes.Length; i++) {
			bytes[i] = buffer[pos];
			pos++;
		}

		//now convert to a string
		char[] ca = new char[bytes.Length / 2];
        Buffer.BlockCopy(bytes, 0, ca, 0, bytes.Length);
        var ret = new String(ca);
		
		return ret;
	}
	
	/// <summary>
	/// On a little-endian machine the first byte is the most significant, so ints are big-endian in
	/// the buffer. On a big-endian machine the order flips, matching AddInt on either kind of
	/// machine.
	/// </summary>
	public int ReadInt() {
		int intValue = 0;
		
		//if the bit converter is little-endian, read in reverse order
		if(BitConverter.IsLittleEndian) {
			uint unsigned0 = (uint)(buffer[0+pos]);
			uint unsigned1 = (uint)(buffer[1+pos]);
			uint unsigned2 = (uint)(buffer[2+pos]);
			uint unsigned3 = (uint)(buffer[3+pos]);

			// Example: bytes 00 00 01 02 become 0x00000102, which is 258.
			uint val = unsigned0 << 24 
				| unsigned1 << 16 
					| unsigned2 << 8 
					| unsigned3;
					
			// The uint-to-int cast wraps values of 0x80000000 and above to negatives, so FF FF FF
			// FF reads as -1.
			intValue = (int)val;
		} else {
			uint unsigned0 = (uint)(buffer[0+pos]);
			uint unsigned1 = (uint)(buffer[1+pos]) << 8;
			uint unsigned2 = (uint)(buffer[2+pos]) << 16;
			uint unsigned3 = (uint)(buffer[3+pos]) << 24;
					
			uint val = unsigned0 
				| unsigned1;
		    val |= unsigned2;
		    val |= unsigned3;
					
			intValue = (int)val;
		}
		
		pos+=4;
		return intValue;
	}

	public DateTime ReadDateTime() {
		// Only ticks are stored, so the DateTimeKind comes back as Unspecified.
		return new DateTime(ReadLong());
	}

	public TimeSpan ReadTimeSpan() {
		return new TimeSpan(ReadLong());
	}

	public DateTimeOffset ReadDateTimeOffset() {
		// Order must match AddDateTimeOffset: date-time ticks first, then offset ticks.
		long dtTicks = ReadLong();
		long offsetTicks = ReadLong();
		return new DateTimeOffset(new DateTime(dtTicks), new TimeSpan(offsetTicks));
	}
	
	public long ReadLong() {
		long loloValue = 0;
		// Same byte order rule as ReadInt, widened to eight bytes.
		if(BitConverter.IsLittleEndian) {
			ulong unsigned0 = (ulong)(buffer[0+pos]);
			ulong unsigned1 = (ulong)(buffer[1+pos]);
			ulong unsigned2 = (ulong)(buffer[2+pos]);
			ulong unsigned3 = (ulong)(buffer[3+pos]);
			ulong unsigned4 = (ulong)(buffer[4+pos]);
			ulong unsigned5 = (ulong)(buffer[5+pos]);
			ulong unsigned6 = (ulong)(buffer[6+pos]);
			ulong unsigned7 = (ulong)(buffer[7+pos]);

			ulong val = unsigned0 << 56
				| unsigned1 << 48
				| unsigned2 << 40
				| unsigned3 << 32
				| unsigned4 << 24
				| unsigned5 << 16 
				| unsigned6 << 8 
				| unsigned7;
					
			loloValue = (long)val;
		} else {
			ulong unsigned0 = (ulong)(buffer[0+pos]);
			ulong unsigned1 = (ulong)(buffer[1+pos]) << 8;
			ulong unsigned2 = (ulong)(buffer[2+pos]) << 16;
			ulong unsigned3 = (ulong)(buffer[3+pos]) << 24;
			ulong unsigned4 = (ulong)(buffer[4+pos]) << 32;
			ulong unsigned5 = (ulong)(buffer[5+pos]) << 40;
			ulong unsigned6 = (ulong)(buffer[6+pos]) << 48;
			ulong unsigned7 = (ulong)(buffer[7+pos]) << 56;
					
			ulong val = unsigned0 
				| unsigned1
		        | unsigned2
		        | unsigned3
		        | unsigned4
		        | unsigned5
		        | unsigned6
		        | unsigned7;

					
			loloValue = (long)val;
		}
		
		pos+=8;
		return loloValue;
	}
	
	public float ReadFloat() {
        float retval;

		// Floats are always little-endian in the buffer. A big-endian machine copies them into
		// scratch space and reverses before converting.
		if (!BitConverter.IsLittleEndian)
        {
            for(int i = 0; i < tmp4Bytes.Length; i++) {
                tmp4Bytes[i] = buffer[pos+i];
            }
            Array.Reverse(tmp4Bytes);
            retval = BitConverter.ToSingle(tmp4Bytes, 0);
        }
        else
        {
			retval = BitConverter.ToSingle(buffer, pos); 
        }
        pos+=4;
        return retval;
	}
	
    public double ReadDouble()
    {
        double retval = 0;
        // Same little-endian rule as ReadFloat, over eight bytes.
        if (!BitConverter.IsLittleEndian)
        {
            for(int i = 0; i < tmp8Bytes.Length; i++) {
                tmp8Bytes[i] = buffer[pos+i];
            }
            Array.Reverse(tmp8Bytes);
            retval = BitConverter.ToDouble(tmp8Bytes, 0);
        }
        else
        {
            retval = BitConverter.ToDouble(buffer, pos);
        }
        pos+=8;
        return retval;
    }
	
	
	
	public byte ReadByte() {
		return buffer[pos++];
	}
	
	public bool ReadBool() {
		byte b = ReadByte();
		// Only the value 1 means true; any other byte reads as false.
		return b == 1;
	}
	
	public byte[] ReadBytes() {
		int readNum = ReadInt();
		// The cursor has already moved past the 4-byte prefix when a negative length returns null.
		if(readNum < 0) {
			DEDebug.LogError("DEBufferReader.ReadBytes() - Length < 0");
			return null;
		}
		
		byte[] newBuf = new byte[readNum];
		
		for(int i = 0; i < readNum; i++) {
			newBuf[i] = ReadByte();
		}
		return newBuf;
	}
	
	public int BytesLeft() {
		// Returns -1 when no buffer was given.
		return buffer != null ? buffer.Length - pos : -1;
	}
}

/*
 * Reads values in sequence from a byte array, moving a shared cursor past each value. Callers must
 * read fields in the order they were written. Strings can be read in a length-prefixed UTF-8 form
 * or in two older layouts. Integers and floats are decoded by hand, with a separate branch for the
 * host's byte order.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// NOT THREAD SAFE
/// Stream reader, where the underlying data is stored in a byte buffer
/// </summary>
public class DEBufferReader {
	private byte[] buffer;
	private int pos;
	/// <summary>
	/// Scratch list reused by the zero-terminated string reader.
	/// </summary>
	private List<byte> tmp = new List<byte>();
    private byte[] _tmp4Bytes = null;
    
    /// <summary>
    /// Created on first use, then reused by ReadFloat on big-endian hosts.
    /// </summary>
    private byte[] tmp4Bytes {
        get {
            if (_tmp4Bytes != null) {
                return _tmp4Bytes;
            }
            _tmp4Bytes = new byte[4];
            return _tmp4Bytes;
        }
    }
	
	public DEBufferReader( byte[] buffer ) {
		this.buffer = buffer;
		pos = 0;
	}

	public void ResetCursor() {
		this.pos = 0;
	}
	
    // strings prefixed by its length, formatted using UTF8 encoding.
	public string ReadStringStoredAsUTF8() {
		int length = this.ReadInt();
		// A negative length, for example -1, gives null, and zero gives an empty string. Neither
		// case moves the cursor beyond the prefix.
		if( length > 0 ) {			
			string s = Encoding.UTF8.GetString( this.buffer, this.pos, length );
			this.pos += length;
			return s;
        } else if (length == 0) {
			return string.Empty;
		} else {
			return null;
		}
	}
    
    // legacy string reading - use for old save files
    public string ReadStringStoredAsUTF8_Legacy() {
        this.tmp.Clear();
		// Collects bytes up to a zero byte or the end of the buffer.
		while( this.pos < this.buffer.Length && this.buffer[this.pos] != (byte)0 ) {			
			this.tmp.Add(this.buffer[this.pos]);
			this.pos++;
		}
        // Skips the terminating zero byte.
        this.pos += 1;

		return System.Text.Encoding.UTF8.GetString(this.tmp.ToArray(), 0, this.tmp.Count); 
	}
    
    public string ReadStringStoredAsUnicode_Legacy() {
        // The prefix counts bytes, not characters. The bytes are copied to chars two at a time.
        int length = this.ReadInt();
        byte[] dataToCopy = new byte[length];
        for(int i=0;i<dataToCopy.Length;i++) {
            dataToCopy[i] = this.buffer[this.pos];
            this.pos += 1;            
        }
        char[] chrs = new char[dataToCopy.Length / 2];
        Buffer.BlockCopy( dataToCopy, 0, chrs, 0, dataToCopy.Length );
        return new string( chrs );
	}
    
    // 32 bit integer to int
	public int ReadInt() {
		int i = 0;
		// On little-endian hosts the first byte is the most significant, so bytes 00 00 01 02 give
		// 258. The other branch treats the first byte as the least significant.
		if( BitConverter.IsLittleEndian ) {
			uint u1 = (uint)(this.buffer[this.pos + 0]);
			uint u2 = (uint)(this.buffer[this.pos + 1]);
			uint u3 = (uint)(this.buffer[this.pos + 2]);
			uint u4 = (uint)(this.buffer[this.pos + 3]);
			u1 = ( u1 << 24 ) | ( u2 << 16 ) | ( u3 << 8 ) | u4;
			i = (int)u1;
		} else {
			uint u1 = (uint)(this.buffer[this.pos + 0]);
			uint u2 = (uint)(this.buffer[this.pos + 1]);
			uint u3 = (uint)(this.buffer[this.pos + 2]);
			uint u4 = (uint)(this.buffer[this.pos + 3]);
			u1 = u1 | ( u2 << 8 ) | ( u3 << 16 ) | ( u4 << 24 );
			i = (int)u1;
		}
		this.pos += 4;
		return i;
    }
    
    // 64 bit integer to long
    public long ReadLong() {
        long val = 0;
		if( BitConverter.IsLittleEndian ) {
			ulong u1 = (ulong)(this.buffer[this.pos + 0]);
			ulong u2 = (ulong)(this.buffer[this.pos + 1]);
			ulong u3 = (ulong)(this.buffer[this.pos + 2]);
			ulong u4 = (ulong)(this.buffer[this.pos + 3]);
			ulong u5 = (ulong)(this.buffer[this.pos + 4]);
			ulong u6 = (ulong)(this.buffer[this.pos + 5]);
			ulong u7 = (ulong)(this.buffer[this.pos + 6]);
			ulong u8 = (ulong)(this.buffer[this.pos + 7]);
			u1 = ( u1 << 56 ) | ( u2 << 48 ) | ( u3 << 40 ) | ( u4 << 32 ) | ( u5 << 24 ) | ( u6 << 16 ) | ( u7 << 8 ) | u8;
			val = (long)u1;
		} else {
			ulong u1 = (ulong)(this.buffer[this.pos + 0]);
			ulong u2 = (ulong)(this.buffer[this.pos + 1]);
			ulong u3 = (ulong)(this.buffer[this.pos + 2]);
			ulong u4 = (ulong)(this.buffer[this.pos + 3]);
			ulong u5 = (ulong)(this.buffer[this.pos + 4]);
			ulong u6 = (ulong)(this.buffer[this.pos + 5]);
			ulong u7 = (ulong)(this.buffer[this.pos + 6]);
			ulong u8 = (ulong)(this.buffer[this.pos + 7]);
			u1 = u1 | ( u2 << 8 ) | ( u3 << 16 ) | ( u4 << 24 ) | ( u5 << 32 ) | ( u6 << 40 ) | ( u7 << 48 ) | ( u8 << 56 );
			val = (long)u1;
		}
		this.pos += 8;
        return val;
    }
    
    // ieee 754R float to float
    // 4 bytes
    public float ReadFloat() {
        float val;
		// Floats are read in little-endian order. On big-endian hosts the four bytes are copied to
		// the scratch array and reversed first.
		if( !BitConverter.IsLittleEndian ) {
            for(int i=0;i<4;i++) {
                this.tmp4Bytes[i] = this.buffer[this.pos+i];
            }
			Array.Reverse( this.tmp4Bytes );
			val = BitConverter.ToSingle( this.tmp4Bytes, 0 );
		} else {
			val = BitConverter.ToSingle( this.buffer, this.pos );
		}
		this.pos += 4;
        return val;
    }
    
    // byte to byte
	public byte ReadByte() {
		return this.buffer[this.pos++];
	}
}

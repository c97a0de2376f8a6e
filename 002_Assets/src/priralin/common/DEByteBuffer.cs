/*
 * Keeps a growable byte array that is appended to at a cursor. It starts at 1024 bytes and grows
 * by 1024 whenever the cursor would reach the last slot. Clear only resets the cursor and keeps
 * capacity and old bytes, while FreeMemory swaps in a fresh 1024-byte array.
 */
using System;

public class DEByteBuffer {
	byte[] buffer = new byte[1024];
	int pos;
	
	public DEByteBuffer() { }

	public byte[] innerArray {
		get { return buffer; }
	}

	public int nextPos {
		get { return pos; }
	}

	/// <summary>
	/// Writes at any index within innerArray without moving the cursor or growing. The parameter
	/// hides the field of the same name.
	/// </summary>
	public void SetByteAtPos(int pos, byte b) {
		buffer[pos] = b;
	}
	
	public void Add(byte b) {
		// Growth happens when the cursor reaches the last slot. With 1024 bytes, writing at index
		// 1023 first resizes to 2048.
		if(pos+1 == buffer.Length) {
			Array.Resize<byte>(ref buffer, buffer.Length + 1024);
		}
		buffer[pos] = b;
		pos++;
	}
	
	public int Count {
		get { return pos; }
	}
	
	public void Clear() {
		pos = 0;
	}
	
	public byte[] ToArray() {
		// Copies only the first pos bytes, leaving spare capacity behind.
		var result = new byte[pos];
		Buffer.BlockCopy(buffer, 0, result, 0, pos);
		
		return result;
	}
	
	public void FreeMemory() {
		this.buffer = new byte[1024];
		this.pos = 0;
	}
}

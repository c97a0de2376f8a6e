/*
 * Turns generic object data into a server request that can also hold a callback for the response,
 * set after construction.
 */
using System;

public class DEServerRequest : DEObjectData {
	
	private Action<DEObjectData>	_responseCallback;
	
	public DEServerRequest() {
	}
	
	public Action<DEObjectData>		responseCallback { get { return _responseCallback; } }
	public void SetResponseCallback( Action<DEObjectData> c ) { _responseCallback = c; }
	
	/// <summary>
	/// Builds a new request carrying data's members; its callback stays unset until
	/// SetResponseCallback is called.
	/// </summary>
	public static DEServerRequest FromData(DEObjectData data) {
		DEServerRequest serverReq = new DEServerRequest();
		serverReq.strings = data.strings;
		serverReq.ints = data.ints;
		serverReq.floats = data.floats;
		serverReq.longs = data.longs;
		serverReq.dataDict = data.dataDict;
		serverReq.byteArrays = data.byteArrays;
		return serverReq;
	}
}

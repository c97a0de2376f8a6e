using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

/// <summary>
/// Each instance sends one request on a background thread, started from the constructor; callers
/// poll isDone, then read error, bytes or text. Every request goes out as a multipart POST.
/// </summary>
public class MWWW
{	
	/*
	 *	
	 *	This is a replacement for Unity's WWW class. Creating the object starts the request on a
	 *	background thread; poll isDone, then read error, bytes or text.
	 *	
	 *	It's important to know that reads using stream.Read() might not return all the data in one go,
	 *	so PostFormData() loops until ContentLength bytes have been read.
	 */
	private string _url;
	private byte[] _requestData;
	
	private byte[] response;
	private WebRequest webRequest;
	private string _error;
	private bool _isDone;
	private string _text;

	private object lockObject = new object();

	public MWWW(string url)
	{
		CreateWebRequest(url, null);
	}

	public MWWW(string url, byte[] data)
	{
		CreateWebRequest(url, data);
	}
	
	// Upload Files
    public void PostFormData(string url, string file, string paramName, string contentType, byte[] bytes)
    {
		if (bytes == null)
		{
			// A null payload becomes an empty file part, so the single-argument constructor still
			// sends a POST with an empty body part.
			bytes = new byte[0];
		}

        string boundary = "THESE-ARE-THE-BOUNDARY-BYTES";
        // The separator opens with CRLF; the closing boundary at the end adds a trailing "--".
        byte[] separator = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");

        HttpWebRequest request = (HttpWebRequest)(WebRequest.Create(url));
        request.ContentType = "multipart/form-data; boundary=\"" + boundary + "\"";
        request.Method = "POST";
        request.KeepAlive = true;
        request.Credentials = System.Net.CredentialCache.DefaultCredentials;

        Stream requestStream = request.GetRequestStream();
        requestStream.Write(separator, 0, separator.Length);

        string formItem = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
        string header = string.Format(formItem, paramName, file, contentType);
        byte[] headerbytes = Encoding.UTF8.GetBytes(header);
        requestStream.Write(headerbytes, 0, headerbytes.Length);

        requestStream.Write(bytes, 0, bytes.Length);

        byte[] endBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
        requestStream.Write(endBytes, 0, endBytes.Length);
        requestStream.Close();

        using (WebResponse webResponse = request.GetResponse())
        {
            using (Stream stream = webResponse.GetResponseStream())
            {
                // A ContentLength of -1 means the length is unknown, so the whole stream is read
                // at once; otherwise exactly that many bytes are allocated.
                response = webResponse.ContentLength < 0 ? ReadToEnd(stream) : new byte[(int)webResponse.ContentLength];
                // When ReadToEnd was used, bytesRead starts at the full length and the loop is
                // skipped. For a length of 1000, reads might return 600 and then 400.
                for (int bytesRead = webResponse.ContentLength < 0 ? response.Length : 0; bytesRead < response.Length;)
				{
					int count = stream.Read(response, bytesRead, response.Length - bytesRead);
					if (count == 0)
					{
						// A zero read means the stream ended before ContentLength bytes arrived.
						throw new IOException("Premature end of data");
					}
					bytesRead += count;
				}
                stream.Close();
            }
            webResponse.Close();
        }
    }

	private static byte[] ReadToEnd(Stream stream)
	{
		MemoryStream buffered = new MemoryStream();
		stream.CopyTo(buffered);
		return buffered.ToArray();
	}

	private void CreateWebRequest(string url, byte[] requestData)
	{
		_url = url;
		_requestData = requestData;
		// _url and _requestData are assigned before the thread starts so the thread sees them.
		ThreadStart t = new ThreadStart(RequestThread);
		Thread thread = new Thread(t);
		thread.Start();
	}
	
	private void RequestThread()
	{
		// Do the bare-minimum error trapping and bomb out
		try
		{
			// The file name, field name and content type are the same for every request.
			PostFormData(url, "test.bin", "d", "application/octet-stream", _requestData);
		}
		catch (Exception e)
		{
			// This holds the full exception text; a non-null error is how callers detect failure.
			_error = e.ToString();
		}
		finally
		{
			// Set in finally, after response or error, so pollers always see completion, even when
			// an exception was thrown.
			lock (lockObject)
			{
				_isDone = true;
			}
		}
	}

	public bool isDone 
	{
		get
		{
			lock(lockObject)
			{
				return _isDone;
			}
		}
	}

	public string error
	{
		get
		{
			return _error;
		}
	}
	
	public string url 
	{
		get 
		{
			return _url;
		}
	}

	// returns without waiting if we haven't downloaded the file yet
	// never throws
	public int bytesDownloaded 
	{
		get 
		{
			// With a known length, response is assigned before its bytes are filled, so this can
			// report the full size early.
			return response == null ? 0 : response.Length;
		}
	}

	// does not wait; the data is only complete once isDone is true
	public byte[] bytes 
	{
		get 
		{
			return response;
		}
	}
	
	// returns null until the request has finished without error
	public string text 
	{
		get 
		{
			if (!isDone || error != null) 
			{
				return null;
			}

			// Decoded once and cached; response does not change after isDone.
			if (_text == null)
			{
				// we assume that the string is UTF8 on the webserver!
				_text = Encoding.UTF8.GetString(response);
			}

			return _text;
		}
	}
}

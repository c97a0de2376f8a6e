using System;

using UnityEngine;

namespace Priralin
{
	public static partial class ServerTime
	{
		/// <summary>
		/// Only one request at a time: while this is non-null, RequestTime does nothing, until
		/// Update clears it.
		/// </summary>
		private static MWWW www;
		
		/// <summary>
		/// Gets set when we have a server time and we use this as the base time,
		/// counting from the startingLocalTime and adding the local time since then.
		/// </summary>
		private static DateTime startingServerTime;
		
		/// <summary>
		/// Gets set at the same time as the startingServerTime, this is the
		/// local/device-time at the time we got server time
		/// </summary>
		private static DateTime startingLocalTime;

		private static DateTime currentLocalTime;
		
		public static void Init(ConfigFileContents config)
		{
			if (config.ContainsKey("time_server_url"))
			{
				serverUrl = config.GetString("time_server_url");
				RequestTime();
			}
		}
		
		/// <summary>
		/// ServerTime can only request a time if it has a serverUrl to contact, otherwise this function
		/// does nothing
		/// </summary>
		public static void RequestTime()
		{
			if (www == null && serverUrl != null && serverUrl.Length > 0)
			{
				// Make the url unique and un-cachable
				string key = "MiddlewareServerTimeRequestId";
				// The counter persists across sessions and a random value is appended, so every
				// URL differs and no cache can answer it.
				int requestId = UnityEngine.PlayerPrefs.GetInt(key, 0);
				UnityEngine.PlayerPrefs.SetInt(key, requestId + 1);

				string urlWithParams = serverUrl + "?rid=" + requestId + "&r=" + UnityEngine.Random.value;
				Debug.Log(urlWithParams);
				www = new MWWW(urlWithParams);
			}
		}
		
		public static void Update()
		{
			if (www != null && www.isDone)
			{	
				if (www.error != null)
				{
					Debug.Log("ServerTime WWW error 0: " + www.error);
				}
				else if (www.text == null || www.text.Length == 0 || www.text.Length > 40)
				{
					// The expected body is short: seven dash-separated numbers.
					Debug.LogError("ServerTime WWW error 1");
				}
				else if (!SetTimeFromServerString(www.text))
				{
					Debug.LogError("ServerTime WWW error 2");
				}
				
				// Cleared on every outcome so a later RequestTime can try again.
				www = null;
			}
			
			// currentLocalTime only advances here; Get returns the value from the last Update.
			if (hasTime)
			{
				// For example, server 10:00:00 received at device 09:58:00 gives 10:00:30 when the
				// device reads 09:58:30. Device clock changes shift the result.
				currentLocalTime = startingServerTime.Add(DateTime.Now.Subtract(startingLocalTime));
			}
		}
		
		/// <summary>
		/// Use to set server date and time directly, for testing/debugging purposes
		/// </summary>
		/// <param name='dt'>
		/// date and time
		/// </param>
		public static void InitServerDateTime(DateTime dt)
		{
			startingServerTime = dt;
			startingLocalTime = DateTime.Now;
			
			_hasTime = true;
		}
		
		public static bool SetTimeFromServerString(string text)
		{
			DateTime parsed;
			if (ParseDateTimeFromString(text, out parsed))
			{
				startingServerTime = parsed;
				startingLocalTime = DateTime.Now;
				_hasTime = true;
				return true;
			}
			return false;
		}

		private static string serverUrl = null;

		private static bool _hasTime;
		public static bool hasTime
		{
			get
			{
				return _hasTime;
			}
		}

		public static bool Get(out DateTime outTime)
		{
			if (hasTime)
			{
				outTime = currentLocalTime;
				return true;
			}
			
			// Falls back to device time but reports false.
			outTime = DateTime.Now;
			return false;
		}

		public static DateTime now 
		{
			get
			{
				if (hasTime)
				{
					DateTime now;
					if (ServerTime.Get(out now))
					{
						return now;
					}
				}

				throw new Exception("Time not available. Always check 'hasTime' before accessing this property.");
			}
		}

		/// <summary>
		/// Reads a time written by DateTimeToString (year-month-day-hour-minute-second-millisecond).
		/// </summary>
		public static bool ParseDateTimeFromString(string text, out DateTime dt)
		{
			dt = DateTime.MinValue;
			if (text == null)
			{
				return false;
			}
			// "1-2-3-4-5-6-7" gives year 1, month 2, day 3, 04:05:06.007. A negative value adds a
			// split part, so the count check fails.
			string[] parts = text.Trim().Split('-');
			if (parts.Length != 7)
			{
				return false;
			}
			int[] v = new int[7];
			for (int i = 0; i < 7; i++)
			{
				if (!int.TryParse(parts[i], out v[i]))
				{
					return false;
				}
			}
			try
			{
				// Out-of-range parts, such as month 13, throw here and leave dt at MinValue.
				dt = new DateTime(v[0], v[1], v[2], v[3], v[4], v[5], v[6]);
			}
			catch (ArgumentOutOfRangeException)
			{
				return false;
			}
			return true;
		}

		public static string DateTimeToString(DateTime dt)
		{
			// Fields are not zero-padded; parsing uses int.TryParse, so they round-trip.
			return dt.Year +
				"-" + dt.Month +
				"-" + dt.Day +
				"-" + dt.Hour +
				"-" + dt.Minute +
				"-" + dt.Second +
				"-" + dt.Millisecond;
		}
	}
}

/*
 * Polls the server for queued messages and routes each one to a handler picked by its messageType
 * string. Update sends a "request_messages" request at most every six seconds, except on the town
 * battle screen. Each request carries a random id and the last server-supplied toTime. Setting
 * lastResponseTime to MaxValue blocks further requests until HandleMessages accepts a response
 * with the matching id. HandleMessages then records the time and the new toTime, and walks the
 * entries keyed "0", "1", … until the first missing key. Reset clears the timing and id so the
 * next Update sends at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class DEMessageClient
{
	/// <summary>
	/// Registers both handlers on first use of the class; each handler's messageType is its
	/// dispatch key.
	/// </summary>
	static DEMessageClient()
	{
		DEMessageClient.AddHandler(new DEMessageHandler_OnlineGameStateMessages());
		DEMessageClient.AddHandler(new DEMessageHandler_LiveBattle());
	}

	public static void Reset()
	{
		DEMessageClient.lastResponseTime = DateTime.MinValue;
		DEMessageClient.lastToTime = DateTime.MinValue;
		DEMessageClient.lastSentId = -1;
	}

	private static void AddHandler(DEMessageHandler h)
	{
		if (DEMessageClient.handlers.ContainsKey(h.messageType))
		{
			DEDebug.LogError("Handler already registered!");
		}
		DEMessageClient.handlers.Add(h.messageType, h);
	}

	/// <summary>
	/// Response callback for the request built in Update. A response with another id is dropped
	/// without touching the timers, so polling stays blocked until a matching one arrives or Reset
	/// runs.
	/// </summary>
	public static void HandleMessages(DEObjectData messages)
	{
		if (messages.GetInt("lastSentId") != DEMessageClient.lastSentId)
		{
			DEDebug.LogWarning("Ignoring message");
			return;
		}
		DEMessageClient.lastResponseTime = DateTime.Now;
		// This toTime becomes the next request's fromTime; if it is absent, MaxValue is stored.
		DEMessageClient.lastToTime = messages.GetDate("toTime", DateTime.MaxValue);
		for (int i = 0; messages != null && messages.ContainsKey(i.ToString()); i++)
		{
			DEObjectData data = messages.GetData(string.Concat(i));
			if (data == null)
			{
				DEDebug.LogError(string.Concat(new object[]
				{
					"Unable to convert number=",
					i,
					" to DEObjectData. Data=",
					messages.GetString(string.Concat(i))
				}));
			}
			else
			{
				string messageType = data.GetString("messageType");
				if (messageType == null)
				{
					DEDebug.Log("messageType is null! Message=" + data);
				}
				else
				{
					DEMessageHandler handler = DEMessageClient.handlers.ContainsKey(messageType) ? DEMessageClient.handlers[messageType] : null;
					if (handler == null)
					{
						DEDebug.Log("Couldn't find handler for messageType=" + messageType + ". Message=" + data);
					}
					else if (!handler.HandleMessage(data))
					{
						DEDebug.LogError("Handling of message failed: " + data);
					}
				}
			}
		}
	}

	public static void Update()
	{
		if (Game.currentScreenId == GameScreenId.Town_Battle)
		{
			return;
		}
		// 0.1 minutes is six seconds. While a request is outstanding, lastResponseTime is
		// MaxValue, which makes this difference negative, so the method also returns here.
		if (DateTime.Now.Subtract(DEMessageClient.lastResponseTime).TotalMinutes <= 0.10000000149011612)
		{
			return;
		}
		// The integer overload of Random.Range excludes its upper bound, giving ids from 1 to
		// 2147483646.
		DEMessageClient.lastSentId = UnityEngine.Random.Range(1, 2147483647);
		DEServerRequest request = new DEServerRequest();
		request.SetString("action", "request_messages");
		request.SetDate("fromTime", DEMessageClient.lastToTime);
		request.SetInt("lastSentId", DEMessageClient.lastSentId);
		request.SetResponseCallback(new Action<DEObjectData>(DEMessageClient.HandleMessages));
		Game.serverConnection.Enqueue(request);
		DEMessageClient.lastResponseTime = DateTime.MaxValue;
	}

	private static DateTime lastResponseTime = DateTime.MinValue;

	private static DateTime lastToTime = DateTime.MinValue;

	private static Dictionary<string, DEMessageHandler> handlers = new Dictionary<string, DEMessageHandler>();

	private static int lastSentId = 0;
}

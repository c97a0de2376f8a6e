using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Client side aggregator that prepares request messages.
/// Allows to batch all added messages and send them as one grouped server request.
/// </summary>
public class DECommandQueue
{
    private float timer;
    private int batchesPendingResponse;
    public Action<DEObjectData> requestCallback;
    public Action<List<DEObjectData>> onFlush;
    private Dictionary<string, string> fields = new Dictionary<string, string>(); 
    private List<DEObjectData> messages = new List<DEObjectData>();
    public float messageTimer = 4.0f;
    
    public DECommandQueue()
    {
    }

    public int size
    {
        get
        {
            return (messages != null ? messages.Count : 0);
        }
    }

    public bool HasPendingMessages()
    {
        return batchesPendingResponse > 0 || size > 0;
    }
    
    /// <summary>  Adds a message to the internal message collection.</summary>
    /// <param name="m">Message</param>
    public void Add(DEObjectData m)
    {       
        if (m != null)
        {
            messages.Add(m);
            timer = 0;
        }
    }
    
    /// <summary>  Adds an extra field to the wrapper message that surrounds all internal messages.</summary>
    public void SetField(string id, string content)
    {
        fields.Add(id, content);
    }
    
    /// <summary>  Advances the timer and flushes pending messages once it has expired. </summary>
    /// <returns>
    /// 	Always true.
    /// </returns>
    public bool Update()
    {
        timer += Time.deltaTime;

        if (timer > messageTimer && messages != null && messages.Count > 0)
        {
            Flush(); 
        }

        return true;
    }

    /// <summary>  Sends the messages in the internal message collection, using a
    /// grouped server request as wrapper.
    /// Extra fields are added to the wrapper. </summary>
    public void Flush()
    {
        if (messages != null && messages.Count > 0)
        {
	    if (onFlush != null)
            {
                onFlush(messages);
            }
			
	    //wrap all messages in a grouped message and send:
            DEServerRequest groupedMessage = new DEServerRequest();
            foreach (KeyValuePair<string, string> field in fields)
            {
                groupedMessage.SetString(field.Key, field.Value);
            }
            DEObjectData requestMessages = new DEObjectData();
            for (int j = 0; j < messages.Count; j++)
            {
                requestMessages.SetData(j.ToString(), messages[j]);
            }
            DEObject_Club.GroupDispatchUnitsMessages(requestMessages, 0);

	    batchesPendingResponse ++;

            groupedMessage.SetData("data", requestMessages);
            Game.serverConnection.Enqueue(groupedMessage);
            groupedMessage.SetResponseCallback(
                delegate(DEObjectData response)
                {
                    if (requestCallback != null)
                    {
                        requestCallback.Invoke(response);
                    }

		    batchesPendingResponse --;
                });          
            messages = new List<DEObjectData>();
        }
    }
}

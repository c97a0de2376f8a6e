/*
 * Serialises game requests to a ClientSession one at a time. Enqueue appends to a
 * first-in-first-out list. Each Update sends the head only when the session is established, ready
 * and nothing is in flight, then passes the consumed response to that request's callback and frees
 * the slot. Every outgoing request is stamped with the stored world id and player key just before
 * it is sent. ForceFlushConnection drives Update in a blocking loop so that queued work can be
 * pushed out on demand.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class DEServerConnection
{
    private ClientSession clientSession;
    private List<DEServerRequest> requestQueue;
    /// <summary>
    /// The request that was sent and is awaiting a response; while it is non-null, no further
    /// request is dequeued.
    /// </summary>
    private DEServerRequest currentRequest;

    public bool enabled = true;

    public DEServerConnection(ClientSession clientSession)
    {
        if (clientSession == null)
            DEDebug.LogError("clientSession is null");

        this.clientSession = clientSession;
        Reset();
    }

    public int queueSize
    {
        get { return requestQueue.Count; }
    }

    public bool showConnectionWarning
    {
        get { return clientSession != null && clientSession.showConnectionWarning; }
    }

    public ClientSession GetClientSession()
    {
        return clientSession;
    }

    /// <summary>
    /// Resets the session and discards every queued and in-flight request without invoking their
    /// callbacks, then turns enabled back on.
    /// </summary>
    public void Reset()
    {
        clientSession.Reset();
        requestQueue = new List<DEServerRequest>();
        currentRequest = null;

        enabled = true;
    }

    public void Start()
    {
        clientSession.Start();
    }

    public virtual void Enqueue(DEServerRequest r)
    {
        if (r != null)
            requestQueue.Add(r);
    }

    /// <summary>
    /// Blocks the calling thread, alternating Update with 100 ms sleeps, until the queue is empty,
    /// the session drops, or 20 seconds pass. queueSize counts only waiting requests, so this can
    /// return while the last sent request still awaits its response.
    /// </summary>
    public void ForceFlushConnection()
    {
        int count = 0;
    
        DateTime start = DateTime.Now;
        while (queueSize > 0 && SessionEstablished())
        {        
            count++;

			Update();

			if (queueSize == 0) {
				// everything's flushed
                break;
            }
            else {
				// We're forcing the connection to flush out, so wait a little bit of time here.
                System.Threading.Thread.Sleep(100);

                // Check here that the flush has taken a suspiciously long time. Break up the loop
                // if that's the case
                if ((DateTime.Now - start).TotalSeconds > 20.0) {
                    DEDebug.LogError("Flushing took too long. Aborting.");
                    break;
                } 
            }
        }

        DEDebug.Log("Flushed out connection in " + (DateTime.Now - start).TotalSeconds + " seconds");
    }

    public virtual void Update()
    {
        if (!enabled)
            return;
        
        if (clientSession.SessionEstablished())
        {
            // Game -> ClientSession
            if (currentRequest == null && requestQueue.Count > 0 && clientSession.IsReady())
            {
                currentRequest = requestQueue[0];
                requestQueue.RemoveAt(0);

                if (currentRequest != null)
                {
                    // These values are stamped at send time rather than enqueue time, so an id or
                    // key changed in PlayerPrefs after queuing is still the one sent.
                    currentRequest.SetInt("worldId", GetPlayersGameStateId());
                    currentRequest.SetString("playerKey", GetPlayerKey());
                }
                    
                clientSession.Request(currentRequest);
            }

            // ClientSession -> Game
            if (currentRequest != null && clientSession.ResponseReceived())
            {
                DEObjectData responseData = clientSession.ConsumeResponseData();
                
                // A null response still clears the slot, so that request is dropped without its
                // callback running.
                if (responseData != null && currentRequest.responseCallback != null)
                    currentRequest.responseCallback(responseData);

                currentRequest = null;
            }
        }

        // client session is always important, so update it here
        clientSession.Update();
    }

    public bool SessionEstablished()
    {
        return clientSession.SessionEstablished();
    }

    /// <summary>
    /// Yields -1 when no HomeTownID is stored, and GetPlayerKey yields null when no key is stored.
    /// </summary>
    protected virtual int GetPlayersGameStateId()
    {
        return PlayerPrefs.GetInt("HomeTownID", -1);
    }

    protected virtual string GetPlayerKey()
    {
        return PlayerPrefs.GetString("playerKey",null);
    }

    public virtual void Finalise()
    {
        
    }
}

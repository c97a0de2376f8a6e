/*
 * Runs a client connection to the game server as a state machine that Update advances once Start
 * has been called. It fetches a server address, then posts an RSA public key, decrypts the reply
 * into the server's RC4 secret, session id and RSA key, and sends back its own RC4 secret until
 * the server answers status ok. After that, Request RC4-encodes one payload at a time, and Update
 * moves the finished reply into responseData for ConsumeResponseData. Errors go through DoError,
 * which resets all state and notifies the delegate.
 */
using System.Security.Cryptography;
using UnityEngine;
using System.Text;
using System;
using Priralin;

public class ClientSession
{
    public delegate void DoErrorDelegate(string title, string message);
    
    private int requestIndex = 0; // As soon as we successfully sent a request, this goes to 1 (because we must increment the request index!). This is used to determin if we can show network connectivity etc.
    /// <summary>
    /// Parsed reply waiting to be read; set by Update_SessionEstablished and cleared by
    /// ConsumeResponseData. While it is non-null, IsReady reports false.
    /// </summary>
    private DEObjectData responseData = null;
    /// <summary>
    /// Counts Update calls; the address query and the key pair step both wait for it to reach 10,
    /// and only Reset sets it back.
    /// </summary>
    private int updateCount = 0;

    /// <summary>
    /// Private RSA key from ObtainLocalRSAKeypair, used to decrypt the server's first handshake
    /// reply.
    /// </summary>
    private System.Security.Cryptography.RSAParameters localRSA;

    private DEObjectData remoteRSA = null;
    /// <summary>
    /// localRC4 encodes outgoing payloads and remoteRC4 decodes replies; this client creates one
    /// secret and the server sends the other.
    /// </summary>
    private RC4       localRC4 = null;
    private RC4       remoteRC4 = null;
    private string    sessionId = null;
    private bool      secureConnectionEstablished = false;
    private bool      started = false;
    private string    serverAddress = null;

    private MWWW currentRequest = null;
    /// <summary>
    /// Kept after sending so a timed-out request can be sent again with identical bytes, including
    /// its original requestIndex.
    /// </summary>
    private DEObjectData currentRequestData = null;
    private DateTime currentRequestTime = DateTime.MinValue;
    /// <summary>
    /// True after a timeout re-send until the next Request; it feeds showConnectionWarning.
    /// </summary>
    private bool requestReIssued = false;

    private int _bytesReceived = 0, _bytesSent = 0;

    private DoErrorDelegate doErrorDelegate;

    /// <summary>
    /// A fresh key pair is made on every 20th call to ObtainLocalRSAKeypair, and the count survives
    /// restarts in PlayerPrefs under this key.
    /// </summary>
    const int bootsPerKeyGenerated = 20;
    const string rsaPlayerPrefsKey = "__RSAGenerationCounter";

    public ClientSession(DoErrorDelegate doErrorDelegate)
    {
        this.doErrorDelegate = doErrorDelegate;
    }

    public int bytesReceived
    {
        get{ return _bytesReceived; }
    }

    public int bytesSent
    {
        get{ return _bytesSent; }
    }

    /// <summary>
    /// Set once the key pair exists and the first handshake post is created, so the key is obtained
    /// once per session attempt.
    /// </summary>
    private bool hasLocalRSA = false;

    /// <summary>
    /// Returns to the state before Start, including started = false, so Update does nothing until
    /// Start is called again; localRSA and the byte counters keep their values.
    /// </summary>
    public void Reset()
    {
        this.responseData = null;
        this.updateCount = 0;
        this.requestIndex = 0;
        this.remoteRSA = null;
        this.localRC4 = null;
        this.remoteRC4 = null;
        this.sessionId = null;
        this.secureConnectionEstablished = false;
        this.serverAddress = null;
        this.hasLocalRSA = false;
        this.started = false;
        this.currentRequest = null;
        this.currentRequestData = null;
        this.currentRequestTime = DateTime.MinValue;
        this.requestReIssued = false;
    }

    public void Start()
    {
        this.started = true;
    }

    /// <summary>
    /// Sends a request over a secure connection
    /// </summary>
    /// <param name="requestData">Request data.</param>
    public bool Request(DEObjectData requestData)
    {
        if(!this.SessionEstablished())
        {
            DEDebug.LogError("Session not established. Cannot request!");
            return false;
        }

        if(this.currentRequest != null)
        {
            DEDebug.LogError("Cannot make a request while there is one in progress!");
            return false;
        }

        DEObjectData fullRequest = new DEObjectData();
        // The payload is encoded with a checksum and the current requestIndex, which is also sent
        // in clear and then incremented, so the first request carries 0 and the next 1.
        DEObjectData encodedRequestData = this.localRC4.EncodeWithChecksum(requestData, -1, this.requestIndex);

        fullRequest.SetString(DESessionIds.sessionIdIdentifier, this.sessionId);
        fullRequest.SetData("E", encodedRequestData);
        fullRequest.SetInt("requestIndex", this.requestIndex);

        requestIndex++;

        currentRequestData = fullRequest;

        // IssueCurrentRequestData stamps the send time that the timeout check reads;
        // requestReIssued is cleared because this is a new request, not a re-send.
        IssueCurrentRequestData();
        requestReIssued = false;

        return true;
    }

    void IssueCurrentRequestData()
    {
        // A re-send builds a new request from the stored data and restarts the timeout clock; the
        // previous request object is dropped.
        this.currentRequest = this.CreateWWW(currentRequestData);
        currentRequestTime = DateTime.Now;
    }

    public bool ResponseReceived()
    {
        return this.responseData != null;
    }

    /// <summary>
    /// Consumes the response data.
    /// </summary>
    /// <returns>The response data.</returns>
    public DEObjectData ConsumeResponseData()
    {
        return ConsumeResponseData(true);
    }

    public DEObjectData ConsumeResponseData(bool decode)
    {
        DEObjectData result = this.responseData;
        if(result == null)
            return null;

        if(decode)
        {
            string receivedChecksum;
            result = this.remoteRC4.DecodeWithChecksum(result, out receivedChecksum, -1);
        }
        
        // Cleared before the null check, so a reply that fails to decode is dropped rather than
        // offered again.
        this.responseData = null;

        // Only decoding can yield null here, because a null responseData already returned early;
        // DoError then resets the whole session.
        if(result == null)
        {
            DEDebug.LogError("null data returned");

            DoError(UIText.Get("info"), UIText.Get("sorry_an_error_happened"));
            Analytics.LogEvent("error", "nullDataReturned", "nullDataReturned", 1);
        }

        return result;
    }

    /// <summary>
    /// Returns whether the session is ready. If it's not (i.e. there's a request in flight) then can't send another request.
    /// </summary>
    /// <returns><c>true</c> if this instance is ready; otherwise, <c>false</c>.</returns>
    public bool IsReady()
    {
        return this.currentRequest == null && this.responseData == null && SessionEstablished();
    }

    public void Update()
    {
        if(!this.started)
            return;

        // One phase runs per call, chosen by which handshake stage has completed.
        if(!this.ServerAddressObtained())
            this.Update_ObtainServerAddress();
        else if(!this.SessionEstablished())
            this.Update_AcquireSession();
        else
            this.Update_SessionEstablished();
    }

    public bool ServerAddressObtained()
    {
        return this.serverAddress != null;
    }
    
    public bool SessionEstablished()
    {
        return this.secureConnectionEstablished;
    }

    void ObtainLocalRSAKeypair(out DEObjectData publicRSA, out System.Security.Cryptography.RSAParameters localRSA)
    {
        // The stored counter is read, incremented and written back modulo 20; a new key is made
        // when the incremented value is 1 or no key is saved. Stored 0 gives 1, so a key is
        // generated and 1 is stored; stored 19 gives 20, so the key is reused and 0 is stored; the
        // next call generates again.
        int index = PlayerPrefs.GetInt(rsaPlayerPrefsKey, 0);
        PlayerPrefs.SetInt(rsaPlayerPrefsKey, ++index % bootsPerKeyGenerated);
        bool generateNewKeyPair = index == 1 || !PlayerPrefs.HasKey("__localRSA");

        if(generateNewKeyPair)
        {
            DEDebug.Log("Generating RSA Key");
            RSA.GenerateKeyPair(1024, out publicRSA, out localRSA);

            DEObjectData privateRSAData = RSA.CreatePrivateKeyData(localRSA);
            // The private key is saved as text so later calls can restore it and derive the
            // matching public key.
            PlayerPrefs.SetString("__localRSA", privateRSAData.ToString());
        }
        else
        {
            DEObjectData localRSAData = DEObjectData.FromString(PlayerPrefs.GetString("__localRSA"));
            localRSA = RSA.Restore(localRSAData);
            publicRSA = RSA.CreatePublicKeyData(localRSA);
        }
    }

    public static bool WillGenerateRSAKeyPair()
    {
        // Predicts generation from the counter alone; a missing saved key is not checked here.
        int  index = PlayerPrefs.GetInt(rsaPlayerPrefsKey, 0);
        return index == 0;
    }

    String GetDeviceGuid()
    {
        if(!PlayerPrefs.HasKey("gcDeviceGuid"))
        {
            PlayerPrefs.SetString("gcDeviceGuid",Guid.NewGuid().ToString());
        }
        return PlayerPrefs.GetString("gcDeviceGuid");
    }

    private void Update_ObtainServerAddress()
    {
        this.updateCount++;
        // Waits for the tenth Update, and the null check stops a second query once the first has
        // been created.
        if(this.updateCount >=10 && this.currentRequest == null)
        {
            string url = this.GetGameURL();
            url+="&lb_cmd=get&deviceGuid=" + GetDeviceGuid() + "&platform=" + Application.platform.ToString() + "&gameVersion=" + 81;
            currentRequest = new MWWW(url);
        }

        if(this.currentRequest != null && this.currentRequest.isDone)
        {
            // DoError resets state, including started, so this phase runs again only after Start
            // is called again.
            if(this.currentRequest.error!=null)
            {
                DoError(UIText.Get("error"), UIText.Get("unable_to_reach_server"));
            }
            else
            {
                this.serverAddress = this.currentRequest.text;
                DEDebug.Log("Obtained server address: " + this.serverAddress);
            }
        }
    }

    private void Update_AcquireSession()
    {
        this.updateCount++;

        // updateCount is not reset between phases, so this normally runs on the first Update after
        // the address arrives.
        if(this.updateCount >=10 && !this.hasLocalRSA)
        {
            DEObjectData publicRSAData;
            ObtainLocalRSAKeypair(out publicRSAData, out localRSA);

            // Returns without setting hasLocalRSA, so the next Update tries again.
            if(publicRSAData == null)
            {
                DEDebug.LogError("Unable to generate RSA keys");
                return;
            }

            this.hasLocalRSA = true;

            DEObjectData initialRequest = new DEObjectData();
            initialRequest.SetData(DESessionIds.newSessionIdentifier, publicRSAData);
            
            this.currentRequest = CreateWWW(initialRequest);
        }

        // Got secret rc4 and session id from server
        if(this.hasLocalRSA && this.localRC4 == null)
        {
            // Read without RC4 decoding because no RC4 key exists yet; this reply is RSA-encrypted
            // to the local key instead.
            DEObjectData existingSessionInformation = this.ConsumeResponseData(false);
            if(existingSessionInformation != null)
            {
                DEObjectData info = RSA.DecryptFromTransferrableData(existingSessionInformation, this.localRSA);

                string remoteRC4Key = info.GetString("rc4Secret");
                this.remoteRC4 = new RC4(remoteRC4Key);
                this.sessionId = info.GetString("sessionId");
                this.remoteRSA = info.GetData("publicRSA");

                // Each value must be at least 10 characters or bytes long; otherwise DoError
                // resets the session, which also clears the fields just assigned.
                if(remoteRC4Key == null || remoteRC4Key.Length < 10 ||
                   sessionId == null || sessionId.Length < 10 ||
                   this.remoteRSA == null || remoteRSA.ToBytes().Length < 10)
                {
                    DoError(UIText.Get("error"), UIText.Get("unable_to_establish_secure_connection"));
                    return;
                }

                string localRC4SecretKey = RC4.CreateSecret(204);
                this.localRC4 = new RC4(localRC4SecretKey);

                DEObjectData encryptedLocalRC4 = new DEObjectData();
                encryptedLocalRC4.SetString("rc4Secret", localRC4SecretKey);
                encryptedLocalRC4 = RSA.EncryptToTransferrableData(encryptedLocalRC4, this.remoteRSA, -1);

                DEObjectData request = new DEObjectData();
                request.SetString(DESessionIds.sessionIdIdentifier, sessionId);
                request.SetData("____CR-4", encryptedLocalRC4);

                this.currentRequest = CreateWWW(request);
            }
        }

        // After the local secret has been sent, the session counts as established only when a
        // reply carries status "ok".
        if(this.localRC4 != null)
        {
            DEObjectData response = this.ConsumeResponseData(false);
            if(response != null && response.GetString("status")=="ok")
            {
                DEDebug.Log("Secure connection established.");
                this.secureConnectionEstablished = true;
                return;
            }
        }

        // This call moves finished handshake replies into responseData for the next Update to
        // read; its re-send acts only once Request has set currentRequestData, so handshake posts
        // are not re-sent.
        Update_SessionEstablished(); // Check for timeout
    }

    private void Update_SessionEstablished()
    {
        if(this.currentRequest != null)
        {
            if(this.currentRequest.isDone)
            {
                if(this.currentRequest.error == null)
                {
                    this._bytesReceived += this.currentRequest.bytesDownloaded;

                    // An empty body leaves responseData as it was, so the null check below fails
                    // when no earlier reply is pending.
                    if(this.currentRequest.bytes != null && this.currentRequest.bytes.Length>0)
                    {
                        this.responseData = DEObjectData.FromBytes(this.currentRequest.bytes);
                    }
                    this.currentRequest = null;

                    if(this.responseData == null)
                    {
                        DEDebug.LogError("Unable to parse received data");
                        // Calls the delegate directly, so unlike DoError this path neither resets
                        // the session nor disables the server connection.
                        doErrorDelegate(UIText.Get("error"), UIText.Get("unable_to_parse"));
                        return;
                    }
                }
                else
                {
                    DEDebug.LogError("ClientSession - error: "+ this.currentRequest.error);
                    // Host resolution failures get the unreachable-server message and all other
                    // errors the generic one; both go through DoError, which resets the session.
                    if(this.currentRequest.error.IndexOf("Could not resolve host")>=0)
                    {
                        DoError(UIText.Get("error"), UIText.Get("unable_to_reach_server"));
                        Analytics.LogEvent("error", "unableToReachServer", "unableToReachServer", 1);
                    }
                    else
                    {
                        DoError(UIText.Get("info"), UIText.Get("sorry_an_error_happened"));
                        Analytics.LogEvent("error", "connectionError", "connectionError", 1);
                    }
                    this.currentRequest = null;
                    return;
                }
            }
            else if(currentRequestData != null)
            {
                int timeoutSeconds = 30;
                // A request sent at 0 s is sent again on the first Update after 30 s, then again
                // 30 s after that, each time with the same bytes and requestIndex.
                if(this.currentRequestAge > timeoutSeconds)
                {
                    DEDebug.LogError("Timeout happened. Trying sending last request again.");
                    IssueCurrentRequestData();
                    requestReIssued = true;
                }
            }
        }


    }

    public double currentRequestAge
    {
        get
        {
            if(this.currentRequest == null)
                return 0;
            
            return DateTime.Now.Subtract(currentRequestTime).TotalSeconds;
        }
    }

    public bool showConnectionWarning
    {
        get
        {
            // True only after at least three requests: requestIndex 3 with a request 16 seconds
            // old, or one already re-sent, gives true, while at requestIndex 2 it is always false.
            return requestIndex >= 3 && (requestReIssued || currentRequestAge>15);
        }
    }

    private void DoError(string title, string message)
    {
        // Reset runs before the delegate so the handler sees a cleared session; clearing started
        // also halts Update.
        Reset();
        doErrorDelegate(title, message);
        if(Game.serverConnection != null)
        {
            Game.serverConnection.enabled = false;
        }
    }

    public static string GetServerAddress()
    {
        // Two-step lookup in which the prefix picks the server entry: prefix "live" reads
        // "live_server_url".
        string prefix = Game.configFileContents.GetString("default_server_prefix");
        string serverAddress = Game.configFileContents.GetString(prefix + "_server_url");
        DEDebug.Log("serverAddress=" + serverAddress);

        return serverAddress;
    }

    private string GetGameURL()
    {
        string url = null;
        if(this.serverAddress == null)
        {
            url = GetServerAddress();
            if(url == null)
            {
                DEDebug.LogError("Invalid server_url in config file?");
                return null;
            }
        }
        else
        {
            url = "http://" + serverAddress;
        }

        url +="/game.aspx?r=";
        // Appends UnityEngine.Random.value, a float in [0, 1], as the r parameter, so successive
        // URLs differ.
        url+=UnityEngine.Random.value;
        return url;
    }
    
    /// <summary>
    /// Creates a request that posts the given data to the game.aspx script.
    /// </summary>
    /// <returns>The www.</returns>
    private MWWW CreateWWW(DEObjectData request)
    {
        string url = GetGameURL();
        // Bytes count as sent when the request object is created, so each timeout re-send adds
        // them again.
        byte[] reqBytes = request.ToBytes();

        MWWW result = new MWWW(url, reqBytes);
        this._bytesSent += reqBytes.Length;

        return result;
    }

    string URLEncode(string url)
    {
        return url.Replace("+", "%2B");
    }

    
}

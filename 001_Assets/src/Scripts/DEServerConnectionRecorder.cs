using System;
using System.IO;
using UnityEngine;

/// <summary>
/// A DEServerConnection that also records its traffic (for stress tests): each request when it is queued and
/// each response when it arrives, one line each (time, "request"/"response", base64 DEObjectData), appended
/// to a file in the persistent data folder.
/// </summary>
public class DEServerConnectionRecorder : DEServerConnection
{
    private string recordingPath;

    public DEServerConnectionRecorder(ClientSession clientSession) : base(clientSession)
    {
        recordingPath = Path.Combine(Application.persistentDataPath, "stressTest_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
    }

    public override void Enqueue(DEServerRequest r)
    {
        if (r != null)
        {
            Record("request", r);

            Action<DEObjectData> callback = r.responseCallback;
            r.SetResponseCallback(delegate(DEObjectData response)
            {
                Record("response", response);
                if (callback != null)
                    callback(response);
            });
        }

        base.Enqueue(r);
    }

    private void Record(string kind, DEObjectData data)
    {
        File.AppendAllText(recordingPath, DateTime.Now.ToString("o") + "\t" + kind + "\t" + data + "\n");
    }
}

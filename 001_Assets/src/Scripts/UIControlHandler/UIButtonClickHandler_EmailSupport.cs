/*
 * Opens a mail draft to support whose subject carries the stored player name and home town id.
 */
using System;
using UnityEngine;
using Priralin;

public class UIButtonClickHandler_EmailSupport : UIButtonClickHandler
{
    public override void OnClick_Impl()
    {
        SendEmail("support@studio.example", "Crime Coast Support (" + PlayerPrefs.GetString("playerName") + ", " + PlayerPrefs.GetInt("HomeTownID") + ")", string.Empty);
    }

    public static void SendEmail(string address, string subject, string body)
    {
        // The subject and body are percent-escaped so that spaces and symbols survive the mailto
        // link.
        Application.OpenURL("mailto:" + address + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body));
    }
}

// Stands in for the Facebook SDK for Unity (Facebook.Unity): FB, AccessToken, ILoginResult, IShareResult and the
// SDK's delegates, the members FBManager calls. No Facebook service is reached: Init completes, nobody is ever
// logged in (logins and shares end with an error), app events and purchases are accepted and sent nowhere.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public class AccessToken
    {
        // null while nobody is logged in, which here is always
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; }
    }

    public static class FB
    {
        const string NotAvailable = "Facebook is not available";

        class Result : ILoginResult, IShareResult
        {
            public string Error { get { return NotAvailable; } }
            public bool Cancelled { get { return false; } }
            public AccessToken AccessToken { get { return null; } }
            public string PostId { get { return null; } }
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }

        public static void ActivateApp()
        {
        }

        public static void LogOut()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (callback != null)
                callback(new Result());
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (callback != null)
                callback(new Result());
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            if (callback != null)
                callback(new Result());
        }
    }
}

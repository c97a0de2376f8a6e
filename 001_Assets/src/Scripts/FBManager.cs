/*
 * Wraps the Facebook Unity SDK in static calls that do nothing, or only log, when the SDK is
 * uninitialised, and bridges its login state to the game server. Update is polled to notice a new
 * or changed access token and queue an fb_login request through Game.serverConnection. PlayerPrefs
 * remember the last token sent and whether the user logged out. LoginCallBack then reconciles the
 * server's account with the one stored locally. It either switches this device to that account and
 * reboots, or asks the server to reassign the Facebook id via fb_reassign.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Facebook.Unity;
using Priralin;
using UnityEngine;

public static class FBManager
{
    public static void Init()
    {
        // Activates the app once the SDK finishes initialising, and again each time the hide
        // callback reports the game shown again.
        FB.Init(delegate()
        {
            FB.ActivateApp();
        },
        delegate(bool isGameShown)
        {
            if (isGameShown)
                FB.ActivateApp();
        });
    }

    public static void LogOut()
    {
        if (!FB.IsInitialized)
            return;

        FB.LogOut();
    }

    /// <summary>
    /// Cancellation, any error text, or a missing access token all count as failure, which is only
    /// logged; the callback runs on success only. Unlike the publish variant, an uninitialised SDK
    /// returns silently here.
    /// </summary>
    public static void LoginWithReadPermissions(List<string> permissions, Action loginSuccessfulCallback = null)
    {
        if (!FB.IsInitialized)
            return;
        
        if (permissions == null)
        {
            DEDebug.LogError("permissions is null");
            return;
        }

        FB.LogInWithReadPermissions(permissions, delegate(ILoginResult result)
        {
            if (result.Cancelled ||
                !string.IsNullOrEmpty(result.Error) ||
                result.AccessToken == null)
            {
                DEDebug.Log("FB.LogInWithReadPermissions Error: " + result.Error);
            }
            else
            {
                DEDebug.Log("FB.LogInWithReadPermissions success");

                if (loginSuccessfulCallback != null)
                    loginSuccessfulCallback();
            }
        });
    }

    public static void LoginWithPublishPermissions(List<string> permissions, Action loginSuccessfulCallback = null)
    {
        if (!FB.IsInitialized)
        {
            DEDebug.LogError("FB is not initialised!");
            return;
        }
        
        if (permissions == null)
        {
            DEDebug.LogError("permissions is null");
            return;
        }
        
        FB.LogInWithPublishPermissions(permissions, delegate(ILoginResult result)
        {
            if (result.Cancelled ||
                !string.IsNullOrEmpty(result.Error) ||
                result.AccessToken == null)
            {
                DEDebug.Log("FB.LogInWithPublishPermissions Error: " + result.Error);
            }
            else
            {
                DEDebug.Log("FB.LogInWithPublishPermissions success");

                if (loginSuccessfulCallback != null)
                    loginSuccessfulCallback();
            }
        });
    }

    public static void LogAppEvent(string evt, float value, Dictionary<string,object> parameters = null)
    {
        if (!IsInitialized())
            return;
        
        FB.LogAppEvent(evt, value, parameters);
    }

    public static void LogPurchase(float revenue, string revenueCurrency, Dictionary<string,object> iapParameters = null)
    {
        if (!IsInitialized())
            return;

        FB.LogPurchase(revenue, revenueCurrency, iapParameters);
    }

    public static bool IsLoggedIn
    {
        get
        {
            if (!IsInitialized())
                return false;
            return FB.IsLoggedIn;
        }
    }

    /// <summary>
    /// Reports success whether or not a post id comes back, and unlike the other members it does
    /// not check that the SDK is initialised first.
    /// </summary>
    public static void ShareLink(
        Uri contentURL = null, 
        string contentTitle = "", 
        string contentDescription = "", 
        Uri photoURL = null,
        Action sharingSucceededCallback = null)
    {
        FB.ShareLink(contentURL, contentTitle, contentDescription, photoURL, delegate(IShareResult result)
        {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                DEDebug.Log("FB.ShareLink Error: " + result.Error);
            }
            else if (!string.IsNullOrEmpty(result.PostId))
            {
                // Print post identifier of the shared content
                DEDebug.Log(result.PostId);

                if (sharingSucceededCallback != null)
                    sharingSucceededCallback();
            }
            else
            {
                // Share succeeded without postID
                DEDebug.Log("FB.ShareLink success! result.PostId=" + result.PostId);

                if (sharingSucceededCallback != null)
                    sharingSucceededCallback();
            }
        });
    }

    private static bool IsInitialized()
    {
        return FB.IsInitialized;
    }

    /// <summary>
    /// Null when there is no current token; Update also rejects an empty string.
    /// </summary>
    private static string AccessTokenString()
    {
        if (AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.TokenString != null)
            return AccessToken.CurrentAccessToken.TokenString;
        else
            return null;
    }

    public static void Update()
    {
        if (!IsInitialized())
            return;

        if (IsLoggedIn &&
            AccessTokenString() != null &&
            AccessTokenString().Length > 0)
        {
            // WasLoggedOut defaults to 1, so the first logged-in poll on a fresh install sends a
            // login. After that, a login is sent only after a logout or when the token differs
            // from the last one sent.
            if (PlayerPrefs.GetInt("WasLoggedOut",1) == 1 ||
                AccessTokenString() != PlayerPrefs.GetString("LastSentFBAccessTokenString",null))
            {
                DEServerRequest r = new DEServerRequest();
                r.SetString("action", "fb_login");
                r.SetString("access_token", AccessTokenString());
                r.SetResponseCallback(LoginCallBack);
                // The connection stamps this request with the locally stored worldId and playerKey
                // when it sends it.
                Game.serverConnection.Enqueue(r);

                // Recorded at enqueue time, before any response arrives, so a failed request is
                // not retried for the same token.
                PlayerPrefs.SetString("LastSentFBAccessTokenString", AccessTokenString());
                PlayerPrefs.SetInt("WasLoggedOut", 0);
            }
        }

        // Any logged-out poll sets the flag, so the next login resends even an unchanged token.
        if (!IsLoggedIn)
            PlayerPrefs.SetInt("WasLoggedOut", 1);
    }

    private static void LoginCallBack(DEObjectData data)
    {
        if (!IsInitialized())
            return;

        // Reached when the Facebook account is tied to a game state other than the stored
        // HomeTownID, which reads 0 if unset. The first popup offers to switch this device to that
        // account.
        if (data.GetInt("gameStateId") != PlayerPrefs.GetInt("HomeTownID") && data.GetString("playerKey") != null)
        {
            PopupWindows.DisplayConfirmPopUpWithTwoOptions(
                Priralin.UIText.Get("facebook_login"),
                Priralin.UIText.Get("facebook_login_warning"),
                delegate
                {
                    // Adopting the other account overwrites the local id and key, then reboots so
                    // the game reloads under them.
                    PlayerPrefs.SetInt("HomeTownID", data.GetInt("gameStateId"));
                    PlayerPrefs.SetString("playerKey", data.GetString("playerKey"));
                    GameScreen_Boot.GoTo();
                },
                60,
                60,
                "yes",
                "no",
                delegate
                {
                    PopupWindows.DisplayConfirmPopUpWithTwoOptions(
                        Priralin.UIText.Get("facebook_login"),
                        Priralin.UIText.Get("facebook_login_overwrite"),
                        delegate
                        {
                            // Declining the switch leads here. The fb_reassign request carries
                            // only fbId, and the connection adds this device's worldId and
                            // playerKey when sending it.
                            string fb_id = data.GetString("fbId");

                            DEServerRequest r = new DEServerRequest();
                            r.SetString("action", "fb_reassign");
                            r.SetString("fbId", fb_id);
                            r.SetResponseCallback(delegate(DEObjectData responseData)
                            {
                                if (responseData.GetString("status") == "OK")
                                    DEDebug.Log("Reassigned facebook ID to this GameStateId success");
                                else
                                {
                                    DEDebug.Log("Reassigned facebook ID to this GameStateId failed");
                                    // Either way out of this error popup logs out of Facebook,
                                    // after which the next Update poll sets WasLoggedOut.
                                    PopupWindows.DisplayConfirmPopUp(
                                        Priralin.UIText.Get("error"),
                                        Priralin.UIText.Get("facebook_login_overwrite_error"),
                                        delegate { LogOut(); },
                                        60, 60,
                                        "okay_exclamation",
                                        delegate { LogOut(); }
                                    );
                                }
                                    
                            });
                            Game.serverConnection.Enqueue(r);
                        },
                        60,
                        60,
                        "yes",
                        "cancel",
                        delegate
                        {
                            // Cancelling the overwrite logs out without sending any request or
                            // changing the stored id and key.
                            LogOut();
                        }
                    );
                }
            );
        }
        else if (data.GetString("playerKey") != PlayerPrefs.GetString("playerKey"))
            DEDebug.LogError("Player keys don't match. How?");
    }
}

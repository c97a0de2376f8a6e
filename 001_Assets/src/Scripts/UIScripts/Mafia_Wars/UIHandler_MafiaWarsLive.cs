using System;
using System.Collections.Generic;
using Priralin;

/// <summary>
/// Pairs a match with its icon, allowing the match to be used following the UIControl tree rearrangement.
/// </summary>
struct MatchIconContainer
{
    /// <summary>
    /// The container for the icon.
    /// </summary>
    public UIControl_Container container;

    /// <summary>
    /// The match whose attributes we want to follow.
    /// </summary>
    public DEMafiaWarMatch match;

    /// <summary>
    /// The key to look up in response data that will indicate the battle ID of this mafia war match.
    /// </summary>
    private string _responseDataKey;

    /// <summary>
    /// Constructor.
    /// </summary>
    public MatchIconContainer(UIControl_Container container, DEMafiaWarMatch match)
    {
        this.container = container;
        this.match = match;
        _responseDataKey = "match_battleId_" + match.matchId;
    }

    /// <summary>
    /// Gets the key we need to look up in the response data to get the battle ID for this match.
    /// </summary>
    public string responseDataKey
    {
        get { return _responseDataKey; }
    }

    /// <summary>
    /// Processes a response for a request for live battles: Updates the icon if a battle is occurring to show,
    /// or remove it otherwise.
    /// </summary>
    public void ProcessResponse(DEObjectData responseData)
    {
        string animationControlName = "mafiaWars_Match_AttackAnimation";
        
        if (responseData.GetInt(responseDataKey) > 0)
        {
            // We have a battle id, so we must be in combat! Show the icon.
            match.battleId = responseData.GetInt(responseDataKey);

            if (container.FindControl<UIControl_Container>(animationControlName, true) == null) // No sprite? Make it!
            {
                container.Add(UISystem.CreateControl<UIControl_Container>(animationControlName));
            }
        }
        else
        {
            // We don't have a battle id. If we are marked as in combat, we must have just finished.
            UIControl_Container animationContainer = container.FindControl<UIControl_Container>(animationControlName, true);
            if (animationContainer != null)
            {
                animationContainer.RemoveFromTree();
            }
        }
    }
}

/// <summary>
/// UIControlHandler to update icons/statuses for matches as each battle occurs live.
/// </summary>
public class UIHandler_LiveBattleIconUpdater : UIControlHandler
{
    /// <summary>
    /// Whether or not a server request has been sent for a live battle frame.
    /// </summary>
    private bool requestInProgress;

    /// <summary>
    /// When the last response we got from the server for live battle frame data.
    /// </summary>
    private DateTime lastDataReceived;

    /// <summary>
    /// ALL matches we are monitoring.
    /// </summary>
    private List<MatchIconContainer> allMatches = new List<MatchIconContainer>();

    /// <summary>
    /// Adds the given match to the requests to be made.
    /// </summary>
    public void AddMatch(DEMafiaWarMatch match, UIControl_Container container)
    {
        if (match != null)
        {
            for (int i = 0; i < allMatches.Count; ++i)
            {
                if (allMatches[i].match.matchId == match.matchId)
                {
                    return; // Already there.
                }
            }

            allMatches.Add(new MatchIconContainer(container, match));
        }
    }

    /// <summary>
    /// Requests a data frame of live battle data.
    /// </summary>
    private bool RequestData()
    {
        if (Game.serverConnection.queueSize > 0 || allMatches == null || allMatches.Count == 0)
        {
            return false;
        }

        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "mafia_wars_getlivebattleframe");

        for (int i = 0; i < allMatches.Count; ++i)
        {
            request.SetInt("matchId_" + i, allMatches[i].match.matchId);
        }

        request.SetResponseCallback(ReceiveData);
        Game.serverConnection.Enqueue(request);
        requestInProgress = true;
        return true;
    }

    /// <summary>
    /// Method for our server request to receive its response from the server.
    /// </summary>
    public void ReceiveData(DEObjectData responseData)
    {
        for (int i = 0; i < allMatches.Count; ++i)
        {
            allMatches[i].ProcessResponse(responseData);
        }

        lastDataReceived = DateTime.Now;
        requestInProgress = false;
    }
    
    /// <summary>
    /// Override of the update method, requests data if it is time to check for more.
    /// </summary>
    public override bool Update()
    {
        if (!requestInProgress)
        {
            // Time since last update > 10 seconds.
            if (DateTime.Now.Subtract(lastDataReceived).TotalSeconds > 10)
            {
                RequestData();
            }
        }

        return base.Update();
    }
}

/// <summary>
/// UIControlHandler to play occassional sounds to indicate a battle is happening..
/// </summary>
public class UIHandler_LiveBattleSound : UIControlHandler
{
    /// <summary>
    /// When in the future to make the next sound.
    /// </summary>
    private DateTime nextSound = DateTime.MinValue;

    /// <summary>
    /// Override of the update method, plays a sound if it is time to.
    /// </summary>
    public override bool Update()
    {
        if (nextSound < DateTime.Now)
        {
            AudioManager.Play("mafia_wars_battle_in_progress");
            nextSound = DateTime.Now.AddSeconds(10 * DE.random.NextDouble());
        }

        return base.Update();
    }
}

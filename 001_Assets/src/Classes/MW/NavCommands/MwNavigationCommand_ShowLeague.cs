/*
 * Shows one league of a war: it highlights its tab button, then returns a league-data request
 * whose callback fills the pop-up with status lines, a league header, the ranked mafias, the
 * prizes and, if needed, the join-mafia bar. Subclasses can change the request and the highlighted
 * button.
 */
using Priralin;

public class MWNavigationCommand_ShowLeague : MWNavigationCommand
{
    public int warId;
    public int leagueId;
    protected string highlightedButton = "overview_button";
    
    public MWNavigationCommand_ShowLeague(int warId, int leagueId)
    {
        this.warId = warId;
        this.leagueId = leagueId;
    }

    protected virtual DEServerRequest CreateRequest()
    {
        var request = new DEServerRequest();
        request.SetString("action", "mafia_wars_leaguedata");
        request.SetInt("warId", warId);
        request.SetInt("leagueId", leagueId);
        return request;
    }
    
    public override DEServerRequest Execute(UIControl_Container popUp)
    {
        ResetPopUp(warId, popUp);
        
        // Highlights the tab button right away, before any response arrives.
        UIHandler_MafiaWarsButtonColor.SetSelected(popUp, highlightedButton);
        
        // The request is returned without being queued here.
        var request = CreateRequest();
        request.SetResponseCallback(responseData =>
        {
            AddStatusInfo(popUp, responseData);

            var warData = DEMafiaWar.FromData(responseData.GetData("war"));

            if (warData != null)
            {
                // Looks up the league by the id in the response, not by the leagueId field.
                var league = warData.GetLeagueById(responseData.GetInt("leagueId"));

                if (league != null)
                {
                    var leagueHeader = UISystem.CreateControl<UIControl_Container>("mafiaWars_LeagueHeader");
                    leagueHeader.FindControl<UIControl_Sprite>("icon_left", true).MakeInfoUnique().spriteId = league.iconName;
                    leagueHeader.FindControl<UIControl_Sprite>("icon_right", true).MakeInfoUnique().spriteId = league.iconName;
                    leagueHeader.FindControl<UIControl_Label>("league_name", true).text = UIText.Get(league.nameTextId);
                    leagueHeader.FindControl<UIControl_Label>("league_required_power", true).text = UIText.Get("mafia_power", league.requiredPower.ToString());
                    
                    popUp.FindControl<UIControl_Grid>(true).Add(leagueHeader, true);
                    
                    AddLeagueToGrid(league, popUp, responseData);
                    AddSpacer(popUp);
                    AddLeaguePrizes(popUp, league);
                }
            }
            
            // Runs whether or not the war or league was found, so the pop-up always ends with the
            // join bar check and a realign.
            AddJoinMafiaBarIfNecessary(popUp);
            popUp.Realign();
        });

        return request;
    }
}

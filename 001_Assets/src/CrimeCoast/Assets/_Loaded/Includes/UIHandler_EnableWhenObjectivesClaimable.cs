/*
 * Every 183rd update, shows the owner while any objective in the town's game state is claimable
 * and hides it otherwise; a tutorial controller on the map keeps it hidden. The game state is
 * taken from the current town screen when first needed and then kept.
 */
using UnityEngine;
using Priralin;

public class UIHandler_EnableWhenObjectivesClaimable : UIButtonClickHandler
{
    int updateLoadBalancer;
    DEGameState gameState;

    public override bool Update()
    {
        base.Update();

        if (updateLoadBalancer++ % 183 == 0)
        {
            if (Map.mapRoot != null && Map.mapRoot.FindHandler<UIHandler_TutorialController>() != null)
            {
                owner.visible = false;
                return true;
            }

            if (gameState == null)
            {
                gameState = (Game.currentScreen as GameScreen_Town).world;
            }

            if (gameState != null && gameState.objectives.CountClaimable(gameState) > 0)
            {
                owner.visible = true;
            }
            else
            {
                owner.visible = false;
            }
        }
        return true;
    }
}

/*
 * Drives one city button on the single-player map. On its first update it reads the level index
 * from the metadata of a "sps_city" control three parents up. It then enables or greys out the
 * button by unlock state, and removes either the built or the destroyed sprite by the best
 * destruction score. A click marks only this city as selected among the handlers under "sps_map".
 * It also fades out any open level-info popup and builds a new one whose button starts the attack
 * on this level. The static field keeps the level last shown.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class UIHandler_SinglePlayerCity : UIControlHandler
{
    /// <summary>
    /// -1 means not yet resolved; -2 means no city ancestor was found, which ends further lookups
    /// and leaves the handler inert.
    /// </summary>
    int levelIndex = -1;
    public static int lastSelectedLevelIndex = -1;

    void SetSelected(bool b)
    {
        UIHandler_ItemSelectedColorAnim existingAnim = owner.FindParent<UIControl_DrawCall>().FindHandler<UIHandler_ItemSelectedColorAnim>();

        // Selection is shown by adding or removing the colour animation on the enclosing draw
        // call, and only for cities with a resolved index.
        if (!b && existingAnim != null && levelIndex >= 0)
        {
            existingAnim.RemoveSelf();
        }
        else if(b && existingAnim == null && levelIndex >= 0)
        {
            owner.FindParent<UIControl_DrawCall>().AddHandler(new UIHandler_ItemSelectedColorAnim());
        }

    }

    public override void OnClick()
    {
        UIControl_Container container = owner.FindParent<UIControl_Container>("sps_map");
        if (container != null)
        {
            List<UIHandler_SinglePlayerCity> handlers = container.FindHandlers<UIHandler_SinglePlayerCity>(true);
            for (int i = 0; i < handlers.Count; i++)
                handlers[i].SetSelected(handlers[i] == this);
        }

        DisplayLevelInfoPopUp();
    }

    public override bool Update()
    {
        if(levelIndex == -1)
        {
            UIControl_Container cont = this.owner.parent.parent.parent.id.Contains("sps_city") ? this.owner.parent.parent.parent : null;
            if (cont != null)
            {
                // A failed parse sets levelIndex to 0 through the out parameter, so this block is
                // not entered again and level 0 is assumed.
                if (int.TryParse(cont.info.metadata, out levelIndex) == false)
                {
                    DEDebug.LogError("Unable to parse level index from metadata");
                }
            }
            else
            {
                levelIndex = -2;
            }

            // Level 0 skips the unlock check, so its button keeps whatever state it already had.
            if(levelIndex > 0)
            {
                if (PlayerPrefs.GetInt("Debug.UnlockAllMissions") == 1 || DESinglePlayerLevelInfo.IsLevelUnlocked(Game.lastKnownHomeTown, levelIndex))
                {
                    (this.owner as UIControl_Button).enabled = true;
                }
                else
                {
                    (this.owner as UIControl_Button).enabled = false;
                    this.owner.FindParent<UIControl_DrawCall>().ForceShader("UITransparentBW");
                }
            }

            if (levelIndex >= 0)
            {
                // A best destruction of at least 0.5 keeps the destroyed art by removing "built";
                // below that, or with no stats for this index, "destroyed" is removed.
                if (Game.lastKnownHomeTown.gameStats != null && Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo != null
                    && levelIndex < Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo.Length
                    && Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[levelIndex].bestDestruction >= 0.5f)
                {
                    owner.parent.FindControl<UIControl_Sprite>("built", true).RemoveFromTree();
                }
                else
                {
                    owner.parent.FindControl<UIControl_Sprite>("destroyed", true).RemoveFromTree();
                }
            }

        }

        return true;
    }

    void DisplayLevelInfoPopUp()
    {
        UIControl existingLevelInfo = Game.uiSafeArea.FindControl<UIControl>("sps_level_info", true);
        if (existingLevelInfo != null)
            existingLevelInfo.AddHandler(new UIHandler_FadeOutSubtreeAndDie());

        if (levelIndex >= 0 && Game.lastKnownHomeTown.gameStats != null && Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo != null
            && levelIndex < Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo.Length)
        {
            UIHandler_SinglePlayerCity.lastSelectedLevelIndex = levelIndex;

            DESinglePlayerLevelInfo levelInfo = Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[levelIndex];
            UIControl_Container levelInfoControl = UISystem.CreateControl<UIControl_Container>("sps_level_info");
            
            levelInfoControl.FindControl<UIControl_Label>("level_title", true).text = UIText.Get("level_" + levelIndex + "_title");
            levelInfoControl.FindControl<UIControl_Label>("currency0Left", true).text = levelInfo.currency0Left.ToString();
            levelInfoControl.FindControl<UIControl_Label>("currency1Left", true).text = levelInfo.currency1Left.ToString();
            // E.g. a bestDestruction of 0.734 becomes 73 after truncation and is shown as "73%".
            levelInfoControl.FindControl<UIControl_Label>("best_raid", true).text = ((int)(levelInfo.bestDestruction * 100)).ToString() + "%";

            Game.uiSafeArea.FindControl<UIControl_Container>("single_player", true).Add(levelInfoControl, true, 0);

            // The delegate reads the levelIndex field when the button is clicked, not a copy taken
            // here.
            levelInfoControl.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
                {
                    GameScreen_Town_Battle_Attack_SinglePlayer.SinglePlayerAttack(levelIndex);
                }));
        }
    }
}

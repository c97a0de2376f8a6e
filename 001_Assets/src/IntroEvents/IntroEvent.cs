/*
 * The base for intro steps, where each step's Update returns true once it is finished. It also
 * holds static helpers that the steps share for the character overlay, its talk bubble and button
 * arrows. Every helper looks up controls by id under Game.uiSafeArea, so it acts on whatever is on
 * screen at the time it is called. The talk bubble is placed inside the overlay's character_sprite
 * control, so a bubble can only be shown while an overlay exists. The indicate helpers add or
 * remove a named arrow control and adjust the interaction priority of the first button in the
 * container.
 */
using UnityEngine;

public abstract class IntroEvent
{	
	public abstract bool Update();
    
    /// <summary>
    /// Logs an error and returns null when the current screen is not
    /// GameScreen_Town_Battle_Attack_Intro.
    /// </summary>
    protected static GameScreen_Town_Battle_Attack_Intro introScreen {
        get {
            GameScreen_Town_Battle_Attack_Intro s = (Game.currentScreen as GameScreen_Town_Battle_Attack_Intro);
            if (s == null) DEDebug.LogError("Current screen is not the intro screen!");
            return s;
        }
    }
	
	/// <summary>
	/// Does nothing when no overlay is shown. Otherwise it fades out and removes the overlay, and
	/// slides the character sprite out. The slide flag is true when the left inner container is
	/// present, which means the overlay was shown on the left.
	/// </summary>
	public static void HideCharacterOverlay() {
			
		Priralin.UIControl_Container characterOverlay = Game.uiSafeArea.FindControl<Priralin.UIControl_Container>("character_overlay");
		if (characterOverlay != null) {
			characterOverlay.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			
			Priralin.UIControl_Container characterSpriteDC = characterOverlay.FindControl<Priralin.UIControl_Container>("character_sprite_dc");
			if (characterSpriteDC != null) {
				characterSpriteDC.AddHandler(
					new UIHandler_SlideOut(
						characterOverlay.FindControl<Priralin.UIControl_Container>("character_overlay_inner_left") != null
						)
					);
            }        
        }
    }
    
    public enum COverlayAlignment {
        Top,
        Center,
        Bottom
    }
    
    /// <summary>
    /// Builds the offset string from a horizontal part (5%ss for left, -5%ss for right) and a
    /// vertical part chosen by alignment. For example, left with Center gives "5%ss,-15%ss".
    /// </summary>
    public static void ShowCharacterOverlay(bool leftAligned, COverlayAlignment alignment = COverlayAlignment.Top) {
        
        string id;
        string offset;
        string verticalOffset = null;
        if (leftAligned) {
            id = "character_overlay_inner_left";
            offset = "5%ss,";            
        } else {
            id = "character_overlay_inner_right";
            offset = "-5%ss,";
        }
        switch (alignment) {
            case COverlayAlignment.Top:
                verticalOffset = "-25%ss";
                break;
            case COverlayAlignment.Center:
                verticalOffset = "-15%ss";
                break;
            case COverlayAlignment.Bottom:
                verticalOffset = "25%ss";
                break;
            // The three defined values never reach this branch; any other value cast to the enum
            // uses the Center offset.
            default:
                verticalOffset = "-15%ss";
                break;
        }

        // Any overlay already on screen starts fading out before the new one is added.
        HideCharacterOverlay();
        
        
        Priralin.UIControl_Container characterOverlay = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("character_overlay");
		Priralin.UIControl_Container characterSprite = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>(id);
        characterSprite.MakeInfoUnique().offset = offset + verticalOffset;
        characterOverlay.Add(characterSprite, false);
        
        Game.uiSafeArea.Add(characterOverlay);
    }
    
    /// <summary>
    /// Replaces any current bubble. The left or right variant is picked by whether the left inner
    /// container exists, so it matches the overlay's side. Does nothing when no overlay is shown.
    /// </summary>
    public static void ShowTalkBubble(string textId) {
        HideTalkBubble();
        
        Priralin.UIControl_Container characterOverlay = Game.uiSafeArea.FindControl<Priralin.UIControl_Container>("character_overlay");
        
        if (characterOverlay != null) {
                        
            Priralin.UIControl_Container talkBubble = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>(
            	Game.uiSafeArea.FindControl<Priralin.UIControl_Container>("character_overlay_inner_left") != null ?
            	"talk_bubble_left" : "talk_bubble_right"
            	
            );
            
            if (talkBubble != null) {
                Priralin.UIControl_Sprite bubbleSprite = talkBubble.FindControl<Priralin.UIControl_Sprite>("bubble");
                if (bubbleSprite != null) {
                    bubbleSprite.MakeInfoUnique();
                    // Raises the bubble sprite's maxSize and realigns it, so the layout is
                    // recomputed with the new limit.
                    bubbleSprite.info.maxSize = "200%sw,100%sh";
                    bubbleSprite.Realign();
                }
                
                // The talk bubble template must contain a bubbleText label, and the overlay must
                // contain a character_sprite container; if either is missing, the lookup returns
                // null here or on the next line.
                talkBubble.FindControl<Priralin.UIControl_Label>("bubbleText").SetTextIdInChildLabels(textId);
                characterOverlay.FindControl<Priralin.UIControl_Container>("character_sprite").Add(talkBubble);
            }
        }
    }
    
    
    
    /// <summary>
    /// Fades out both the left and right bubble variants, since either one may be the one shown.
    /// </summary>
    public static void HideTalkBubble() {
    	
        Priralin.UIControl_Container characterOverlay = Game.uiSafeArea.FindControl<Priralin.UIControl_Container>("character_overlay");
		if (characterOverlay != null) {
			
			Priralin.UIControl_Container talkBubble = characterOverlay.FindControl<Priralin.UIControl_Container>("talk_bubble_left");
			if (talkBubble != null) {
				talkBubble.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			}
			talkBubble = characterOverlay.FindControl<Priralin.UIControl_Container>("talk_bubble_right");
			if (talkBubble != null) {
				talkBubble.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			}
     	}
	}
     	
    /// <summary>
    /// Adds the arrow under the container. The first button's priority is set to 50 when
    /// priorityChange is below zero; otherwise priorityChange is added to it, so a value of 0
    /// leaves it unchanged. Returns true only when an arrow was added. If the container is missing
    /// or the arrow is already there, nothing changes and false is returned, so repeated calls do
    /// not stack priority changes.
    /// </summary>
    public static bool IndicateButton(string containerId, string arrowId, int priorityChange=-1) {
        Priralin.UIControl_Container container = Game.uiSafeArea.FindControl<Priralin.UIControl_Container>(containerId);
		if (container != null) {            
            Priralin.UIControl_Container arrow = container.FindControl<Priralin.UIControl_Container>(arrowId);
            if (arrow == null) {
                if (container.FindControl<Priralin.UIControl_Button>() != null) {
                    if (priorityChange < 0) container.FindControl<Priralin.UIControl_Button>().MakeInfoUnique().interactionPriority = 50;
                    else container.FindControl<Priralin.UIControl_Button>().MakeInfoUnique().interactionPriority += priorityChange;
                }
                container.Add(Priralin.UISystem.CreateControl<Priralin.UIControl_Container>(arrowId));
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Removes the arrow and lowers the first button's priority, by 1 when priorityChange is below
    /// zero and by priorityChange otherwise. It can also cancel the button's auto-repeat. Returns
    /// false and changes nothing when the container or the arrow is absent.
    /// </summary>
    public static bool StopIndicatingButton(string containerId, string arrowId, int priorityChange=-1, bool stopAutoRepeat=false) {

        Priralin.UIControl_Container container = Game.uiSafeArea.FindControl<Priralin.UIControl_Container>(containerId);
        if (container != null) {
            if (container.FindControl<Priralin.UIControl_Container>(arrowId) != null) {
                
                Priralin.UIControl_Button button = container.FindControl<Priralin.UIControl_Button>();
                if (button != null) {
                    if (priorityChange < 0) button.MakeInfoUnique().interactionPriority -= 1;
                    else button.MakeInfoUnique().interactionPriority -= priorityChange;
                    
                    if (stopAutoRepeat) button.CancelAutoRepeat();
                }
                
                container.FindControl<Priralin.UIControl_Container>(arrowId).RemoveFromTree();
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Adds the arrow with a priority change of 0, so the button's interaction priority is left as
    /// it is.
    /// </summary>
    public static bool SoftIndicateButton(string containerId, string arrowId) {
        return IndicateButton(containerId, arrowId, 0);
    }
    
    /// <summary>
    /// Removes the arrow with a priority change of 0, so the button's priority and auto-repeat are
    /// left as they are.
    /// </summary>
    public static bool StopSoftIndicatingButton(string containerId, string arrowId) {
        return StopIndicatingButton(containerId, arrowId, 0);
    }
}

/*
 * Shared UI state and helpers for screen-level UI groups. UIGroupState holds static flags that
 * windows and panels set so other groups can read what is open, and Reset puts most of them back
 * to their starting values. UIGroup is the base for each group: Update compares ShouldBeVisible
 * with IsVisible and calls Show or Hide only when they differ, so subclasses just build or tear
 * down their own controls. The static helpers build buttons from named UI templates, restyle parts
 * found by id through MakeInfoUnique and control info, and swap shaders by walking a control tree
 * with a visitor.
 */
using UnityEngine;
using Priralin;
using System.Collections.Generic;

/// <summary>
/// Static flags written by windows and panels and read by other groups;
/// ShouldLeftAndRightBottomButtonsBeVisible below combines many of them to decide whether the side
/// buttons may show.
/// </summary>
public static class UIGroupState
{
    public static bool rewardsScreen = false;

    public static bool allianceWindow = false;
    public static bool allianceWindowShowTopAlliances = false;
    /// <summary>
    /// -1 means no particular alliance is requested, and Reset restores that value.
    /// </summary>
    public static int allianceWindowShowSpecificAlliance = -1;

    public static bool battleLog = false;
    public static bool blockedListWindow = false;
    public static bool chatPanelOpen = false;
    public static bool chatPanel_UserKicked = false;
    public static bool chatWindowForceClose = false;
    public static bool fullScreenWindowOpen = false;
    /// <summary>
    /// Derived rather than stored: true as soon as any one of fullScreenWindowOpen, popUpWindowOpen
    /// or missionsScreen is set.
    /// </summary>
    public static bool fullScreenUIOpen { get { return fullScreenWindowOpen || popUpWindowOpen || missionsScreen; } }
    public static bool leaderboardWindow = false;
    public static bool mafiaWarsWindow = false;
    public static bool selectBossWindow = false;
    public static bool popUpWindowOpen = false;
    public static bool researchWindow = false;
    public static bool shopWindow = false;
    public static bool shopWindowGoToRunes = false;
    public static bool shopWindowGoToProtection = false;
    public static bool trainWindow = false;
    public static bool populateBuildingPanelOpen = false;
    /// <summary>
    /// Button count of the structure options panel; 3 or more hides the bottom side buttons in
    /// portrait, 5 or more hides them in any orientation.
    /// </summary>
    public static int  structureOptionsPanelButtonCount = 0;
    public static bool hasBattleEnded = false;
    public static bool willRestart = false;
    public static bool missionsScreen = false;
    public static bool quickNotificationPopUpActive = false;
    public static bool allowObjectivesNotification = true;
    public static bool showConnectionWarningIndicator = false;

    // UI Layout Editor
    public static bool allowLeftPanel = true;
    public static bool allowRightPanel = true;
    public static bool allowPlayerInfo = true;
    public static bool allowUserMapNavigation = true;
    public static bool allowUserObjectSelection = true;
    public static bool allowOptionsBar = true;
    public static bool objectSelectionBarDisplayed = false;
    public static bool layoutEditorSelectorCopyMode = false;

    /// <summary>
    /// Returns the flags to their starting values and every allow flag to true. Two fields differ
    /// from their declarations: chatWindowForceClose ends up true rather than false, and
    /// populateBuildingPanelOpen is left as it is.
    /// </summary>
    public static void Reset()
    {
        allianceWindow = false;
        allianceWindowShowTopAlliances = false;
        allianceWindowShowSpecificAlliance = -1;
        battleLog = false;
        chatPanelOpen = false;
        chatPanel_UserKicked = false;
        chatWindowForceClose = true;
        fullScreenWindowOpen = false;
        leaderboardWindow = false;
        mafiaWarsWindow = false;
        popUpWindowOpen = false;
        researchWindow = false;
        shopWindow = false;
        shopWindowGoToRunes = false;
        shopWindowGoToProtection = false;
        trainWindow = false;
        structureOptionsPanelButtonCount = 0;
        hasBattleEnded = false;
        willRestart = false;
        missionsScreen = false;
        selectBossWindow = false;
        quickNotificationPopUpActive = false;
        allowObjectivesNotification = true;
        layoutEditorSelectorCopyMode = false;
        objectSelectionBarDisplayed = false;
        blockedListWindow = false;
        showConnectionWarningIndicator = false;
        rewardsScreen = false;

        allowLeftPanel = true;
        allowRightPanel = true;
        allowPlayerInfo = true;
        allowUserMapNavigation = true;
        allowUserObjectSelection = true;
        allowOptionsBar = true;
    }
}

/// <summary>
/// Base for a self-managing block of UI. Subclasses keep their own control references; the base
/// only coordinates visibility through Update and supplies static builders.
/// </summary>
public abstract class UIGroup
{
	public enum ButtonType
	{
		Small,
		Medium,
		Large,
		None
	}

	/// <summary>
	/// Casts Game.currentScreen with as, so a screen of another type yields null and logs an error;
	/// callers must check for null, and each call made while a different screen is active logs
	/// again.
	/// </summary>
	public static T GetCurrentScreen<T>() where T : GameScreen
	{
        T screen = Game.currentScreen as T;

        if (screen == null)
        {
            DEDebug.LogError("Unable to retrieve screen '" + typeof(T).Name + "'");
            return null;
        }

        return screen;
    }

    public abstract void Shutdown();

    /// <summary>
    /// Both defaults report true, so a subclass that overrides neither never receives Show or Hide
    /// from Update.
    /// </summary>
    public virtual bool ShouldBeVisible() { return true; }
    public virtual bool IsVisible() { return true; }

    public virtual void Show() { }
    public virtual void Hide() { }

    /// <summary>
    /// Acts only on a mismatch: wanted but not shown calls Show, shown but not wanted calls Hide,
    /// and repeated calls with no change do nothing. A subclass's IsVisible must turn false once
    /// Hide has run, or the next Update calls Hide again.
    /// </summary>
    public virtual void Update()
    {
        bool shouldBeVisible = ShouldBeVisible();

        bool isVisible = IsVisible();

        if (shouldBeVisible && !isVisible)
        {
            Show();
        }
        else if (!shouldBeVisible && isVisible)
        {
            Hide();
        }
    }

    /// <summary>
    /// A null container is ignored. The caller should drop its own reference afterwards, since the
    /// subtree is destroyed once the fade completes.
    /// </summary>
    public static void FadeOutAndDie(UIControl_Container container)
    {
        if (container == null)
            return;

        // Remove button handlers so they can't be clicked any more
        container.RemoveHandlersOfType<UIButtonClickHandler>();

        // Add fade out handler, so the visuals go away (and destroy when completed)
        container.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
    }

    /// <summary>
    /// Builds from the "textCurrencyButton" template and fills it through SetupTextCurrencyButton.
    /// If the template cannot be created, null is returned; the optional handler goes on the first
    /// UIControl_Button found inside.
    /// </summary>
    public static UIControl_Container CreateTextCurrencyButton(string text, DECurrencyAmount currencyAmount, UIControlHandler handlerToAdd, Color tintColor)
    {
        UIControl_Container holder = UISystem.CreateControl<UIControl_Container>("textCurrencyButton");
        if (holder != null)
        {
            SetupTextCurrencyButton(holder, text, currencyAmount, tintColor);

            // Add click handler
            if (handlerToAdd != null)
            {
                holder.FindControl<UIControl_Button>().AddHandler(handlerToAdd);
            }
        }
        return holder;
    }

    /// <summary>
    /// Shortest overload: white background tint, no clipping shader, no custom atlas, white icon
    /// and no icon offset. Each overload fills in defaults and forwards to the full version below.
    /// </summary>
    public static UIControl_Container CreateIconButton(string lowerText, string upperText, string icon, string currencyIcon, UIControlHandler handlerToAdd)
    {
        return CreateIconButton(lowerText, upperText, icon, currencyIcon, handlerToAdd, Color.white, false);
    }

    public static UIControl_Container CreateIconButton(string lowerText, string upperText, string icon, string currencyIcon, UIControlHandler handlerToAdd, Color tintColor, string customAtlasId = null)
    {
        return CreateIconButton(lowerText, upperText, icon, currencyIcon, handlerToAdd, tintColor, false, customAtlasId);
    }

    public static UIControl_Container CreateIconButton(string lowerText, string upperText, string icon, string currencyIcon, UIControlHandler handlerToAdd, Color tintColor, bool useClippingMaterial, string customAtlasId = null)
    {
        return CreateIconButton(lowerText, upperText, icon, currencyIcon, handlerToAdd, tintColor, useClippingMaterial, customAtlasId, Color.white, null);
    }

    /// <summary>
    /// Full builder over the "iconButton" template. Each named part is located with a recursive
    /// FindControl, and a null or empty icon string removes the matching part instead of leaving an
    /// empty sprite.
    /// </summary>
    public static UIControl_Container CreateIconButton(string lowerText, string upperText, string icon, string currencyIcon, UIControlHandler handlerToAdd, Color tintColor, bool useClippingMaterial, string customAtlasId, Color iconTintColor, string iconOffset = null)
    {
        UIControl_Container holder = UISystem.CreateControl<UIControl_Container>("iconButton");

        // Set label text
        holder.FindControl<UIControl_Label>("lowerText", true).MakeInfoUnique();
        holder.FindControl<UIControl_Label>("lowerText", true).text = lowerText;

        holder.FindControl<UIControl_Label>("upperText", true).MakeInfoUnique();
        holder.FindControl<UIControl_Label>("upperText", true).text = upperText;
        
        // Long upper labels get a smaller font: "Upgrade!" has 8 characters and switches to
        // 3.15%ss, while a 7-character label keeps the template size.
        if(upperText != null && upperText.Length >= 8)
        {
            holder.FindControl<UIControl_Label>("upperText", true).MakeInfoUnique().fontSize = "3.15%ss";
        }

        // Configure currency icon
        if (currencyIcon == null || currencyIcon.Length == 0)
        {
            holder.FindControl<UIControl_Sprite>("currencyIcon", true).RemoveFromTree();
        }
        else
        {
            holder.FindControl<UIControl_Sprite>("currencyIcon", true).MakeInfoUnique();
            holder.FindControl<UIControl_Sprite>("currencyIcon", true).info.spriteId = currencyIcon;
        }

        // Configure icon
        if (icon == null || icon.Length == 0)
        {
            // The whole iconDrawCall container is removed, not just the sprite; the custom atlas
            // step below guards for a missing iconDrawCall with its null check on drawCall.
            holder.FindControl<UIControl_Container>("iconDrawCall", true).RemoveFromTree();
        }
        else
        {
            holder.FindControl<UIControl_Sprite>("icon", true).MakeInfoUnique();
            holder.FindControl<UIControl_Sprite>("icon", true).info.spriteId = icon;
            holder.FindControl<UIControl_Sprite>("icon", true).info.SetColor(iconTintColor);

            // A null offset keeps the template position; the cancel button in UIGroup_BuildPanel
            // passes "-3%,0".
            if(iconOffset != null)
            {
                holder.FindControl<UIControl_Sprite>("icon", true).info.offset = iconOffset;
            }
        }
        
        // Add click handler
        if (handlerToAdd != null)
        {
            holder.FindControl<UIControl_Button>().AddHandler(handlerToAdd);
        }

        // Configure button background
        holder.FindControl<UIControl_Sprite>("button_background", true).MakeInfoUnique();
        holder.FindControl<UIControl_Sprite>("button_background", true).info.SetColor(tintColor);

        // Override shaders (optional)
        if (useClippingMaterial)
        {
            // Applied to every draw call in the button before the fade-in handler is added.
            OverrideShaders(holder, "UITransparent (ClipTop)", true, null);
        }
        
        // Add fade-in handler;
        holder.FindControl<UIControl_DrawCall>().AddHandler(new UIHandler_AlphaFadeIn());

        // Load the custom atlas, if any
        if (customAtlasId != null)
        {
            // The atlas is registered from the "Atlases/" path only when the first lookup finds
            // nothing; the second lookup passes true, and its textureResourcePath becomes the icon
            // draw call's custom texture.
            if (UISystem.GetTextureAtlas(customAtlasId, false) == null)
            {
                UISystem.RegisterAtlas("Atlases/" + customAtlasId);
            }

            // Get draw call
            UIControl_DrawCall drawCall = holder.FindControl<UIControl_DrawCall>("iconDrawCall", true);

            // Set infos to use atlas
            if (drawCall != null)
            {
                drawCall.MakeInfoUnique().atlasId = customAtlasId;

                // Load up the texture onto our draw call
                drawCall.info.customTexture = UISystem.GetTextureAtlas(customAtlasId, true).textureResourcePath;
            }
        }

        return holder;
    }

    // Modifies the shader on any draw controls in the container
    public static void OverrideShaders(UIControl_Container container, string shaderName, bool enableClipping, string drawCallIdToSkip)
    {
        if (container == null)
        {
            DEDebug.LogError("UIGroup.OverrideShaders - container is null");
            return;
        }

        if (shaderName == null || shaderName.Length == 0)
        {
            DEDebug.LogError("UIGroup.OverrideShaders - shaderName is invalid");
            return;
        }

        container.Accept(new ShaderOverrider(shaderName, enableClipping, drawCallIdToSkip));
    }

    /// <summary>
    /// Builds from the "textButton" template and writes the label into the child labels through
    /// SetTextInChildLabels; a null sizeString keeps the template's size.
    /// </summary>
    public static UIControl_Container CreateTextButton(string label, Color color, string sizeString)
    {
        UIControl_Container holder = UISystem.CreateControl<UIControl_Container>("textButton");
        holder.MakeInfoUnique();
        holder.SetTextInChildLabels(label);

        if(sizeString != null)
        {
            holder.info.size = sizeString;
        }

        TintButton(holder, color);

        return holder;
    }

    /// <summary>
    /// Expects a "button_background" sprite somewhere in the subtree; the FindControl result is
    /// used without a null check.
    /// </summary>
    public static void TintButton(UIControl_Container button, Color color)
    {
    	button.FindControl<UIControl_Sprite>("button_background", true).MakeInfoUnique();
        button.FindControl<UIControl_Sprite>("button_background", true).info.SetColor(color);
    }

    /// <summary>
    /// Switches the draw calls to the UITransparentBW shader and disables the first
    /// UIControl_Button. With skipInfoButton set, the draw call with id "info_button" and
    /// everything under it keep their shader.
    /// </summary>
    public static void DisableButton(UIControl_Container button, bool skipInfoButton = false)
    {
        string idToSkip = null;
        if(skipInfoButton)
        {
            idToSkip = "info_button";
        }

    	OverrideShaders(button, "UITransparentBW", true, idToSkip);
    	button.FindControl<UIControl_Button>().enabled = false;
    }

    /// <summary>
    /// Restores UITransparent on every draw call with no skip, so an info button skipped by
    /// DisableButton is also set to UITransparent.
    /// </summary>
    public static void EnableButton(UIControl_Container button)
    {
        UIGroup.OverrideShaders(button, "UITransparent", true, null);
        button.FindControl<UIControl_Button>().enabled = true;
    }

    // Simple visitor for changing shaders on draw calls
    private class ShaderOverrider : UIControlVisitor
    {
        string idToSkip;
        string shaderName;
        bool enableClipping;

        public ShaderOverrider(string shaderName, bool enableClipping, string idToSkip)
        {
            this.shaderName = shaderName;
            this.enableClipping = enableClipping;
            this.idToSkip = idToSkip;
        }

        /// <summary>
        /// A draw call whose id matches idToSkip returns NoDescend, so neither it nor anything
        /// beneath it is changed. Other draw calls get the forced shader and clipping flag in their
        /// info, and when they own a game object the live material's shader is also replaced
        /// through Shader.Find. Controls that are not draw calls pass through unchanged and the
        /// walk continues; depth is not used.
        /// </summary>
        public VisitResult Visit(UIControl c, int depth)
        {
            var drawCall = c as UIControl_DrawCall;

            // Skip the info button, as it flips a lot
            if (drawCall != null)
            {
                if(idToSkip != null && drawCall.id == idToSkip)
                {
                    return VisitResult.NoDescend;
                }

                drawCall.MakeInfoUnique();
                drawCall.info.forceShader = shaderName;
                drawCall.info.enableClipping = enableClipping;

                // Non draw-call groups don't have a uniqueMaterial
                if (drawCall.hasGameObject)
                {
                    drawCall.uniqueMaterial.shader = Shader.Find(shaderName);
                }
            }

            // Keep going
            return VisitResult.Descend;
        }
    }

    // Layout helpers
	private int ShouldLeftAndRightBottomButtonsBeVisible_lastVisibleFrame = 0;

	/// <summary>
	/// Returns true only when no blocking window or flag is set and at least two frames have passed
	/// since the check last failed, because each failing frame is recorded. Example: blocked at
	/// frame 100, then clear at 101 gives 101-100=1 and false, while clear at 102 gives 2 and true.
	/// In portrait (height above width) 3 or more structure option buttons also block, and in any
	/// orientation 5 or more do.
	/// </summary>
	protected bool ShouldLeftAndRightBottomButtonsBeVisible()
	{
		// Those last 2 checks are a fix for portrait mode on mobile - the panel is too thin so we might always want to display panels as it's the only way to see anything (it will fade out anyways)
		bool shouldBeVisible = 
			UIGroupState.leaderboardWindow == false &&
			UIGroupState.fullScreenUIOpen == false &&
			UIGroupState.allianceWindow == false &&
			UIGroupState.shopWindow == false &&
			UIGroupState.trainWindow == false &&
			UIGroupState.researchWindow == false &&
            UIGroupState.selectBossWindow == false &&
			(Screen.height <= Screen.width || UIGroupState.structureOptionsPanelButtonCount < 3) &&
			(UIGroupState.structureOptionsPanelButtonCount < 5) &&
			(UIGroupState.populateBuildingPanelOpen == false) &&
			UIGroupState.rewardsScreen == false;

        if (shouldBeVisible)
		{
			int framesSinceVisible = Time.frameCount - ShouldLeftAndRightBottomButtonsBeVisible_lastVisibleFrame;
			if (framesSinceVisible > 1)
			{
				return true;				
			}	
		}
		else
		{
			ShouldLeftAndRightBottomButtonsBeVisible_lastVisibleFrame = Time.frameCount;
			return false;
		}

		return false;
	}

	/// <summary>
	/// Writes the text and amount both into the label info and onto the label itself. It expects
	/// mainText, currencyText, currencyIcon and button_background to exist in the subtree.
	/// </summary>
	public static void SetupTextCurrencyButton(UIControl_Container button, string text, DECurrencyAmount currencyAmount, Color tintColor)
	{
		button.FindControl<UIControl_Label>("mainText", true).MakeInfoUnique().text = text;
        button.FindControl<UIControl_Label>("mainText", true).text = text;
		button.FindControl<UIControl_Label>("currencyText", true).MakeInfoUnique().text = currencyAmount.amount.ToString();
        button.FindControl<UIControl_Label>("currencyText", true).text = currencyAmount.amount.ToString();
		button.FindControl<UIControl_Sprite>("currencyIcon", true).MakeInfoUnique().spriteId = currencyAmount.iconName;
		button.FindControl<UIControl_Sprite>("button_background", true).MakeInfoUnique().SetColor(tintColor);
	}

    /// <summary>
    /// Stacks one costGrid_Item per amount inside a single ui0DrawCall with id multi_currency. Each
    /// row is aligned top right and offset by 3.25%ss times its index, the same step as the row
    /// height: three amounts give offsets 0, 3.25 and 6.5. An empty list returns the bare holder.
    /// </summary>
    public static UIControl_Container CreateMultiCurrencyDescriptor(List<DECurrencyAmount> amounts)
    {
        float offset = 3.25f;
        string alignString = "top right";
        string gridItemFontSize = "3.5%ss";
        string gridItemSize = "3.25%ss,3.25%ss";

        var holder = UISystem.CreateControl<UIControl_DrawCall>("ui0DrawCall");
        holder.MakeInfoUnique();
        holder.info.id = "multi_currency";
        holder.info.zOffset = -0.1f;

        for (int i = 0; i < amounts.Count; i++)
        {
            var amountHolder = UISystem.CreateControl<UIControl_Container>("costGrid_Item");

            amountHolder.MakeInfoUnique().size = gridItemSize;

             var label = amountHolder.FindControl<UIControl_Label>();
            label.MakeInfoUnique().fontSize = gridItemFontSize;

            amountHolder.MakeInfoUnique().align = alignString;

            amountHolder.FindControl<UIControl_Label>("costGrid_amount", true).text = amounts[i].amount.ToString();
            amountHolder.FindControl<UIControl_Sprite>("costGrid_type", true).MakeInfoUnique().spriteId = amounts[i].iconName;
            // For the third row (i = 2) this builds "0, 6.5%ss".
            amountHolder.MakeInfoUnique().offset = "0, " + (offset * i) + "%ss";

            holder.Add(amountHolder);
        }

        return holder;
    }
}

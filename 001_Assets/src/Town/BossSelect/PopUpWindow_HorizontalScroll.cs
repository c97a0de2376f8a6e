/*
 * Builds and manages horizontally scrolling card popups: a caller runs Display_Start, builds a
 * window around the container from CreateHorizoltalListContainer, fills and realigns its grid,
 * calls AddFadeInCardsEffect, and finishes with Display_End. The two static fields carry state
 * between these calls. currentWindow keeps at most one such popup open, and doAlphaFadeInEffect
 * arms a staggered fade for the next card fill. CreateCardButton builds each card from a template,
 * filling named labels, the currency sprite, a click handler and an icon. The Setup helpers then
 * adjust the card's layout and press scaling.
 */
using System;
using UnityEngine;

using Priralin;

public class PopUpWindow_HorizontalScroll<T>
{
	/// <summary>
	/// Static fields of a generic class exist separately for each constructed T, so only popups
	/// that share the same T also share this window and the fade flag.
	/// </summary>
	protected static UIControl_Container currentWindow = null;
	/// <summary>
	/// Set by Display_Start and cleared by AddFadeInCardsEffect, so the fade plays only on the
	/// first fill after each open and not on later refills.
	/// </summary>
	protected static bool doAlphaFadeInEffect = false;

    protected static void Display_Start()
    {
		// Closes any popup that is still open before a new one is built, so only one of these
		// windows stays tracked at a time.
		if (currentWindow != null)
		{
			currentWindow.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
			currentWindow = null;
		}
		doAlphaFadeInEffect = true;
    }

    /// <summary>
    /// Sizes the closer to the content height plus 20; for example, heightSS 65 gives
    /// "100%sw,85%ss". It then records the window and clears the record again when the popup is
    /// cancelled.
    /// </summary>
    protected static void Display_End(UIControl_Container window, int heightSS)
    {
        // styling
        window.FindControl<UIControl_Container>("popUpCloser", true).MakeInfoUnique().size  = "100%sw," + (heightSS+20) + "%ss";
		if (window.FindControl<UIControl_Container>("topBar", true) != null)
		{
			window.FindControl<UIControl_Container>("topBar", true).MakeInfoUnique().width = "100%ss";
		}
        PopupWindows.SetPopUpWindowSize(window, 80, 80, 0);

        // final realignment and display
        window.Realign();
        currentWindow = window;
		// Without this, a cancelled popup would stay in currentWindow, and the next Display_Start
		// would try to close it a second time.
		currentWindow.FindHandler<UIHandler_PopUpCloser>().onCancelDelegate += () =>
		{
            currentWindow = null;
		};
    }

    protected static UIControl_Container CreateHorizoltalListContainer(bool startLeftAligned = true)
    {
		UIControl_Container gridContainer = UISystem.CreateControl<UIControl_Container>("horizontal_scrolling_list");
		gridContainer.MakeInfoUnique().width = "100%sw";
		// With left alignment the grid keeps its children's own widths; otherwise fitChildren is
		// switched on.
		gridContainer.FindControl<UIControl_Grid>(true).MakeInfoUnique().fitChildren = !startLeftAligned;

		return gridContainer;
    }

	// this should be called after following code adds all elements to the grid's list AND after the grid has been realigned so the child objects are positioned correctly (this way the grid knows the size of all the children so it doesn't need to guarantee it)
	public static void AddFadeInCardsEffect(UIControl_Container c)
	{
		if (doAlphaFadeInEffect)
		{
			UIControl_Grid grid = c.FindControl<UIControl_Grid>("horizontal_list_grid", true);
			if (grid != null)
			{
				// Counts only the children that have a draw call, so children without one add no
				// gap to the fade sequence.
				int childCountIgnoringInvisibles = 0;
				
				for (int i = 0; i < grid.ChildCount(); i++)
				{
						UIControl_DrawCall drawCall = (grid.GetChildByIndex(i) as UIControl_Container).FindControl<UIControl_DrawCall>(true);
						if (drawCall != null)
						{
							childCountIgnoringInvisibles ++;
							
							drawCall.AddHandler(new UIHandler_AlphaFadeIn());
							// The delays are staggered by position: the first counted card fades
							// at 0.05 s and the second at 0.10 s. Their highlight countdowns are
							// 0.28 s and 0.36 s.
							drawCall.FindHandler<UIHandler_AlphaFadeIn>().delay = childCountIgnoringInvisibles * 0.05f;
							UIHandler_HighlightWhenButtonPressed highlightHandler = drawCall.FindHandler<UIHandler_HighlightWhenButtonPressed>();
							if (highlightHandler != null)
							{
								highlightHandler.interpolationCountdown = childCountIgnoringInvisibles * 0.08f + 0.2f;
							}
						}
				}
			}
			// The flag is cleared even when no grid was found, so a missing grid also cancels the
			// pending fade.
			doAlphaFadeInEffect = false;
		}
	}

	/// <summary>
	/// Clears the template's alignment and z-offset id and sets zOffset to -1. It also strips any
	/// fade-in handlers the template brought, so AddFadeInCardsEffect can later add fresh ones with
	/// staggered delays.
	/// </summary>
	protected static void SetupButtonDimensions(UIControl_Container button)
	{
		if (button != null)
		{
			button.MakeInfoUnique();
			button.info.align = string.Empty;
			button.info.zOffsetId = string.Empty;
			button.info.zOffset = -1f;
			button.RemoveHandlersOfTypeRecursively<UIHandler_AlphaFadeIn>();
		}
	}

	public static void AddHandlerToInfoButton(UIControl_Container button, Action action)
	{
		UIControl_Container infoBtnContain = button.FindControl<UIControl_Container>("info_button", true);
		if (infoBtnContain != null)
		{
			UIControl_Button infoBtn = infoBtnContain.FindControl<UIControl_Button>(true);
			if (infoBtn != null)
			{
				// The action is checked for null when the button is clicked, so passing null makes
				// the handler do nothing.
				infoBtn.AddHandler(null, (UIControl owner) =>
					{
						if (action != null) { action(); } 
					});
			}
		}
	}

	protected static void SetupButtonScaler(UIControl_Container button)
	{
		if (button != null)
		{
			UIHandler_ButtonScaler bScaler = button.FindControl<UIControl_Button>(true).FindHandler<UIHandler_ButtonScaler>();
			if (bScaler != null)
			{
				// The button shrinks to 95% when pressed and grows to 102.5% when hovered.
				bScaler.smallScale = 0.95f;
				bScaler.largeScale = 1.025f;
			}
		}
	}

	// --------------

	public static UIControl_Container CreateCardButton(
		string templateToUse,
		string textTitle,
		string textTopRight,
		string textPrice,
		string textBottom,
		string currencyIconId,
		UIControl_Container iconDrawCall,
		UIControlHandler handlerToAdd,
		bool alignIconToBottom = true
		)
	{
		UIControl_Container button = UISystem.CreateControl<UIControl_Container>(templateToUse);
		
		// Removes every control whose info is marked invisible from the template before any text
		// is filled in.
		button.Accept( (UIControl c, int depth) =>
		{
			if ((c == null) || (c.info == null))
			{
				return VisitResult.Break;
			}
			else
			{
				if (!(c.info.visible))
				{
					c.RemoveFromTree();
					return VisitResult.Break;
				}
			}
			return VisitResult.Visit;
		});

		//custom string text bits, this is setting the text in case the button uses these id names, otherwise nothing
		SetLabelText(button, "text_title", textTitle);
		SetLabelText(button, "text_topright", textTopRight);
		SetLabelText(button, "text_bottom", textBottom);
		SetLabelText(button, "text_price", textPrice);

		button.Accept( (UIControl c, int level) =>
		{
			if ((c != null) && (c.id == "currency_icon") && (c is UIControl_Sprite))
			{
				// A null or empty icon id hides the currency sprite instead of leaving the
				// template's default sprite.
				if (currencyIconId == null || currencyIconId.Length <= 0)
				{
					c.visible = false;
				}
				else
				{
					c.MakeInfoUnique().spriteId = currencyIconId;
				}
				return VisitResult.Break;
			}
			return VisitResult.Visit;
		});

        if (handlerToAdd != null) { button.FindControl<UIControl_Button>(true).AddHandler( handlerToAdd ); }

        if (iconDrawCall != null)
        {
            if (alignIconToBottom) { iconDrawCall.MakeInfoUnique().align = "bottom"; }
            // The icon is added only when one is given; by default it is aligned to the bottom of
            // the "icon_container".
            button.FindControl<UIControl_Container>("icon_container", true).Add( iconDrawCall, true );
        }

		return button;
	}

	public static void SetLabelText(UIControl_Container container, string labelControlId, string text)
	{
		UIControl_Label label = container.FindControl<UIControl_Label>(labelControlId, true);

		if (label != null)
		{
			// Sets both the info text and the live label text, so the label shows the new text at
			// once as well as after a rebuild from its info.
			label.MakeInfoUnique().text = text;
			label.text = text;
		}
	}
}

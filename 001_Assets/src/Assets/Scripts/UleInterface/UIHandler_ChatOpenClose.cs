/*
 * Slides the chat group horizontally between off-screen left and open, and swaps the open/close
 * button sprite. Update lazily runs Init, which takes the second draw-call ancestor and starts it
 * closed with the large panel hidden. OnClick flips enabled. Update forces the chat closed when it
 * should not be open or a force-close is flagged, then eases currentPercentage toward 0 or minus
 * the width. Update_Visible separately keeps the whole group hidden until a player name exists and
 * the left panel is allowed, then fades it in.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ChatOpenClose : UIControlHandler
{
    /// <summary>
    /// Horizontal offset written with the "%ss" suffix; it runs from minus chatWindowWidthSS
    /// (closed) to 0 (open).
    /// </summary>
    private float currentPercentage;

    public bool enabled;

    private UIControl_DrawCall groupDrawCall;

    private float visibleTimer;

    private float chatWindowWidthSS {
        get {
            return UIGroup_ChatWindow.usePortraitMode ? 93f : 105f;
        }
    }

    private void Init()
    {
        if (this.groupDrawCall == null) {
            UIControl_Container owner = this.owner as UIControl_Container;
            // Skips the nearest draw-call ancestor and takes the one above it.
            this.groupDrawCall = owner.FindParent<UIControl_DrawCall>(null).FindParent<UIControl_DrawCall>(null);
            this.groupDrawCall.MakeInfoUnique();
            this.currentPercentage = -chatWindowWidthSS;
            this.enabled = false;
            this.groupDrawCall.info.offset = "-" + chatWindowWidthSS + "%ss,0";
            this.groupDrawCall.Realign();
            this.groupDrawCall.FindControl<UIControl_DrawCall>("chat_large_panel", true).visible = false;
            this.groupDrawCall.FindControl<UIControl_DrawCall>("chat_large_panel", true).MakeInfoUnique().updateChildren = false;
        }
    }

    /// <summary>
    /// Called both by the button and by Update to force the chat closed; the large panel fades out
    /// only when closing with a safe area present.
    /// </summary>
    public override void OnClick()
    {
        enabled = !enabled;
        string spriteId = enabled ? "btn_chat_close" : "btn_chat_open";

        groupDrawCall.FindControl<UIControl_Container>("openCloseButton", true).FindControl<UIControl_NineSlice>(true).MakeInfoUnique().spriteId = spriteId;
        groupDrawCall.FindControl<UIControl_Container>("openCloseButton", true).FindControl<UIControl_NineSlice>(true).Realign();
        groupDrawCall.FindControl<UIControl_Container>("openCloseButton", true).FindControl<UIControl_NineSlice>(true).DrawCallChanged();

        if (!enabled && UISystem.hasSafeArea) {
            UIControl chat = groupDrawCall.FindControl<UIControl_DrawCall>("chat_large_panel", true);
            if (chat != null) {
                chat.AddHandler<UIHandler_AlphaFadeOut>();
            }
        }
    }

    public override bool Update()
    {
        if (this.enabled) {
            if (!UIGroup_ChatWindow.shouldChatWindowBeOpen || UIGroupState.chatWindowForceClose) {
                OnClick();
            }
        }
        // The force-close flag is consumed on every frame, even when the chat was already closed.
        UIGroupState.chatWindowForceClose = false;

        Init();
        float target = -chatWindowWidthSS;
        if (this.enabled) {
            target = 0;
        }
        if (this.currentPercentage != target) {
            // Each frame covers a quarter of the remaining gap; for example, opening from -105
            // goes to -78.75 and then to about -59.06. The value snaps to the target within 0.01,
            // so the exact comparisons end the animation.
            float diff = (target - this.currentPercentage) * 0.25f;
            this.currentPercentage += diff;
            if (Mathf.Abs(target - this.currentPercentage) < 0.01f) {
                this.currentPercentage = target;
            }
            UpdatePosition();

            // Once fully closed, the large panel is hidden and its children stop updating, undoing
            // what UpdatePosition turned on during movement.
            if (this.currentPercentage == -chatWindowWidthSS) {
                groupDrawCall.FindControl<UIControl_DrawCall>("chat_large_panel", true).visible = false;
                groupDrawCall.FindControl<UIControl_DrawCall>("chat_large_panel", true).MakeInfoUnique().updateChildren = false;
            }
        }

        Update_Visible();

        return true;
    }

    private void Update_Visible()
    {
        // While there is no stored name or the left panel is not allowed, the timer is held at 10.
        // The group then shows only after 10 seconds with both conditions met.
        if (PlayerPrefs.GetString("playerName") == null || PlayerPrefs.GetString("playerName").Length <= 0
                || !UIGroupState.allowLeftPanel) {
            visibleTimer = 10;
        }

        if (visibleTimer > 0) {
            if (groupDrawCall != null) {
                groupDrawCall.visible = false;
            }
            visibleTimer -= Time.unscaledDeltaTime;
            if (visibleTimer <= 0) {
                groupDrawCall.visible = true;
                UIHandler_AlphaFadeIn alphaFade = new UIHandler_AlphaFadeIn();
                groupDrawCall.AddHandler(alphaFade);
                // The fade's first step runs at once, so the group does not appear at full alpha
                // for a frame.
                alphaFade.Update();
                visibleTimer = 0;
            }
        }
    }

    private void UpdatePosition()
    {
        if (this.groupDrawCall != null) {
            // For example, -78.75 becomes "-78.75%ss,0". Any movement makes the large panel
            // visible, with a fade-in under a safe area, and re-enables updates of its children.
            this.groupDrawCall.info.offset = this.currentPercentage + "%ss" + "," + "0";
            this.groupDrawCall.SetPositionFromInfo(this.groupDrawCall.info);
            UIControl drawChatLarge = groupDrawCall.FindControl<UIControl_DrawCall>("chat_large_panel", true);
            if (drawChatLarge != null && !drawChatLarge.visible) {
                drawChatLarge.visible = true;
                if (UISystem.hasSafeArea) {
                    drawChatLarge.AddHandler<UIHandler_AlphaFadeIn>();
                }
            }
            groupDrawCall.FindControl<UIControl_DrawCall>("chat_large_panel", true).MakeInfoUnique().updateChildren = true;
        }
    }
}

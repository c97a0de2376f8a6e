/*
 * Runs the open-a-reward-safe sequence for the safe control that owns this handler.
 * StartAnimationForThisSafe checks for and spends a key when a home town is known, or skips that
 * check otherwise, then registers a per-frame callback on the "rewards_screen" control. That
 * callback steps through the AnimState values: it moves the safe, shakes it until remote rewards
 * arrive, opens it, scrolls the item out, waits for a continue tap, then fades everything and
 * rebuilds "rewards_contents". The timer, state, positions and item control live in that closure
 * and are also written by the button callbacks. drawCall is found lazily in Update and must be set
 * before a safe is started.
 */
using System;
using UnityEngine;
using Priralin;


public class UIHandler_RewardSafe : UIControlHandler
{
    /// <summary>
    /// Set from the first entry of the remotely rewarded list in PreOpenShakeAnim. Read by every
    /// later state and by the item-info popup callback.
    /// </summary>
    DEItem awardedItem;
    /// <summary>
    /// Stays null until Update has called Init successfully. Both the start method and the state
    /// machine attach animations through it.
    /// </summary>
    UIControl_DrawCall drawCall;

    /// <summary>
    /// Transitions are set by hand, not by declaration order: StartOpenSafeAnim goes to
    /// OpeningSafe, then FlipSafeSprite, then ScrollingItem.
    /// </summary>
    enum AnimState
    {
        ScrollSafeToPosition,
        PreOpenShakeAnim,
        StartOpenSafeAnim,
        FlipSafeSprite,
        OpeningSafe,
        ScrollingItem,
        Wait,
        WaitForContinueButtonPressed,
        FadeEverythingOff,
        Done,
    }


    /// <summary>
    /// Casts the owner to a container and searches it for the first draw call, passing true. If
    /// none is found it logs an error, and Update tries again on the next frame.
    /// </summary>
    void Init()
    {
        UIControl_Container cont = owner as UIControl_Container;

        drawCall = cont.FindControl<UIControl_DrawCall>(true);
        if (drawCall == null)
        {
            DEDebug.LogError("Couldn't find drawcall!");
        }
    }


    /// <summary>
    /// Chooses jingle 1 for "key_silver" and 2 for "key_gold". Any other id, including null, falls
    /// to the default and plays jingle 0.
    /// </summary>
    public static void PlayJingleForKey(string keyItemTypeId)
    {
        string jingleToPlay = "music_reward_jingle_0";

        switch (keyItemTypeId)
        {
            case "key_silver":
                jingleToPlay = "music_reward_jingle_1";
                break;
            case "key_gold":
                jingleToPlay = "music_reward_jingle_2";
                break;
            default:
                break;
        }

        AudioManager.Play(jingleToPlay);
    }


    /// <summary>
    /// Returns true only when the delivery animation was started. The inventory lookup uses
    /// owner.info.metadata, while the key that is spent is keyItemTypeId.
    /// </summary>
    public bool StartAnimationForThisSafe(string keyItemTypeId)
    {
        if(Game.lastKnownHomeTown != null)
        {
            //Check the player inventory for the key required to open this Reward Safe.
            DEItem_Key key = Game.lastKnownHomeTown.inventory.GetItemByTypeId(owner.info.metadata) as DEItem_Key;

            // With no matching key it plays an error sound, reports "no_key_for_safe" and returns
            // false without animating.
            if (key != null)
            {
                //Check the user still has the key its trying to use.
                if (UIHandler_RewardsScreen.SendUseCrewCardsMessage(keyItemTypeId, 1))
                {
                    //The message has successfully been sent so the user has the key required.
                    drawCall.AttachAnimation("AnimClips/RewardSafeClicked");

                    AudioManager.Play("safe_locked");
                    PlayJingleForKey(keyItemTypeId);

                    // Clears any earlier error messages before the sequence starts.
                    UserMessages.Clear();

                    StartPrizeDeliveryAnimation();
                    return true;
                }
                else
                {
                    UserMessages.ReportId("error");
                    return false;
                }
            }
            else
            {
                AudioManager.Play("no_key_error");

                string messageId = "no_key_for_safe";

                UserMessages.ReportId(messageId);
                return false;
            }
        }
        else
        {
            //Play the offline animation
            drawCall.AttachAnimation("AnimClips/RewardSafeClicked");

            AudioManager.Play("safe_locked");
            
            StartPrizeDeliveryAnimation();
            return true;
        }
    }


    /// <summary>
    /// The callback returns true to stay registered and false only from Done, after ResetScreen has
    /// run.
    /// </summary>
    void StartPrizeDeliveryAnimation()
    {
        Priralin.UIControl_Container safe = FadeOutOtherControlsAndGetThisSafe();
        float timer = 0;
        AnimState state = AnimState.ScrollSafeToPosition;
        // The offset is in "%ss" units. After the flip these values are reused: this position
        // becomes the item's start and the target becomes zero.
        Vector2 targetPosition = new Vector2(-30, -30);

        Vector2 startPosition = GetStartPosition(safe);
        UIControl_Container itemControl = null;

        UIControl rwc = Game.uiSafeArea.FindControl<UIControl>("rewards_screen", true);
        rwc.AddHandler((cw) =>
        {
            // Holding the mouse button runs the timer four times as fast, except in the first 0.2
            // timer-seconds of the opening scroll. At deltaTime 0.0167 the timer gains about 0.067
            // per frame, so the 2-second scroll takes about 0.5 seconds.
            float timeFactor = 1f;
            if (Input.GetMouseButton(0))
            {
                if (state != AnimState.ScrollSafeToPosition || timer > 0.2f)
                {
                    timeFactor = 4;
                }
            }

            timer += Time.deltaTime * timeFactor;

            switch (state)
            {
                case AnimState.ScrollSafeToPosition:
                    {
                        // Progress is timer / 2, clamped to 0–1. At timer 1 the safe is halfway,
                        // and at the end the offset string reads "-30%ss,-30%ss".
                        Vector2 position = DEMath.SInterpolate(startPosition, targetPosition, DEMath.Clamp01(timer / 2f));
                        safe.MakeInfoUnique().offset = position.x + "%ss," + position.y + "%ss";
                        safe.Realign();

                        if (timer >= 2f)
                        {
                            //Play anim.
                            string animPath = "AnimClips/RewardSafePreOpen";
                            var anim = drawCall.AttachAnimation(animPath);
                            // The shake loops until the rewards arrive, when DetachAllAnimations
                            // stops it.
                            if (anim != null) anim[animPath].wrapMode = WrapMode.Loop;

                            state = AnimState.PreOpenShakeAnim;
                            timer = 0;
                        }
                        break;
                    }
                case AnimState.PreOpenShakeAnim:
                    {
                        // After 2 timer-seconds the remote reward list is polled every frame. The
                        // state stays here for as long as it returns null.
                        if (timer > 2f)
                        {
                            DEItemQuantityList items = UIHandler_RewardsScreen.GetItemsRewardedRemotely();
                            if (items != null)
                            {
                                drawCall.DetachAllAnimations();
                                state = AnimState.StartOpenSafeAnim;
                                timer = 0f;

                                awardedItem = items.GetItemQuantity(0).first;
                            }
                        }
                        break;
                    }
                // Runs in a single frame. It spawns the effect, starts the open clip and plays a
                // sound chosen by the item's rarity.
                case AnimState.StartOpenSafeAnim:
                    {
                        Game.uiSafeArea.CreateAndAddControl("give_item_effect", true);

                        drawCall.AttachAnimation("AnimClips/RewardSafeOpen");

                        // SuperRare and Epic share a sound. A rarity outside these five plays no
                        // sound.
                        switch (awardedItem.rarity)
                        {
                            case DEItem.Rarity.Common:
                                AudioManager.Play("give_prize_0");
                                break;
                            case DEItem.Rarity.Rare:
                                AudioManager.Play("safe_open");
                                break;
                            case DEItem.Rarity.SuperRare:
                                AudioManager.Play("give_prize_1");
                                break;
                            case DEItem.Rarity.Epic:
                                AudioManager.Play("give_prize_1");
                                break;
                            case DEItem.Rarity.Legendary:
                                AudioManager.Play("give_prize_2");
                                break;
                            default:
                                break;
                        }

                        timer = 0;
                        state = AnimState.OpeningSafe;
                        break;
                    }
                case AnimState.OpeningSafe:
                    {
                        // Waits 0.2 timer-seconds into the open clip before switching to the open
                        // sprite.
                        if (timer >= 1f / 5f)
                        {
                            state = AnimState.FlipSafeSprite;
                        }
                        break;
                    }
                case AnimState.FlipSafeSprite:
                    {
                        // Creates the item button centred at the safe's final position. Its draw
                        // call is scaled to zero so that ScrollingItem can grow it.
                        itemControl = PopupWindow_Inventory.CreateInventoryButton(awardedItem, false, null, null);

                        itemControl.MakeInfoUnique().align = "center";
                        itemControl.info.offset = targetPosition.x + "%ss," + targetPosition.y + "%ss";
                        itemControl.info.size = "20%ss,26%ss";

                        UIControl_Sprite openSprite = safe.FindControl<UIControl_Sprite>("open", true);
                        openSprite.MakeInfoUnique().visible = true;
                        // Builds the open sprite id by adding "_open" to the id of the first
                        // sprite found in the safe.
                        openSprite.info.spriteId = safe.FindControl<UIControl_Sprite>(true).info.spriteId + "_open";

                        safe.Realign();

                        startPosition = targetPosition;
                        targetPosition = Vector2.zero;
                        Game.uiSafeArea.FindControl<UIControl_Container>("rewards_contents", true).Add(itemControl);
                        // Update is called before the draw call is looked up, so that its game
                        // object can be scaled right away.
                        itemControl.Update();
                        itemControl.FindControl<UIControl_DrawCall>("button_drawcall", true).GetGameObject().transform.localScale = Vector3.zero;

                        timer = 0;
                        state = AnimState.ScrollingItem;
                        break;
                    }
                case AnimState.ScrollingItem:
                    {
                        //Item scroll animation
                        Vector2 position = DEMath.SInterpolate(startPosition, targetPosition, DEMath.Clamp01(timer / (1f / 2f)));
                        itemControl.MakeInfoUnique().offset = position.x + "%ss," + position.y + "%ss";
                        itemControl.Realign();

                        float scale = DEMath.Clamp01(timer / (1 / 2f));
                        itemControl.FindControl<UIControl_DrawCall>("button_drawcall", true).GetGameObject().transform.localScale = new Vector3(scale, scale, scale);

                        if (timer > (1f / 2f))
                        {
                            // The safe fades out once the item has reached full size.
                            safe.AddHandler<UIHandler_FadeOutSubtreeAndDie>();

                            timer = 0;
                            state = AnimState.Wait;

                            // The shine control's id ends in the rarity as a number, so each
                            // rarity picks its own shine definition.
                            itemControl.Add(UISystem.CreateControl("rewards_shine_" + (int)awardedItem.rarity));
                        }
                        break;
                    }
                case AnimState.Wait:
                    if (timer > 1f)
                    {
                        timer = 0;
                        state = AnimState.WaitForContinueButtonPressed;
                    }
                    break;
                case AnimState.WaitForContinueButtonPressed:
                    {
                        // The button is created only while no control has this id, so the check
                        // keeps it from being added every frame. The state then stays here until
                        // the button's callback moves it on.
                        string buttonId = "continue_button";
                        // return back to the previous screen.
                        if (Game.uiSafeArea.FindControl<UIControl_Container>(buttonId, true) == null)
                        {
                            var continueButton = new UIControl_Button();
                            continueButton.SetInfo(new UIControlInfo());
                            continueButton.info.id = buttonId;

                            continueButton.AddHandler(null, (ccw) =>
                            {
                                timer = 0;
                                state = AnimState.FadeEverythingOff;
                                continueButton.AddHandler<UIHandler_FadeOutSubtreeAndDie>();
                            });

                            Game.uiSafeArea.FindControl<UIControl_Container>("rewards_contents", true).Add(continueButton);
                            // Tapping the revealed item opens its info popup.
                            itemControl.FindControl<UIControl_Button>(true).AddHandler(null, (ccw) =>
                            {
                                PopupWindow_ItemInfo.Display(awardedItem, PopupWindow_ItemInfo.DisplayMode.Info);
                            });
                        }
                        break;
                    }
                case AnimState.FadeEverythingOff:
                    {
                        UIControl_Container contents = Game.uiSafeArea.FindControl<UIControl_Container>("rewards_contents", true);
                        if (contents != null)
                        {
                            // The shine handlers are removed from the item before the whole
                            // contents fade out.
                            itemControl.RemoveHandlersOfTypeRecursively<UIHandler_AlphaShine>();
                            contents.AddHandler<UIHandler_FadeOutSubtreeAndDie>();
                        }

                        timer = 0;
                        state = AnimState.Done;
                        break;
                    }
                case AnimState.Done:
                    // After one more timer-second of fading, a fresh "rewards_contents" is added
                    // and the callback returns false.
                    if (timer > 1f)
                    {
                        ResetScreen();
                        return false;
                    }
                    break;
                default:
                    break;
            }

            return true;
        });
    }

    /// <summary>
    /// Adds a newly created "rewards_contents" under "rewards_screen", if that screen exists.
    /// </summary>
    private void ResetScreen()
    {
        Priralin.UIControl_Container rewardsScreenContainer = Game.uiSafeArea.FindControl<Priralin.UIControl_Container>("rewards_screen", true);
        if (rewardsScreenContainer != null)
        {
            UIControl rewardsContents = UISystem.CreateControl("rewards_contents");
            rewardsScreenContainer.Add(rewardsContents);
        }
    }

    
    /* Only one safe can be open at any time */
    UIControl_Container FadeOutOtherControlsAndGetThisSafe()
    {
        // Walks the whole safe area and starts the disband animation on every animated band it
        // finds.
        Game.uiSafeArea.Accept((cw, depth) =>
            {
                UIHandler_RewardsAnimatedBand animatedBand = cw != null ? cw.GetFirstHandlerOfType<UIHandler_RewardsAnimatedBand>() : null;
                if (animatedBand != null)
                {
                    animatedBand.StartDisbandAnim();
                }

                return VisitResult.Continue;
            });


        //Locate this safe....
        UIControl_Container safe = null;

        UIControl_Container rewardsScreenContainer = Game.uiSafeArea.FindControl<UIControl_Container>("rewards_screen", true);
        // Every other safe and every key control under the rewards screen fades out. The control
        // that carries this handler is kept and returned, and the result is null if it isn't
        // found.
        rewardsScreenContainer.Accept((cw, depth) =>
            {
                UIHandler_RewardSafe rewardSafe = cw.GetFirstHandlerOfType<UIHandler_RewardSafe>();
                if (rewardSafe != null)
                {
                    //Is this a different safe? Kill it too then
                    if (rewardSafe != this)
                    {
                        cw.AddHandler<UIHandler_FadeOutSubtreeAndDie>();
                    }
                    else
                    {
                        safe = cw as UIControl_Container;
                    }

                    return VisitResult.Continue;
                }

                UIHandler_SafeKey safeKey = cw.GetFirstHandlerOfType<UIHandler_SafeKey>();
                if (safeKey != null)
                {
                    //Buttons
                    cw.AddHandler<UIHandler_FadeOutSubtreeAndDie>();
                    return VisitResult.Continue;
                }

                return VisitResult.Continue;
            });


        // Each of the three key panels fades only if it exists.
        FadeOutButtonGroup("key_iron_buttonpanel");
        FadeOutButtonGroup("key_silver_buttonpanel");
        FadeOutButtonGroup("key_gold_buttonpanel");

        var closeButton = rewardsScreenContainer.FindControl<UIControl_Container>("closeButtonDrawCall", true);
        closeButton.AddHandler<UIHandler_FadeOutSubtreeAndDie>();

        return safe;
    }

    /// <summary>
    /// A group id that isn't found is skipped.
    /// </summary>
    private static void FadeOutButtonGroup(string groupId)
    {
        //Fade out buttons
        UIControl_Container iron = Game.uiSafeArea.FindControl<UIControl_Container>(groupId, true);
        if (iron != null) iron.AddHandler<UIHandler_FadeOutSubtreeAndDie>();
    }

    /// <summary>
    /// Parses an offset such as "12%ss,-5%ss" into (12, -5). A part that fails to parse becomes 0.
    /// </summary>
    Vector2 GetStartPosition(UIControl_Container safe)
    {
        string[] splits = safe.info.offset.Split(',');

        float.TryParse(splits[0].Replace("%ss", string.Empty), out float tx);
        float.TryParse(splits[1].Replace("%ss", string.Empty), out float ty);

        return new Vector2(tx, ty);
    }


    /// <summary>
    /// Always returns true. It keeps calling Init until a draw call has been found.
    /// </summary>
    public override bool Update()
    {
        if (drawCall == null) Init();

        return true;
    }
}

/*
 * Lets the player pick one of three city-planner layouts, then edit it, copy it over another slot,
 * or apply it to the home town. Layouts, thumbnails and usability flags live in static three-slot
 * arrays that persist across activations and are shared with other screens through the static
 * accessors. Update fills these arrays lazily. It keeps at most one layout request in flight,
 * always for the lowest missing slot, and runs at most one ThumbnailCreator, for the first slot
 * that has data but no picture. Evaluate handlers on the buttons recompute their enabled state.
 * Copy mode, kept in UIGroupState, turns a card tap from "select" into "choose destination".
 */
using UnityEngine;
using Priralin;
using System;

public class GameScreen_CityPlannerSelector : GameScreen
{
    private DEServerRequest currentMapRequest;
    private UIControl_Container container;
    private ThumbnailCreator creator;
    /// <summary>
    /// Slots 0..2; a null entry means that slot has not been received from the server, which is
    /// exactly what Update checks to pick the next request.
    /// </summary>
    private static DEObjectData[] layouts = new DEObjectData[3];
    /// <summary>
    /// Cached IsLayoutReadyToBeUsed result per slot, refreshed on activation, on each received
    /// layout and after a copy, so the Use button's evaluate handler avoids rebuilding a game
    /// state.
    /// </summary>
    private static bool[] canLayoutBeUsed = new bool[3];
    /// <summary>
    /// A null entry means no picture yet; Update starts a ThumbnailCreator for the first slot whose
    /// layout is set but whose thumbnail is null.
    /// </summary>
    private static Texture2D[] thumbnails = new Texture2D[3];

    /// <summary>
    /// Fresh arrays make every slot look unfetched and unrendered, so the next Updates on this
    /// screen request and render all three again.
    /// </summary>
    public static void ResetLayouts()
    {
        layouts = new DEObjectData[3];

        thumbnails = new Texture2D[3];

        canLayoutBeUsed = new bool[3];
    }

    public static void SetThumbNail(int index, Texture2D thumbnail)
    {
        thumbnails[index] = thumbnail;
    }

    public static Texture2D GetThumbNail(int index)
    {
        return thumbnails[index];
    }

    /// <summary>
    /// Order matters: the container must exist before Setup and the handlers use it, and
    /// SetCopyMode(false) comes last to clear any copy mode left in the static UIGroupState and to
    /// restore the Use/Edit buttons and card buttons.
    /// </summary>
    public override void OnActivate()
    {
        base.OnActivate();

        PopupWindows.CloseAllPopUpWindows();

        container = UISystem.CreateControl<UIControl_Container>("city_planner_selector");
        Setup(container);

        Game.uiSafeArea.Add(container);

        UIHandler_CityPlannerLayoutSelector.UpdateCardColors(container.FindControl<UIControl_Container>("card_0", recursive: true));

        Analytics.LogScreen("cityPlannerSelector");

        SetupButtonsHandlers();

        // Layouts may already be cached from an earlier visit, so usability is recomputed against
        // the current Game.lastKnownHomeTown.
        for (int i = 0; i < 3; i++)
        {
            canLayoutBeUsed[i] = IsLayoutReadyToBeUsed(i);
        }

        SetCopyMode(false);
    }

    private void Setup(UIControl_Container container)
    {
        // Top row
        container.FindControl<UIControl_Container>("sps_close_button", recursive: true)
            .FindControl<UIControl_Button>(recursive: true)
            .AddHandler(onClick: _ =>
            {
                GoHome();
            });
        // Block touches
        container.MakeInfoUnique().interactionPriority = 40;
    }

    /// <summary>
    /// Edit needs normal mode, a selection and a received layout, even an empty one. Copy needs a
    /// selected non-empty layout and stays enabled in copy mode, where it acts as Cancel. Use also
    /// needs normal mode and canLayoutBeUsed for the selection.
    /// </summary>
    private void SetupButtonsHandlers()
    {
        // Update button enabled states
        // Edit button
        container.FindControl<UIControl_Container>("button_edit", recursive: true)
            .AddHandler(evaluate: owner =>
            {
                // With nothing selected the index is below zero (for example -1), and &&
                // short-circuits before GetLayout, so no negative array index is read.
                SetButtonEnabled(
                    owner: owner,
                    enabledTarget: !UIGroupState.layoutEditorSelectorCopyMode
                                && UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex >= 0
                                && GetLayout(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex) != null
                              );
                return true;
            });
        container.FindControl<UIControl_Container>("button_edit", recursive: true)
            .FindControl<UIControl_Button>(recursive: true)
            .AddHandler(onClick: owner =>
            {
                if (!UIGroupState.layoutEditorSelectorCopyMode)
                {
                    Game.ActivateScreen(GameScreenId.Town_CityPlanner);
                }
            });
        // Copy button
        container.FindControl<UIControl_Container>("button_copy", recursive: true)
            .AddHandler(evaluate: owner =>
            {
                SetButtonEnabled(
                    owner: owner,
                    enabledTarget: UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex >= 0
                                && GetLayout(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex) != null
                                && !IsLayoutEmpty(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex)
                              );
                return true;
            });
        container.FindControl<UIControl_Container>("button_copy", recursive: true)
            .FindControl<UIControl_Button>(recursive: true)
            .AddHandler(onClick: owner =>
            {
                // The same button toggles both ways because SetCopyMode relabels it "cancel" while
                // copy mode is on.
                SetCopyMode(!UIGroupState.layoutEditorSelectorCopyMode);
            });
        // Use button
        container.FindControl<UIControl_Container>("button_use", recursive: true)
            .AddHandler(evaluate: owner =>
            {
                SetButtonEnabled(
                    owner: owner,
                    enabledTarget: !UIGroupState.layoutEditorSelectorCopyMode
                                && UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex >= 0
                                && GetLayout(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex) != null
                                && !IsLayoutEmpty(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex)
                                && canLayoutBeUsed[UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex]
                              );
                return true;
            });
        container.FindControl<UIControl_Container>("button_use", recursive: true)
            .FindControl<UIControl_Button>(recursive: true)
            .AddHandler(onClick: owner =>
            {
                if (!UIGroupState.layoutEditorSelectorCopyMode)
                {
                    // The selected index is read when Yes is clicked, not when the popup opens.
                    PopupWindows.DisplayConfirmPopUpWithTwoOptions(
                        titleText: UIText.Get("confirm"),
                        bodyText: UIText.Get("confirm_use_layout"),
                        onYesButtonClicked: () => GameScreen_Town_Home.GoTo_UsingCityPlannerLayoutIndex(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex)
                    );
                }
            });
        // UISL links in layout cards
        for (int i = 0; i < 3; i++)
        {
            // A fresh local per iteration; capturing i in a for loop would make every handler see
            // its final value, 3.
            int destinationIndex = i;

            UIControl_Container layoutSelectorCard = container.FindControl<UIControl_Container>("card_" + i, recursive: true);
            // Titles are 1-based: slot 0 shows "city_number" with "1".
            layoutSelectorCard.FindControl<UIControl_Label>("text_title", recursive: true).text
                = UIText.Get("city_number", (i + 1).ToString());

            layoutSelectorCard.FindControl<UIControl_DrawCall>("thumbnailDrawCall", recursive: true)
                .AddHandler(evaluate: owner =>
                {
                    // The texture is assigned only when it differs, and the child sprite is
                    // visible only while a thumbnail exists for the slot.
                    if (thumbnails[destinationIndex] != null && ((UIControl_DrawCall)owner).uniqueMaterial.mainTexture != thumbnails[destinationIndex])
                    {
                        ((UIControl_DrawCall)owner).uniqueMaterial.mainTexture = thumbnails[destinationIndex];
                    }
                    ((UIControl_Container)owner).FindControl<UIControl_Sprite>(recursive: true).visible = thumbnails[destinationIndex] != null;

                    return true;
                });

            layoutSelectorCard.FindControl<UIControl_Button>(recursive: true)
                .AddHandler(onClick: o =>
                {
                    // In normal mode a tap selects this slot; in copy mode the selected slot stays
                    // the source and the tapped one is the destination.
                    if (!UIGroupState.layoutEditorSelectorCopyMode)
                    {
                        UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex = destinationIndex;
                        UIHandler_CityPlannerLayoutSelector.UpdateCardColors(layoutSelectorCard);
                    }
                    else
                    {
                        // The server is told first, then the screen copies locally without
                        // waiting, since no response callback is set. Example: with slot 0
                        // selected and card 2 tapped, layouts[2] gets layouts[0].GetCopy(),
                        // thumbnails[2] refers to the same Texture2D as thumbnails[0], and the
                        // selection moves to 2.
                        Action copyAction = delegate
                        {
                            // Send info to server
                            DEServerRequest request = new DEServerRequest();
                            request.SetString("action", "cityplanner_copy");
                            request.SetInt("sourceIndex", UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex);
                            request.SetInt("destinationIndex", destinationIndex);
                            Game.serverConnection.Enqueue(request);
                            // Copy on screen
                            layouts[destinationIndex] = layouts[UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex].GetCopy();
                            thumbnails[destinationIndex] = thumbnails[UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex];
                            // Cleanup
                            SetCopyMode(false);
                            UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex = destinationIndex;
                            UIHandler_CityPlannerLayoutSelector.UpdateCardColors(container.FindControl<UIControl_Container>("card_0", recursive: true));
                            // Only the destination's flag changes, since the source's layout did
                            // not.
                            canLayoutBeUsed[UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex] = IsLayoutReadyToBeUsed(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex);
                        };

                        // Overwriting a slot that holds objects needs confirmation. Arrows are
                        // hidden while the popup is up, and Cancel brings them back without
                        // leaving copy mode.
                        if (!IsLayoutEmpty(destinationIndex)) // Ask permission first
                        {
                            DisableCopyArrows();
                            PopupWindows.DisplayConfirmPopUpWithTwoOptions(
                                titleText: UIText.Get("confirm"),
                                bodyText: UIText.Get("confirm_copy_over"),
                                onYesButtonClicked: () => copyAction(),
                                onCancelDelegate: () => EnableCopyArrows()
                            );
                        }
                        else
                        {
                            copyAction();
                        }
                    }
                });
        }
    }

    /// <summary>
    /// Copy mode hides and disables Use and Edit, relabels Copy as Cancel on red, and marks
    /// possible destinations with arrows; leaving reverses all of this.
    /// </summary>
    private void SetCopyMode(bool copyMode)
    {
        UIGroupState.layoutEditorSelectorCopyMode = copyMode;
        container.FindControl<UIControl_Container>("button_use", recursive: true).visible = !copyMode;
        container.FindControl<UIControl_Container>("button_use", recursive: true).FindControl<UIControl_Button>(recursive: true).enabled = !copyMode;
        container.FindControl<UIControl_Container>("button_edit", recursive: true).visible = !copyMode;
        container.FindControl<UIControl_Container>("button_edit", recursive: true).FindControl<UIControl_Button>(recursive: true).enabled = !copyMode;
        // Update copy button
        container.FindControl<UIControl_Container>("button_copy", recursive: true).SetTextInChildLabels(copyMode ? UIText.Get("cancel") : UIText.Get("copy"));
        container.FindControl<UIControl_Container>("button_copy", recursive: true).FindControl<UIControl_Sprite>("button_background", recursive: true).MakeInfoUnique().SetColor(copyMode ? Color.red : UIColor.green);
        // Update copy arrows
        if (copyMode)
        {
            EnableCopyArrows();
        }
        else
        {
            DisableCopyArrows();
        }
    }

    /// <summary>
    /// The source card's button is disabled so it cannot be its own destination, and every other
    /// card gets a down-arrow indicator.
    /// </summary>
    private void EnableCopyArrows()
    {
        for (int i = 0; i < 3; i++)
        {
            var cityCardContainer = container.FindControl<UIControl_Container>("card_" + i, recursive: true);
            if (i == UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex) // Copying to itself is a lame action
            {
                cityCardContainer.FindControl<UIControl_Button>(recursive: true).enabled = false;
            }
            else
            {
                IntroEvent.IndicateButton("card_" + i, "tutorialArrow_Down", 0);
            }
        }
    }

    /// <summary>
    /// Acts on all three cards whatever their current state, so it also undoes the source-card lock
    /// from EnableCopyArrows.
    /// </summary>
    private void DisableCopyArrows()
    {
        for (int i = 0; i < 3; i++)
        {
            var cityCardContainer = container.FindControl<UIControl_Container>("card_" + i, recursive: true);
            cityCardContainer.FindControl<UIControl_Button>(recursive: true).enabled = true;
            IntroEvent.StopIndicatingButton("card_" + i, "tutorialArrow_Down", 0, false);
        }
    }

    /// <summary>
    /// Changes happen only on a transition, so the recolour (green when enabled, gray when
    /// disabled) and container.Realign run once per change rather than on every evaluation.
    /// </summary>
    private void SetButtonEnabled(UIControl owner, bool enabledTarget)
    {
        var button = (owner as UIControl_Container).FindControl<UIControl_Button>(recursive: true);
        if (enabledTarget && !button.enabled)
        {
            button.enabled = true;
            (owner as UIControl_Container).FindControl<UIControl_Sprite>("button_background", recursive: true).MakeInfoUnique().SetColor(Color.green);
            container.Realign();
        }
        else if (!enabledTarget && button.enabled)
        {
            button.enabled = false;
            (owner as UIControl_Container).FindControl<UIControl_Sprite>("button_background", recursive: true).MakeInfoUnique().SetColor(Color.gray);
            container.Realign();
        }
    }

    /// <summary>
    /// Stops any thumbnail render in progress so its Map and game state do not outlive the screen;
    /// the static layout arrays are kept for the next visit.
    /// </summary>
    public override void OnDeactivate()
    {
        if (container != null)
        {
            container.RemoveFromTree();
            container = null;
        }
        if (creator != null)
        {
            creator.Shutdown();
            creator = null;
        }
        base.OnDeactivate();
    }

    public void GoHome()
    {
        // Clears the static copy-mode flag so it is not left set for later screens.
        if (UIGroupState.layoutEditorSelectorCopyMode)
        {
            SetCopyMode(false);
        }
        GameScreen_Town_Home.GoTo();
    }

    public override void Update()
    {
        base.Update();

        // Back first cancels copy mode; only a second press leaves the screen.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Back button
            AudioManager.Play("ui_button_click");
            if (UIGroupState.layoutEditorSelectorCopyMode)
            {
                SetCopyMode(false);
            }
            else
            {
                GoHome();
            }
        }

        // Example: with slots 0 and 2 missing, slot 0 is requested, and only after its response
        // clears currentMapRequest is slot 2 requested. A slot whose response never fills it is
        // asked for again.
        if (currentMapRequest == null)
        {
            for (int i = 0; i < layouts.Length; i++)
            {
                if (layouts[i] == null)
                {
                    currentMapRequest = new DEServerRequest();
                    currentMapRequest.SetString("action", "retrieve_city_layout");
                    currentMapRequest.SetInt("index", i);
                    currentMapRequest.SetResponseCallback(ReceiveCityLayout);
                    Game.serverConnection.Enqueue(currentMapRequest);
                    break;
                }
            }
        }

        // Thumbnails are built one at a time, each over several Update calls, and the creator is
        // dropped once isDone reports true.
        if (creator == null)
        {
            for (int i = 0; i < layouts.Length; i++)
            {
                if (layouts[i] != null && thumbnails[i] == null)
                {
                    creator = new ThumbnailCreator(i);
                    break;
                }
            }
        }
        else
        {
            creator.Update();
            if (creator.isDone)
            {
                creator = null;
            }
        }
    }

    /// <summary>
    /// The response carries the slot under "index" and the layout under "data". A null response
    /// still clears currentMapRequest, so fetching continues on the next Update.
    /// </summary>
    private void ReceiveCityLayout(DEObjectData data)
    {
        if (data != null)
        {
            int index = data.GetInt("index");
            layouts[index] = data.GetData("data");
            canLayoutBeUsed[index] = IsLayoutReadyToBeUsed(index);
        }
        currentMapRequest = null;
    }

    /// <summary>
    /// Stores only the data; the slot's thumbnail and canLayoutBeUsed flag are left as they are.
    /// </summary>
    public static void SaveLayout(int index, DEObjectData layout)
    {
        layouts[index] = layout;
    }

    public static DEObjectData GetLayout(int index)
    {
        return layouts[index];
    }

    public static bool IsLayoutEmpty(int index)
    {
        // A received layout without an "object0" key also counts as empty, which disables Copy and
        // Use for it but not Edit.
        return layouts[index] == null || !layouts[index].ContainsKey(key: "object0");
    }

    /// <summary>
    /// Builds a full DEGameState from the slot data and tests it against the last known home town;
    /// a missing layout is never usable.
    /// </summary>
    private bool IsLayoutReadyToBeUsed(int layoutIndex)
    {
        DEObjectData layoutData = layouts[layoutIndex];
        if (layoutData == null)
        {
            return false;
        }

        DEGameState layout = DEGameState.FromData(layoutData);
        return layout.IsValidAlternativeRepresentationOf(Game.lastKnownHomeTown);
    }

    /// <summary>
    /// Renders one slot into thumbnails[layoutIndex]: the constructor builds a Map and game state,
    /// and the second Update captures the image and shuts down, after which isDone is true.
    /// </summary>
    public class ThumbnailCreator
    {
        private int updateCount = 0;
        private DEGameState gameState;
        private int layoutIndex = -1;

        /// <summary>
        /// If the slot has no data, gameState stays null, so isDone is already true and the
        /// selector drops this creator after a single Update, before any capture.
        /// </summary>
        public ThumbnailCreator(int layoutIndex)
        {
            this.layoutIndex = layoutIndex;

            DEObjectData data = GameScreen_CityPlannerSelector.layouts[layoutIndex];
            if (data == null)
            {
                DEDebug.LogError("Invalid data");
                return;
            }

            DebugRender.Reset();
            RenderObject_Road.Reset();

            Map.Create();
            gameState = DEGameState.FromData(data);

            gameState.RemoveAllRemovables();
            gameState.ImportObjectStatesFrom(Game.lastKnownHomeTown);
        }

        public void Update()
        {
            updateCount++;
            if (gameState != null)
            {
                gameState.Update();
                RenderObjectManager.Update();
            }

            // The capture happens on the second call, after the game state and render objects have
            // been updated twice.
            if (updateCount == 2)
            {
                Texture2D tex = CaptureScreenshotOfWorld();
                GameScreen_CityPlannerSelector.thumbnails[layoutIndex] = tex;
                // Shutdown nulls gameState, which makes isDone true.
                Shutdown();

                // This is done to clear all RenderTextures that Phase.Render isn't deleting
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }
        }

        public bool isDone
        {
            get
            {
                return gameState == null;
            }
        }

        public void Shutdown()
        {
            if (gameState != null)
            {
                gameState.Shutdown();
                gameState = null;
            }
            RenderObjectManager.Update();

            Map.Destroy();
        }

        /// <summary>
        /// Renders the world once through a camera prefab and reads pixels inside postRenderAction.
        /// tex stays null unless the ThumbnailCamera component invokes that action before this
        /// method returns.
        /// </summary>
        public static Texture2D CaptureScreenshotOfWorld()
        {
            GameObject thumbnailCamera = UnityEngine.Object.Instantiate(Resources.Load("Other/ThumbnailCamera")) as GameObject;
            Texture2D tex = null;
            thumbnailCamera.GetComponent<ThumbnailCamera>().postRenderAction = delegate
            {
                tex = new Texture2D(thumbnailCamera.GetComponent<Camera>().targetTexture.width, thumbnailCamera.GetComponent<Camera>().targetTexture.height);
                tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
                tex.Apply();

                // Round-trips through JPG at quality 100 into an RGBA32 texture without mipmaps;
                // the edge darkening works on this second texture.
                byte[] bytes = tex.EncodeToJPG(100);
                tex = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false);
                tex.LoadImage(bytes);

                // Smoothen out the edges
                float voidPaddingSize = (float)tex.height * 0.25f;
                for (float h = 0; h < tex.height; h++)
                {
                    for (float w = 0; w < tex.width; w++)
                    {
                        // Get how far in the edge the pixel is
                        float inness = 1f;
                        // In corners both factors multiply, so darkening is strongest there.
                        if (w < voidPaddingSize)
                            inness *= w / voidPaddingSize;
                        if (h < voidPaddingSize)
                            inness *= h / voidPaddingSize;
                        if (h > tex.height - voidPaddingSize)
                            inness *= (tex.height - h) / voidPaddingSize;
                        if (w > tex.width - voidPaddingSize)
                            inness *= (tex.width - w) / voidPaddingSize;

                        if (inness < 1f)
                        {
                            inness = (float)System.Math.Sqrt(inness);
                            Color color = tex.GetPixel((int)w, (int)h);
                            color = color * new Color(inness, inness, inness, 1f);
                            tex.SetPixel((int)w, (int)h, color);
                        }
                    }
                }
                tex.Apply();
            };
            // ReadPixels reads from the active RenderTexture, so the camera's target is made
            // active for the render and the previous one restored afterward.
            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = thumbnailCamera.GetComponent<Camera>().targetTexture;
            thumbnailCamera.GetComponent<Camera>().Render();
            RenderTexture.active = prev;

            UnityEngine.Object.Destroy(thumbnailCamera);

            return tex;
        }
    }
}

/*
 * Shows the cash and bad-blue meters for the town screen and refreshes them every third Update.
 * Displayed amounts ease toward the world's totals, or in battle mode toward the totals available
 * for loot. Cached underscore fields hold what was last shown, so the panel is redrawn only on
 * change, while _a and _b record what each meter actually displays. GetValues exposes these cached
 * amounts along with the recorded starting amounts.
 */
using UnityEngine;

using Priralin;

public class UIGroup_ResourceMeters : UIGroup
{
    protected UIControl_Container container;
    /// <summary>
    /// A value of -1 marks nothing shown yet, so the first refresh differs from any non-negative
    /// amount.
    /// </summary>
    int _maxCash = -1;
    int _cash = -1;
    int _maxBlue = -1;
    int _blue = -1;
    int _gold = -1;
    int _maxA;
    int _maxB;
    int _a;
    int _b;
    /// <summary>
    /// Starts huge so the first Update refreshes at once. After that the counter cycles 0, 1, 2 and
    /// refreshes on 2, which is every third Update.
    /// </summary>
    int staggerUpdate = 100000000;

    int _startingCash = -1;
    int _startingBlue = -1;

    public UIGroup_ResourceMeters()
    {
    }

    /// <summary>
    /// Always returns true; it reports the eased amounts currently shown, not the world's exact
    /// totals.
    /// </summary>
    public bool GetValues(out int cash, out int badBlue,
        out int startingCash, out int startingBlue,
        out int maxCashStorage, out int maxBlueStorage)
    {
        cash = _cash;
        badBlue = _blue;
        startingCash = _startingCash;
        startingBlue = _startingBlue;
        maxCashStorage = _maxCash;
        maxBlueStorage = _maxBlue;
        return true;
    }

    public override void Shutdown()
    {
        if (container != null)
        {
            container.RemoveFromTree();
            container = null;
        }
    }

    public override bool IsVisible()
    {
        return (container != null);
    }

    public override bool ShouldBeVisible()
    {
        return (!UIGroupState.fullScreenWindowOpen) && (!UIGroupState.missionsScreen);
    }

    public override void Hide()
    {
        if (container != null)
        {
            UIGroup.FadeOutAndDie(container);
            container = null;
        }
    }

    public override void Show()
    {
        if (container != null)
        {
            return;
        }

        container = UISystem.CreateControl<UIControl_Container>("resourceMeters");

        // The cast assumes the current screen is a GameScreen_Town.
        DEGameState world = (Game.currentScreen as GameScreen_Town).world;
        // The bad-blue meter and its spacer are dropped when the world has neither a lab nor a
        // warehouse.
        if ((world != null) && (world.RetrieveFirst<DEObject_Lab>() == null) && (world.RetrieveFirst<DEObject_Warehouse>() == null) &&
            (container.FindControl<UIControl>("badbluemeter", true) != null))
        {
            container.FindControl<UIControl>("badbluemeter", true).RemoveFromTree();
            container.FindControl<UIControl>("badbluespacer", true).RemoveFromTree();
        }

        Game.uiSafeArea.Add(container);

        // The operational-percentage panel is hidden, and its crown icon is removed unless the
        // world is a showdown raid.
        if (container.FindControl<UIControl_Container>("percentageOperational", true) != null)
        {
            container.FindControl<UIControl_Container>("percentageOperational", true).visible = false;
        }

        if ((world != null) && (!world.isShowdownRaid) &&
            (container != null) &&
            (container.FindControl<UIControl_Container>("percentageOperational", true) != null) &&
            (container.FindControl<UIControl_Container>("percentageOperational", true).FindControl<UIControl_Sprite>("icon_crown", true) != null))
        {
            container.FindControl<UIControl_Container>("percentageOperational", true).FindControl<UIControl_Sprite>("icon_crown", true).RemoveFromTree();
        }

        // The first fill is instant. Decrementing _gold and resetting the starting and meter
        // fields to -1 then makes the next Update see a change, redraw both meters and record
        // fresh starting amounts.
        UpdatePanel(false);
        //Make sure values update after showing this panel.
        _gold--;
        _startingCash = _startingBlue = _maxA = _maxB = _a = _b = -1;
    }

    public override void Update()
    {
        base.Update();
        if (staggerUpdate++ > 1)
        {
            UpdatePanel(true);
            staggerUpdate = 0;
        }
    }

    private void UpdatePanel(bool animate)
    {
        DEGameState world = (Game.currentScreen as GameScreen_Town).world;

        if (world != null)
        {
            int cash; int cashCapacity; int blue; int blueCapacity;

            if (!world.battleMode)
            {
                world.CalcTotalCurrency(DECurrencyType.Cash, out cash, out cashCapacity);

                world.CalcTotalCurrency(DECurrencyType.BadBlue, out blue, out blueCapacity);
            }
            else
            {
                world.CalcTotalCurrencyAvailableForLoot(DECurrencyType.Cash, out cash, out cashCapacity);
                world.CalcTotalCurrencyAvailableForLoot(DECurrencyType.BadBlue, out blue, out blueCapacity);
            }

            // A refresh happens when any cached amount, or what a meter last showed, differs from
            // the current totals.
            if (_maxCash != cashCapacity ||
                _cash != cash ||
                _blue != blue ||
                _maxBlue != blueCapacity ||
                _gold != world.gold ||
                _a != cash ||
                _b != blue)
            {
                // When a shown amount exceeds its starting amount, both starting amounts and shown
                // amounts jump to the current totals without easing. Right after Show, the -1
                // starting values make this true.
                if (_startingBlue < _blue || _startingCash < _cash)
                {
                    _startingBlue = blue;
                    _startingCash = cash;
                    _blue = blue;
                    _cash = cash;
                }

                // Each value moves one AnimInterp step per refresh, so a large jump takes several
                // refreshes to settle.
                _maxCash = AnimInterp(_maxCash, cashCapacity, animate);
                _cash = AnimInterp(_cash, cash, animate);
                _maxBlue = AnimInterp(_maxBlue, blueCapacity, animate);
                _blue = AnimInterp(_blue, blue, animate);
                _gold = AnimInterp(_gold, world.gold, animate);

                UpdatePanel(_maxCash, _cash, _maxBlue, _blue, _gold);
            }
        }
    }

    /// <summary>
    /// Redraws a meter only when its value or maximum differs from what it last drew. _a or _b is
    /// stored only when the meter control exists, so a missing meter is retried on each refresh.
    /// </summary>
    void UpdatePanel(int maxA, int a, int maxB, int b, int p)
    {
        if (container == null)
            return;

        if (_a != a || _maxA != maxA)
        {
            // A zero or negative maximum gives a fill fraction of 0 instead of dividing by zero.
            if (SetMeterPercentageValueAndColor(container.FindControl<UIControl_Container>("meterA", true), a, maxA,
                maxA <= 0 ? 0 : DEMath.Clamp01((float)a / maxA), UIColor.green * 0.85f))
            {
                _a = a;
            }

            SetMaxValue(container.FindControl<UIControl_Label>("maxCash", true), maxA);

            _maxA = maxA;
        }

        if (_b != b || _maxB != maxB)
        {
            if (SetMeterPercentageValueAndColor(container.FindControl<UIControl_Container>("meterB", true), b, maxB,
                maxB <= 0 ? 0 : DEMath.Clamp01((float)b / maxB), Color.cyan * 0.85f))
            {
                _b = b;
            }

            SetMaxValue(container.FindControl<UIControl_Label>("maxBadBlue", true), maxB);

            _maxB = maxB;
        }
    }

    /// <summary>
    /// Maps the fraction into the range 12% to 100% so an empty meter still shows a sliver. For
    /// example, 0 gives width "12%", and 0.5 gives 0.12 + 0.88 * 0.5 = 0.56, so "56%". Returns
    /// false only when the meter is null.
    /// </summary>
    public static bool SetMeterPercentageValueAndColor(UIControl_Container meter, int val, int maxVal, float percentage, Color color)
    {
        if (meter != null)
        {
            // Let the meter have a sliver peep back
            const float minPercentage = 0.12F;

            percentage = minPercentage + (1.0f - minPercentage) * DEMath.Clamp01(percentage);

            UIControl_NineSlice fill = meter.FindControl<UIControl_NineSlice>("fill", true);
            fill.MakeInfoUnique();
            fill.info.width = ((int)(percentage * 100)).ToString() + "%";
            fill.info.SetColor(color);

            meter.FindControl<UIControl_Label>("meterText", true).text = UIText.FormatNumber(val);
            meter.Realign();
            meter.DrawCallChanged();

            return true;
        }
        return false;
    }

    private static void SetMaxValue(UIControl_Label labelControl, int value)
    {
        if (labelControl != null)
        {
            labelControl.text = UIText.Get("max_value") + " " + UIText.FormatNumber(value);
        }
    }

    /// <summary>
    /// Steps a toward b by a tenth of the gap, at least 10 per step, without overshooting. For
    /// example, 0 to 1000 gives 100. 990 to 1000 gives a tenth of 1, raised to 10, landing exactly
    /// on 1000. 995 to 1000 would pass 1000, so it returns 1000. Without animate it jumps straight
    /// to b.
    /// </summary>
    public static int AnimInterp(int a, int b, bool animate)
    {
        if (!animate)
        {
            return b;
        }

        if (a == b) { return b; }

        int dist = (b - a) / 10;
        if (Mathf.Abs(dist) < 10)
        {
            if (b < a)
            {
                dist = -10;
                if (a + dist < b) { return b; }
            }
            else
            {
                dist = 10;
                if (a + dist > b) { return b; }
            }
        }

        return a + dist;
    }

}

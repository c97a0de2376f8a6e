/*
 * Tests for screens, menus and the town's upgrade rules, run by stepping the engine and the UI
 * tree one frame at a time while feeding simulated keys and mouse input through the static Input
 * setters. A static constructor registers two small UI templates once. The text-field and pop-up
 * menu tests build controls from those templates and read back what the handlers changed. The
 * upgrade tests build a town from data, send it messages, and check the bank, the builder and the
 * structure's level. The finish-now test temporarily swaps the static send function and restores
 * it in a finally block, so later tests see the previous one.
 */
using System;
using Priralin;
using UnityEngine;
using Xunit;

// Screens, menus and handlers: typing into a text field, the player-option pop-up menu, and the rules the structure
// panel's upgrade and finish-now buttons rest on (what their handlers charge, as the town processes their messages).
public class ScreenTests
{
    /// <summary>
    /// screentest_text_entry is a container carrying UIHandler_TextInput, with a nested textToSend
    /// container whose label shows the typed text. textButton is a full-size button with a
    /// background sprite and a caption label, the same button-and-label shape the menu test
    /// searches for.
    /// </summary>
    const string Xml =
        "<ui><controls>" +
        "<container id=\"screentest_text_entry\" align=\"top left\" size=\"200,100\" handlers=\"UIHandler_TextInput\">" +
        "<container id=\"textToSend\" size=\"100%,50%\"><label id=\"typed\" text=\"\"/></container>" +
        "</container>" +
        "<container id=\"textButton\" size=\"100,40\">" +
        "<button id=\"inner\" align=\"top left\" size=\"100%,100%\"><sprite id=\"button_background\"/><label id=\"caption\"/></button>" +
        "</container>" +
        "</controls></ui>";

    static ScreenTests()
    {
        // Runs once, before the first test of the class; if registration fails, the type
        // initializer throws and every test in the class fails.
        Assert.True(UISystem.RegisterConfigFromXMLText(Xml));
    }

    static void Frame(UI root)
    {
        // The engine frame (1/60 s) advances before the UI tree updates, so each call is one whole
        // frame.
        PlayerLoop.Frame(1f / 60f);
        root.Update();
    }

    // a mouse click (pressed for one frame, then released), in UI pixels (y down); first waits out the buttons'
    // double-tap guard (a click within 0.25 s, real time, of a click on another button is dropped)
    static void Click(UI root, Vector2 p)
    {
        System.Threading.Thread.Sleep(300);
        // Input takes y upward from the bottom, so the UI y is flipped: on a 1080-pixel-high
        // screen, UI y 100 becomes 980.
        Input.SetMousePosition(p.x, Screen.height - p.y);
        Input.SetMouseButton(0, true);
        Frame(root);
        Input.SetMouseButton(0, false);
        Frame(root);
        Frame(root);
    }

    [Fact]
    public void TypedKeysGoIntoTheFocusedFieldWithinItsLength()
    {
        var root = new UI();
        var first = root.Add(UISystem.CreateControl<UIControl_Container>("screentest_text_entry"));
        // Both fields come from the same template; the second is added last.
        var second = root.Add(UISystem.CreateControl<UIControl_Container>("screentest_text_entry"));
        var firstLabel = first.FindControl<UIControl_Container>("textToSend").FindControl<UIControl_Label>();
        var secondLabel = second.FindControl<UIControl_Container>("textToSend").FindControl<UIControl_Label>();

        // the newest field has the focus
        Input.AddInputString("Don Vito\b\bX");
        // The two backspaces remove "to" from "Don Vito" and the X is appended, giving "Don ViX",
        // all in the second field.
        Frame(root);
        Assert.Equal("", firstLabel.text);
        Assert.Equal("Don ViX", secondLabel.text);

        var input = first.FindHandler<UIHandler_TextInput>();
        input.maxPlainLength = 8;
        // Limits the first field to 8 characters and moves the focus to it, so "Corleone family"
        // (15 characters) is cut to "Corleone" while the second field keeps its text.
        input.BringUpKeyboard();
        Input.AddInputString("Corleone family");
        Frame(root);
        Assert.Equal("Corleone", firstLabel.text);
        Assert.Equal("Don ViX", secondLabel.text);
        first.RemoveFromTree();
        second.RemoveFromTree();
    }

    [Fact]
    public void MenuOptionRunsAndClosesTheMenuAndATapElsewhereOnlyCloses()
    {
        var root = new UI();
        string chosen = null;
        var builder = new PopUpMenuBuilder();
        builder.AddButton("visit", c => chosen = "visit", Color.green);
        builder.AddButton("stats", c => chosen = "stats", 0, true);
        // Both options are counted even though the second was inserted at index 0.
        Assert.Equal(2, builder.optionCount);

        var menu = root.Add(builder.Build(Vector2.zero, 20, RenderZOffsets.POP_UP_MENUS));
        Frame(root);
        var options = menu.FindControls<UIControl_Button>();
        Assert.Equal(2, options.Count);
        // index 0 put "stats" first
        Assert.Equal("stats", options[0].FindControl<UIControl_Label>().text);

        // Because "stats" was put first, options[1] is "visit"; clicking it runs that callback and
        // takes the menu out of the tree.
        Click(root, options[1].ComputeScreenRect().center);
        Assert.Equal("visit", chosen);
        Assert.Null(menu.parent);

        chosen = null;
        // The same builder is reused, so the second menu has the same two options.
        menu = root.Add(builder.Build(Vector2.zero, 20, RenderZOffsets.POP_UP_MENUS));
        Frame(root);
        Rect first = menu.FindControls<UIControl_Button>()[0].ComputeScreenRect();
        // This point is 300 pixels right of and below the first option's corner, outside the menu,
        // so the tap only closes it.
        Click(root, new Vector2(first.xMax + 300, first.yMax + 300));
        Assert.Null(chosen);
        Assert.Null(menu.parent);
    }

    // a town with no gold, a high command (level 1), one builder's hutch, an empty bank and two level-1 cannons (ids 4, 5)
    static DEGameState TownWithCannons()
    {
        var data = DEDefaultGameState.Create().ToData();
        string[] types = { "mansion", "hutch", "bank", "cannon", "cannon" };
        for (int i = 0; i < types.Length; i++)
            data.SetData("object" + i, GameObjectTests.ObjectData(types[i], i + 1, new Vector2(10.5f + 8 * i, 10.5f), 1));
        return DEGameState.FromData(data);
    }

    static DEObjectData Message(string id, int objectId)
    {
        // The message carries only the action id and the target object id.
        var message = new DEObjectData();
        message.SetString("id", id);
        message.SetInt("objectId", objectId);
        return message;
    }

    [Fact]
    public void UpgradeIsRefusedWhileItsCostCannotBePaidOrNoBuilderIsFree()
    {
        DEGameState town = TownWithCannons();
        var cannon = town.RetrieveObject<DEObject_Structure>(4);
        var bank = town.RetrieveFirst<DEObject_Bank>();
        // the upgrade button charges the next level's cost
        DECurrencyAmount cost = new UIButtonClickHandler_Upgrade(false, false).CalcCost(cannon);
        Assert.Equal(DECurrencyType.Cash, cost.currencyType);
        Assert.True(cost.amount > 0);
        Assert.Equal(1, cannon.level);

        // one short of the cost: refused, nothing spent
        bank.Deposit(DECurrencyType.Cash, cost.amount - 1);
        Assert.False(town.ProcessMessage(Message("upgrade", 4)));
        Assert.False(cannon.upgrading);
        Assert.Equal(cost.amount - 1, bank.GetUnitsStored(DECurrencyType.Cash));

        bank.Deposit(DECurrencyType.Cash, 1);
        // One more unit makes exactly the cost; the bank dropping to 0 shows that the whole cost
        // is taken from it.
        Assert.True(town.ProcessMessage(Message("upgrade", 4)));
        Assert.True(cannon.upgrading);
        Assert.Equal(0, bank.GetUnitsStored(DECurrencyType.Cash));

        // the cost at hand but the only builder busy: refused too
        bank.Deposit(DECurrencyType.Cash, cost.amount);
        // Cannon 4's upgrade still holds the only builder, so the cash in the bank stays
        // untouched.
        Assert.False(town.ProcessMessage(Message("upgrade", 5)));
        Assert.False(town.RetrieveObject<DEObject_Structure>(5).upgrading);
        Assert.Equal(cost.amount, bank.GetUnitsStored(DECurrencyType.Cash));
    }

    [Fact]
    public void FinishingAnUpgradeNowCostsGoldForTheTimeLeft()
    {
        DEGameState town = TownWithCannons();
        var cannon = town.RetrieveObject<DEObject_Structure>(4);
        // Deposits exactly the upgrade cost, leaving no cash over.
        town.RetrieveFirst<DEObject_Bank>().Deposit(DECurrencyType.Cash, new UIButtonClickHandler_Upgrade(false, false).CalcCost(cannon).amount);
        Assert.True(town.ProcessMessage(Message("upgrade", 4)));
        int goldCost = cannon.ComputeRunesForFinishingUpgradeNow();
        Assert.True(goldCost > 0);

        GameScreen.SendMessageFunc previous = GameScreen_Town_Home.sendMessageFunc;
        // Routes what the finish-now button sends straight into this town's ProcessMessage, so the
        // handler's effect can be checked here.
        GameScreen_Town_Home.sendMessageFunc = (message, flush) => town.ProcessMessage(message);
        try
        {
            // no gold: the upgrade goes on
            Assert.False(UIButtonClickHandler_FinishUpgradeNow.SendFinishUpgradeMessage(4));
            Assert.True(cannon.upgrading);
            Assert.Equal(1, cannon.level);

            // After the finish cost is charged, the extra 3 are left: for example, a cost of 12
            // gives 15, and 3 remain.
            town.GiveGold(goldCost + 3, null, null);
            Assert.True(UIButtonClickHandler_FinishUpgradeNow.SendFinishUpgradeMessage(4));
            Assert.False(cannon.upgrading);
            Assert.Equal(2, cannon.level);
            Assert.Equal(3, town.gold);
        }
        finally
        {
            GameScreen_Town_Home.sendMessageFunc = previous;
        }
    }
}

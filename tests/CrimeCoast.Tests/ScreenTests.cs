using System;
using Priralin;
using UnityEngine;
using Xunit;

// Screens, menus and handlers: typing into a text field, the player-option pop-up menu.
public class ScreenTests
{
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
        Assert.True(UISystem.RegisterConfigFromXMLText(Xml));
    }

    static void Frame(UI root)
    {
        PlayerLoop.Frame(1f / 60f);
        root.Update();
    }

    // a mouse click (pressed for one frame, then released), in UI pixels (y down); first waits out the buttons'
    // double-tap guard (a click within 0.25 s, real time, of a click on another button is dropped)
    static void Click(UI root, Vector2 p)
    {
        System.Threading.Thread.Sleep(300);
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
        var second = root.Add(UISystem.CreateControl<UIControl_Container>("screentest_text_entry"));
        var firstLabel = first.FindControl<UIControl_Container>("textToSend").FindControl<UIControl_Label>();
        var secondLabel = second.FindControl<UIControl_Container>("textToSend").FindControl<UIControl_Label>();

        // the newest field has the focus
        Input.AddInputString("Don Vito\b\bX");
        Frame(root);
        Assert.Equal("", firstLabel.text);
        Assert.Equal("Don ViX", secondLabel.text);

        var input = first.FindHandler<UIHandler_TextInput>();
        input.maxPlainLength = 8;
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
        Assert.Equal(2, builder.optionCount);

        var menu = root.Add(builder.Build(Vector2.zero, 20, -1059f));
        Frame(root);
        var options = menu.FindControls<UIControl_Button>();
        Assert.Equal(2, options.Count);
        // index 0 put "stats" first
        Assert.Equal("stats", options[0].FindControl<UIControl_Label>().text);

        Click(root, options[1].ComputeScreenRect().center);
        Assert.Equal("visit", chosen);
        Assert.Null(menu.parent);

        chosen = null;
        menu = root.Add(builder.Build(Vector2.zero, 20, -1059f));
        Frame(root);
        Rect first = menu.FindControls<UIControl_Button>()[0].ComputeScreenRect();
        Click(root, new Vector2(first.xMax + 300, first.yMax + 300));
        Assert.Null(chosen);
        Assert.Null(menu.parent);
    }
}

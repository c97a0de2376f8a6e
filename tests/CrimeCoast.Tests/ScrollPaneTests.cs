using System.Collections.Generic;
using Priralin;
using UnityEngine;
using Xunit;

// Lists longer than the screen: the game's card list (the shop's, training's, research's) is the
// horizontal_scrolling_list template of Resources/UI/MainUI.xml, a scroll pane whose cards the game makes with
// PopUpWindow_HorizontalScroll.CreateCardButton. A drag moves the cards without buying one; a tap then reaches the
// card under the pointer. A pop-up menu (PopUpMenuBuilder: player options, the showdown's arenas and neighbourhoods)
// opens where the player tapped, kept on the screen.
[Collection("GameServer")]
public class ScrollPaneTests
{
    static ScrollPaneTests()
    {
        // as Game.Start registers them (UIDefs holds the menu's textButton)
        Assert.True(UISystem.RegisterConfig("UI/UIDefs"));
        // The order follows Game.Start, with UIDefs first.
        Assert.True(UISystem.RegisterConfig("UI/MainUI"));
    }

    internal static void Frames(UI root, int n)
    {
        for (int i = 0; i < n; i++)
        {
            PlayerLoop.Frame(1f / 60f);
            root.Update();
        }
    }

    // the mouse pressed at one point, moved to another over ten frames, released (UI pixels, y down)
    internal static void Drag(UI root, Vector2 from, Vector2 to)
    {
        Input.SetMousePosition(from.x, Screen.height - from.y);
        Input.SetMouseButton(0, true);
        Frames(root, 1);
        for (int i = 1; i <= 10; i++)
        {
            // At i = 10 the pointer reaches `to` exactly.
            Vector2 p = Vector2.Lerp(from, to, i / 10f);
            Input.SetMousePosition(p.x, Screen.height - p.y);
            Frames(root, 1);
        }
        Input.SetMouseButton(0, false);
        Frames(root, 1);
    }

    // a click; first waits out the buttons' guard against a second click within 0.25 s (real time)
    internal static void Tap(UI root, Vector2 p)
    {
        System.Threading.Thread.Sleep(300);
        Input.SetMousePosition(p.x, Screen.height - p.y);
        Input.SetMouseButton(0, true);
        Frames(root, 1);
        Input.SetMouseButton(0, false);
        Frames(root, 2);
    }

    [Fact]
    public void A_drag_scrolls_the_card_list_and_a_tap_then_reaches_the_card_under_the_pointer()
    {
        var root = new UI();
        var list = UISystem.CreateControl<UIControl_Container>("horizontal_scrolling_list");
        list.MakeInfoUnique().width = "100%sw";
        root.Add(list);
        var grid = list.FindControl<UIControl_Grid>(true);
        var clicked = new List<string>();
        var cards = new List<UIControl_Container>();
        for (int i = 0; i < 10; i++)
        {
            string name = "card " + i;
            cards.Add(grid.Add(PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateCardButton("card_buildings", name,
                "", "", "", null, null, new UIButtonClickHandler_Delegate(() => clicked.Add(name)))));
        }
        // Two frames let the grid lay out its cards before their positions are read.
        Frames(root, 2);
        Rect screen = new Rect(0, 0, Screen.width, Screen.height);
        // Ten cards run past the right edge of the screen.
        Assert.False(screen.Contains(cards[9].ComputeScreenRect().center));

        // dragging leftwards over the cards past the end: the list follows, springs back to its last card, and the
        // card the drag started on is not bought
        float y = cards[0].ComputeScreenRect().center.y;
        // Each drag covers the screen width less 200 px; three of them pull the list past its end.
        for (int i = 0; i < 3; i++)
        {
            Drag(root, new Vector2(Screen.width - 100, y), new Vector2(100, y));
        }
        // 300 frames (5 s at 1/60 s) let the spring-back settle.
        Frames(root, 300);
        Assert.Empty(clicked);
        Rect last = cards[9].ComputeScreenRect();
        // After settling, the last card's right edge is within 2 px of the pane's right edge.
        Assert.True(Mathf.Abs(last.xMax - list.ComputeScreenRect().xMax) < 2, "last card at " + last);

        Tap(root, last.center);
        Assert.Equal(new[] { "card 9" }, clicked);
        Tap(root, cards[8].ComputeScreenRect().center);
        Assert.Equal(new[] { "card 9", "card 8" }, clicked);
        root.Remove(list);
    }

    [Fact]
    public void A_popup_menu_opens_at_the_tap_within_the_screen_and_a_tap_on_an_option_runs_it()
    {
        var root = new UI();
        var chosen = new List<string>();
        var builder = new PopUpMenuBuilder();
        builder.AddButton("Visit", c => chosen.Add("Visit"));
        builder.AddButton("Stats", c => chosen.Add("Stats"));
        var menu = root.Add(builder.Build(new Vector2(800, 300), 20, RenderZOffsets.POP_UP_MENUS));
        Frames(root, 1);
        // The menu's top-left corner is the tap point when the menu fits on screen.
        Assert.Equal(new Vector2(800, 300), menu.ComputeScreenRect().position);
        var options = menu.FindControls<UIControl_Button>();
        Assert.Equal(2, options.Count);

        Tap(root, options[1].ComputeScreenRect().center);
        Assert.Equal(new[] { "Stats" }, chosen);
        Assert.Null(menu.parent);

        // a tap near the corner: the menu is moved back onto the screen
        menu = root.Add(builder.Build(new Vector2(Screen.width - 10, Screen.height - 10), 20, RenderZOffsets.POP_UP_MENUS));
        Frames(root, 1);
        Rect r = menu.ComputeScreenRect();
        // The menu is moved back only as far as needed: it stays in the lower-right quarter.
        Assert.True(r.xMax <= Screen.width && r.yMax <= Screen.height && r.x > Screen.width / 2f && r.y > Screen.height / 2f, r.ToString());
        root.Remove(menu);
    }

    [Fact]
    public void A_list_a_little_wider_than_its_pane_away_from_the_corner_scrolls_to_its_last_card()
    {
        // a 400 by 500 pane at 300,100; two cards (22%sl each) are wider than it but narrower than 300 + 400
        var root = new UI();
        var list = UISystem.CreateControl<UIControl_Container>("horizontal_scrolling_list");
        list.MakeInfoUnique().size = "400,500";
        list.info.align = "top left";
        list.info.offset = "300,100";
        root.Add(list);
        var grid = list.FindControl<UIControl_Grid>(true);
        var cards = new List<UIControl_Container>();
        for (int i = 0; i < 2; i++)
        {
            cards.Add(grid.Add(PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateCardButton("card_buildings", "card " + i,
                "", "", "", null, null, new UIButtonClickHandler_Delegate(() => { }))));
        }
        Frames(root, 2);
        Rect pane = list.ComputeScreenRect();
        // The overflow is more than 50 px, so a spring-back to the start would fail the check at
        // the end.
        Assert.True(cards[1].ComputeScreenRect().xMax > pane.xMax + 50, "last card at " + cards[1].ComputeScreenRect());

        float y = cards[0].ComputeScreenRect().center.y;
        // The drag starts and ends 20 px inside the pane.
        Drag(root, new Vector2(pane.xMax - 20, y), new Vector2(pane.x + 20, y));
        Frames(root, 300);
        Rect last = cards[1].ComputeScreenRect();
        Assert.True(Mathf.Abs(last.xMax - pane.xMax) < 2, "last card at " + last + ", pane " + pane);
        root.Remove(list);
    }
}

/*
 * Tests for the Priralin UI framework. A static constructor registers a sprite atlas and the XML
 * control templates once, and every test shares them. Each test builds controls from those
 * templates by id, adds them to a fresh UI root and drives root.Update (and, for input, PlayerLoop
 * frames). It then checks layout, handler state, mesh contents or looked-up text.
 */
using System;
using System.Linq;
using Priralin;
using UnityEngine;
using Xunit;

// The Priralin UI framework: controls from XML templates, handlers named in the XML, buttons polling Input, UIText.
public class UIFrameworkTests
{
    const string Xml =
        "<ui><controls>" +
        "<button id=\"uitest_checkbox\" size=\"100,50\" align=\"top left\" offset=\"10,20\" handlers=\"UIHandler_Checkbox\">" +
        "<sprite id=\"checkbox_enabled\" visible=\"false\"/><sprite id=\"checkbox_disabled\"/>" +
        "<label id=\"caption\" text=\"Off\"/>" +
        "</button>" +
        "<uitest_checkbox id=\"uitest_checkbox_moved\" offset=\"10,200\"><caption id=\"caption\" text=\"Moved\"/></uitest_checkbox>" +
        "<drawcall id=\"uitest_dc\" atlasId=\"uitest_atlas\" align=\"top left\" offset=\"100,50\" size=\"200,100\">" +
        "<sprite id=\"icon\" spriteId=\"dot\" align=\"top left\" offset=\"10,10\"/><label id=\"name\" text=\"ab\" fontSize=\"20\"/>" +
        "</drawcall>" +
        "<container id=\"uitest_modal\" interactionPriority=\"10\" align=\"top left\" size=\"100%,100%\"/>" +
        "</controls></ui>";

    /// <summary>
    /// Runs once before any test in the class. The atlas and template registrations are global, so
    /// every test depends on them.
    /// </summary>
    static UIFrameworkTests()
    {
        // The single sprite "dot" spans uv 0..0.5 and reports an original size of 8x8. The
        // draw-call test's vertex and uv numbers come from it.
        Assert.True(UISystem.RegisterAtlas(UITextureAtlas.CreateFromJson(
            "{\"texturePath\":\"Assets/Resources/Atlases/uitestTexture.png\",\"sprites\":[" +
            "{\"id\":\"dot\",\"minx\":0,\"miny\":0,\"maxx\":0.5,\"maxy\":0.5,\"originalWidth\":8,\"originalHeight\":8}]}"), "uitest_atlas"));
        Assert.True(UISystem.RegisterConfigFromXMLText(Xml));
    }

    [Fact]
    public void ControlFromTemplateFindsChildrenAndXmlNamedHandler()
    {
        // "uitest_checkbox_moved" is declared with the base template's id as its element name, so
        // it inherits that template's sprites and handler.
        var box = UISystem.CreateControl<UIControl_Button>("uitest_checkbox_moved");
        Assert.NotNull(box);
        Assert.NotNull(box.FindControl<UIControl_Sprite>("checkbox_enabled"));
        // the derived template overrides the base's child with the same id
        Assert.Single(box.FindControls<UIControl_Label>());
        Assert.Equal("Moved", box.FindControl<UIControl_Label>("caption").text);
        var handler = box.FindHandler<UIHandler_Checkbox>();
        Assert.NotNull(handler);
        Assert.Same(box, handler.owner);

        // a per-instance edit leaves the shared template alone
        box.MakeInfoUnique().offset = "0,0";
        // A second call returns the same info, so an instance that is already unique is not copied
        // again.
        Assert.Same(box.info, box.MakeInfoUnique());
        // The registered template keeps offset "10,200", which shows that the edit above only
        // reached this instance's copy.
        Assert.Equal("10,200", UISystem.FindControlInfo("uitest_checkbox_moved").offset);

        var root = new UI();
        root.Add(box);
        // With the offset now "0,0" and the template's top-left alignment and 100x50 size, the
        // rect starts at the origin.
        Assert.Equal(new Rect(0, 0, 100, 50), box.ComputeScreenRect());
        handler.isChecked = true;
        root.Update();
        Assert.True(box.FindControl<UIControl_Sprite>("checkbox_enabled").visible);
        Assert.False(box.FindControl<UIControl_Sprite>("checkbox_disabled").visible);
    }

    // a finger down on the point (screen pixels, y down as the UI counts) for one frame, then lifted; first waits
    // out the buttons' double-tap guard (a click within 0.25 s, real time, of a click on another button is dropped)
    static void Tap(UI root, Vector2 p)
    {
        // Sleeping 300 ms exceeds the 0.25 s guard, so consecutive taps in one test are not
        // dropped.
        System.Threading.Thread.Sleep(300);
        // Input counts y upward, so the UI's y-down coordinate is flipped against Screen.height.
        Input.SetTouch(0, p.x, Screen.height - p.y);
        PlayerLoop.Frame(1f / 60f);
        root.Update();
        Input.ReleaseTouch(0);
        PlayerLoop.Frame(1f / 60f);
        root.Update();
        PlayerLoop.Frame(1f / 60f);
        root.Update();
    }

    [Fact]
    public void TapClicksButtonUnlessAModalPopupIsAboveIt()
    {
        var root = new UI();
        var box = root.Add(UISystem.CreateControl<UIControl_Button>("uitest_checkbox"));
        var handler = box.FindHandler<UIHandler_Checkbox>();
        Rect r = box.ComputeScreenRect();
        // The template's offset 10,20 and size 100,50 with top-left alignment give this rect.
        Assert.Equal(new Rect(10, 20, 100, 50), r);

        var modal = root.Add(UISystem.CreateControl<UIControl_Container>("uitest_modal"));
        root.Update();
        // After an update, the modal container's interactionPriority of 10 becomes the root's
        // current priority. The tap below then does not reach the button.
        Assert.Equal(10, root.currentInteractionPriority);
        Tap(root, r.center);
        Assert.False(handler.isChecked);

        modal.RemoveFromTree();
        // xMax is 110, so a tap at x = 115 is outside the button and must not toggle it.
        Tap(root, new Vector2(r.xMax + 5, r.center.y));
        Assert.False(handler.isChecked);
        Tap(root, r.center);
        Assert.True(handler.isChecked);
    }

    [Fact]
    public void DrawCallGathersItsVisibleDrawablesIntoItsMesh()
    {
        var root = new UI();
        var dc = root.Add(UISystem.CreateControl<UIControl_DrawCall>("uitest_dc"));
        root.Update();
        Mesh mesh = dc.GetGameObject().GetComponent<MeshFilter>().sharedMesh;
        // The draw call's game object sits at the template offset 100,50. Its children's vertices
        // are relative to that.
        Assert.Equal(new Vector3(100, 50, 0), dc.GetGameObject().transform.localPosition);
        // the sprite's quad in the draw call's space, then one quad per letter of the label
        Assert.Equal(new Vector3(10, 10, 0), mesh.vertices[0]);
        // The sprite's offset is 10,10 and its original size is 8, so its quad runs from 10 to 18
        // on both axes.
        Assert.Equal(new Vector3(18, 18, 0), mesh.vertices[3]);
        // uv[0] pairs minx with maxy (0, 0.5) and uv[3] pairs maxx with miny (0.5, 0), so v runs
        // opposite to the vertex y.
        Assert.Equal(new Vector2(0f, 0.5f), mesh.uv[0]);
        Assert.Equal(new Vector2(0.5f, 0f), mesh.uv[3]);
        // One sprite quad plus one quad per letter of "ab" needs at least 12 vertices and 18
        // triangle indices (6 per quad).
        Assert.True(mesh.vertices.Length >= 12 && mesh.triangles.Length >= 18);
        Assert.Contains(mesh.vertices.Skip(4), v => v != mesh.vertices[3]);

        dc.FindControl<UIControl_Label>("name").visible = false;
        root.Update();
        mesh = dc.GetGameObject().GetComponent<MeshFilter>().sharedMesh;
        // only the sprite's quad is left (the buffers are padded with copies of the last element)
        Assert.All(mesh.vertices.Skip(4), v => Assert.Equal(mesh.vertices[3], v));
        dc.RemoveFromTree();
    }

    [Fact]
    public void TextComesFromTheSpreadsheetInTheCurrentLanguageWithArguments()
    {
        var loader = Spreadsheet.loadStringFromResource;
        Spreadsheet.loadStringFromResource = name =>
            "id\ten\tde\n" +
            "uitest_hello\tHello {0}, you have {1} cash\tHallo {0}, du hast {1} Geld\n" +
            "uitest_only_en\tEnglish only\t\n";
        var sheet = Spreadsheet.FromResourceName("Text_GameText");
        // The loader is restored right after the sheet is built, so the stub does not leak into
        // other code.
        Spreadsheet.loadStringFromResource = loader;

        string language = "de";
        UIText.Init(sheet, () => language);
        // The "de" column is chosen, and FormatNumber(1500) inserts a thousands separator.
        Assert.Equal("Hallo Bob, du hast 1,500 Geld", UIText.Get("uitest_hello", "Bob", UIText.FormatNumber(1500)));
        // The empty "de" cell falls back to the English text.
        Assert.Equal("English only", UIText.Get("uitest_only_en"));
        Assert.Equal("Hello Bob, you have 3 cash", UIText.GetInLanguage("uitest_hello", "en").Replace("{0}", "Bob").Replace("{1}", "3"));
        Assert.False(UIText.HasText("uitest_missing"));
        // An unknown id is returned unchanged.
        Assert.Equal("uitest_missing", UIText.Get("uitest_missing"));

        var label = new UIControl_Label();
        label.SetInfo(new UIControlInfo());
        // The language delegate is read on each lookup, so switching the captured variable changes
        // the output immediately.
        language = "en";
        label.text = UIText.Get("uitest_hello", "Ann", 7);
        Assert.Equal("Hello Ann, you have 7 cash", label.text);
    }
}

using System.Collections.Generic;
using Priralin;
using UnityEngine;

/// <summary>
/// A player's avatar or a mafia's emblem as the icon editor left it: layers drawn back to front, each the
/// path of the editor option it came from (DEIconEditorNode.path), its sprite and its colour.
/// </summary>
public class DEIconDescriptor
{
    public class Layer
    {
        public string path;
        public string spriteId; // null: the option draws nothing
        public int colorIndex;
        public Color color;
    }

    private const string atlasId = "UI0Atlas";
    private const string materialPath = "Atlases/UI0AtlasMaterial";

    public List<Layer> layers = new List<Layer>();

    /// <summary>
    /// A container holding a draw call with the icon's sprites. isATown puts a dark plate behind the icon (a town
    /// or mafia in a list), large lets the layers fill the whole icon instead of 85% of it, and outerBorderThickness
    /// (e.g. "1%ss") frames it with a nine-slice "icon_border" of that thickness.
    /// </summary>
    public UIControl_Container CreateIconDrawCallEx(bool isATown = false, bool large = false, string outerBorderThickness = null)
    {
        UIControl_Container icon = new UIControl_Container();
        icon.SetInfo(new UIControlInfo());

        UIControl_DrawCall drawCall = new UIControl_DrawCall();
        drawCall.SetInfo(new UIControlInfo());
        drawCall.info.atlasId = atlasId;
        drawCall.info.materialPath = materialPath;
        icon.Add(drawCall, false);

        if (outerBorderThickness != null)
        {
            UIControl_NineSlice border = new UIControl_NineSlice();
            border.SetInfo(new UIControlInfo());
            border.info.id = "icon_border";
            border.info.spriteId = "bar_9slice";
            border.info.borderSize = outerBorderThickness;
            border.info.SetColor(Color.black);
            drawCall.Add(border, false);
        }

        if (isATown)
        {
            UIControl_Sprite plate = new UIControl_Sprite();
            plate.SetInfo(new UIControlInfo());
            plate.info.spriteId = "flat_white";
            plate.info.SetColor(new Color(0f, 0f, 0f, 0.5f));
            if (outerBorderThickness != null)
            {
                plate.info.sizeDeduction = outerBorderThickness + "," + outerBorderThickness;
            }
            drawCall.Add(plate, false);
        }

        for (int i = 0; i < layers.Count; i++)
        {
            if (layers[i].spriteId == null)
            {
                continue;
            }
            UIControl_Sprite sprite = new UIControl_Sprite();
            sprite.SetInfo(new UIControlInfo());
            sprite.info.spriteId = layers[i].spriteId;
            sprite.info.SetColor(layers[i].color);
            sprite.info.align = "center";
            sprite.info.size = large ? "100%,100%" : "85%,85%";
            if (outerBorderThickness != null)
            {
                sprite.info.sizeDeduction = outerBorderThickness + "," + outerBorderThickness;
            }
            drawCall.Add(sprite, false);
        }

        return icon;
    }

    public DEObjectData ToData()
    {
        DEObjectData data = new DEObjectData();
        for (int i = 0; i < layers.Count; i++)
        {
            data.SetString("path_" + i, layers[i].path);
            if (layers[i].spriteId != null)
            {
                data.SetString("sprite_" + i, layers[i].spriteId);
            }
            data.SetInt("colorIndex_" + i, layers[i].colorIndex);
            data.SetColor("color_" + i, layers[i].color);
        }
        return data;
    }

    public static DEIconDescriptor FromData(DEObjectData data)
    {
        if (data == null)
        {
            return null;
        }

        DEIconDescriptor result = new DEIconDescriptor();
        for (int i = 0; data.ContainsKey("path_" + i); i++)
        {
            result.layers.Add(new Layer
            {
                path = data.GetString("path_" + i),
                spriteId = data.GetString("sprite_" + i, null),
                colorIndex = data.GetInt("colorIndex_" + i),
                color = data.GetColor("color_" + i, Color.white),
            });
        }
        return result;
    }
}

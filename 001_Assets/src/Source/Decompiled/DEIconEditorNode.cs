/*
 * Builds and edits the tree behind the icon editor: a root per icon kind, one child per element,
 * and under each element the options that can be chosen, each with its element's colour palette
 * and an optional cost. The selection lives on each element as the index of its chosen option,
 * while each option keeps its own colour index. ListSelectedOptions walks the elements in drawing
 * order and feeds GetIconDescriptor, the lock checks and the cost total. Configure maps a saved
 * DEIconDescriptor back onto the tree by path, and SetRandomUnlockedSetting chooses only among
 * free or unlocked options.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node of the icon editor's tree. The root's children are the elements of the icon (background, hair, ...),
/// drawn in that order; an element's children are its options, one of them selected, each with the colours it
/// can take and, if it must be bought, a cost. A node's path is its suffix appended to its parent's path
/// ("avatar/hair/long"); an option's sprite is its path joined with '_' ("avatar_hair_long").
/// </summary>
public class DEIconEditorNode
{
    /// <summary>
    /// An option with this suffix gets a null spriteId, so its layer is saved but nothing is drawn
    /// for it.
    /// </summary>
    private const string None = "none"; // an option that draws nothing

    private static readonly Color[] BackgroundColours = { new Color(0.55f, 0.1f, 0.1f), new Color(0.1f, 0.2f, 0.5f), new Color(0.15f, 0.4f, 0.15f), new Color(0.2f, 0.2f, 0.2f), new Color(0.8f, 0.6f, 0.1f), new Color(0.4f, 0.1f, 0.45f) };
    private static readonly Color[] SkinColours = { new Color(1f, 0.85f, 0.7f), new Color(0.9f, 0.7f, 0.5f), new Color(0.7f, 0.5f, 0.3f), new Color(0.45f, 0.3f, 0.2f) };
    private static readonly Color[] HairColours = { new Color(0.1f, 0.1f, 0.1f), new Color(0.4f, 0.25f, 0.1f), new Color(0.9f, 0.8f, 0.4f), new Color(0.6f, 0.2f, 0.1f), new Color(0.75f, 0.75f, 0.75f) };
    private static readonly Color[] ClothColours = { Color.black, Color.white, new Color(0.5f, 0.35f, 0.2f), new Color(0.6f, 0.1f, 0.1f), new Color(0.2f, 0.3f, 0.6f) };
    private static readonly Color[] MetalColours = { new Color(0.9f, 0.75f, 0.2f), new Color(0.8f, 0.8f, 0.85f), Color.white, Color.black, new Color(0.7f, 0.1f, 0.1f) };

    public string suffix;
    public DEIconEditorNode parent;
    /// <summary>
    /// Stays empty for the root and the elements: GetColor then gives white and the colour steps do
    /// nothing.
    /// </summary>
    public Color[] colorPalette = new Color[0];
    /// <summary>
    /// Index into colorPalette; NextColour, PrevColour, Configure and SetRandomUnlockedSetting keep
    /// it inside the palette.
    /// </summary>
    public int colorIndex;

    private List<DEIconEditorNode> children = new List<DEIconEditorNode>();
    /// <summary>
    /// Used on element nodes: the index of the selected option among children, 0 (the first option)
    /// until Select changes it.
    /// </summary>
    private int selectedIndex;
    /// <summary>
    /// Set from the text after '=' in AddElement; a priced option counts as locked unless the
    /// unlock callback accepts its path.
    /// </summary>
    private DECurrencyAmount cost; // null: free

    private DEIconEditorNode(string suffix, DEIconEditorNode parent)
    {
        this.suffix = suffix;
        this.parent = parent;
    }

    /// <summary>
    /// Each element starts on its first option with colour 0, so the default avatar uses circle,
    /// round and the none options for hair, hat and extra.
    /// </summary>
    public static DEIconEditorNode CreatePlayerIconRoot()
    {
        DEIconEditorNode root = new DEIconEditorNode("avatar", null);
        root.AddElement("background", BackgroundColours, "circle", "square", "diamond", "star=10g");
        root.AddElement("face", SkinColours, "round", "long", "square", "scarred=10g");
        root.AddElement("hair", HairColours, None, "short", "slick", "long=20g", "mohawk=30g");
        root.AddElement("hat", ClothColours, None, "fedora", "cap", "bowler=20g", "tophat=40g");
        root.AddElement("extra", ClothColours, None, "moustache", "glasses", "cigar=20g", "eyepatch=30g");
        return root;
    }

    public static DEIconEditorNode CreateMafiaIconRoot()
    {
        DEIconEditorNode root = new DEIconEditorNode("emblem", null);
        root.AddElement("shape", BackgroundColours, "shield", "circle", "diamond", "banner");
        root.AddElement("pattern", ClothColours, None, "stripes", "cross", "halves");
        root.AddElement("symbol", MetalColours, "skull", "pistol", "crown", "rose", "dice");
        return root;
    }

    /// <summary>
    /// Built from a fresh tree, so it shows the first option and the first colour of every element.
    /// </summary>
    public static DEIconDescriptor DefaultPlayerIcon()
    {
        return CreatePlayerIconRoot().GetIconDescriptor();
    }

    public static DEIconDescriptor DefaultMafiaIcon()
    {
        return CreateMafiaIconRoot().GetIconDescriptor();
    }

    // options are given as "suffix" or "suffix=cost" (e.g. "long=20g", see DECurrencyAmount.FromString)
    private void AddElement(string elementSuffix, Color[] palette, params string[] options)
    {
        DEIconEditorNode element = new DEIconEditorNode(elementSuffix, this);
        children.Add(element);
        for (int i = 0; i < options.Length; i++)
        {
            // "long=20g" splits into "long" and "20g"; a plain "short" gives one part and a null
            // cost, which makes the option free.
            string[] parts = options[i].Split('=');
            DEIconEditorNode option = new DEIconEditorNode(parts[0], element);
            option.colorPalette = palette;
            option.cost = parts.Length > 1 ? DECurrencyAmount.FromString(parts[1]) : null;
            element.children.Add(option);
        }
    }

    public string path
    {
        // Rebuilt by walking up to the root on every read: option long under hair under avatar
        // gives "avatar/hair/long".
        get { return parent == null ? suffix : parent.path + "/" + suffix; }
    }

    public bool hasSiblings
    {
        get { return parent != null && parent.children.Count > 1; }
    }

    private string spriteId
    {
        // "avatar/hair/long" becomes "avatar_hair_long"; a none option gives null.
        get { return suffix == None ? null : path.Replace('/', '_'); }
    }

    public Color GetColor()
    {
        return colorPalette.Length > 0 ? colorPalette[colorIndex] : Color.white;
    }

    public void NextColour()
    {
        if (colorPalette.Length > 0)
        {
            // Wraps forward: with five colours, index 4 goes to 0.
            colorIndex = (colorIndex + 1) % colorPalette.Length;
        }
    }

    public void PrevColour()
    {
        if (colorPalette.Length > 0)
        {
            // Adding the length keeps the operand non-negative: with five colours, index 0 becomes
            // (0 + 5 - 1) % 5 = 4.
            colorIndex = (colorIndex + colorPalette.Length - 1) % colorPalette.Length;
        }
    }

    public DEIconEditorNode NextSibling(bool wrapAround)
    {
        // Needs a parent, so it is meant for elements and options, not the root; without
        // wrapAround the last child returns itself.
        int index = parent.children.IndexOf(this) + 1;
        if (index >= parent.children.Count)
        {
            index = wrapAround ? 0 : parent.children.Count - 1;
        }
        return parent.children[index];
    }

    public DEIconEditorNode PrevSibling(bool wrapAround)
    {
        // Without wrapAround the first child returns itself; with it, the last child is returned.
        int index = parent.children.IndexOf(this) - 1;
        if (index < 0)
        {
            index = wrapAround ? parent.children.Count - 1 : 0;
        }
        return parent.children[index];
    }

    public void Select()
    {
        // The choice is stored on the element, so selecting one option deselects its siblings.
        parent.selectedIndex = parent.children.IndexOf(this);
    }

    public bool HasOptionsToEdit()
    {
        // True when there is a choice of option or of colour; a lone option with one colour leaves
        // nothing to edit.
        return hasSiblings || colorPalette.Length > 1;
    }

    /// <summary>
    /// Adds the selected option of each element below this node, in drawing order.
    /// </summary>
    public void ListSelectedOptions(List<DEIconEditorNode> list)
    {
        for (int i = 0; i < children.Count; i++)
        {
            DEIconEditorNode element = children[i];
            // Elements without options add nothing; the recursion also visits the chosen option's
            // children, which are empty in the trees the factories build.
            if (element.children.Count > 0)
            {
                DEIconEditorNode option = element.children[element.selectedIndex];
                list.Add(option);
                option.ListSelectedOptions(list);
            }
        }
    }

    public List<DEIconEditorNode> ListLockedSelectedOptions(Func<string, bool> isElementUnlocked)
    {
        List<DEIconEditorNode> selected = new List<DEIconEditorNode>();
        ListSelectedOptions(selected);
        // The callback receives the option's full path, such as "avatar/hair/long"; free options
        // are never reported as locked.
        return selected.FindAll(option => option.cost != null && !isElementUnlocked(option.path));
    }

    /// <summary>
    /// What the selected options still locked cost, one amount per currency.
    /// </summary>
    public List<DECurrencyAmount> GetTotalCostToUnlock(Func<string, bool> isElementUnlocked)
    {
        List<DECurrencyAmount> total = new List<DECurrencyAmount>();
        List<DEIconEditorNode> locked = ListLockedSelectedOptions(isElementUnlocked);
        for (int i = 0; i < locked.Count; i++)
        {
            // Merges amounts by currency type: locked options costing 20 and 30 in one currency
            // give one entry of 50, and entries keep the order their currencies first appear in.
            int j = total.FindIndex(amount => amount.currencyType == locked[i].cost.currencyType);
            if (j >= 0)
            {
                total[j] = total[j] + locked[i].cost;
            }
            else
            {
                total.Add(locked[i].cost);
            }
        }
        return total;
    }

    public DEIconDescriptor GetIconDescriptor()
    {
        List<DEIconEditorNode> selected = new List<DEIconEditorNode>();
        ListSelectedOptions(selected);

        DEIconDescriptor descriptor = new DEIconDescriptor();
        for (int i = 0; i < selected.Count; i++)
        {
            // One layer per selected option, none options included with a null sprite, so every
            // element's choice survives saving.
            descriptor.layers.Add(new DEIconDescriptor.Layer
            {
                path = selected[i].path,
                spriteId = selected[i].spriteId,
                colorIndex = selected[i].colorIndex,
                color = selected[i].GetColor(),
            });
        }
        return descriptor;
    }

    /// <summary>
    /// Selects the options a descriptor names, with their colours; paths this tree doesn't have are skipped.
    /// </summary>
    public void Configure(DEIconDescriptor descriptor)
    {
        for (int i = 0; i < descriptor.layers.Count; i++)
        {
            // Searches the whole subtree by full path, so layers saved from the other icon kind
            // find nothing and are skipped.
            DEIconEditorNode option = FindByPath(descriptor.layers[i].path);
            // The parent check keeps the root, whose own path could match, away from Select, which
            // needs a parent.
            if (option != null && option.parent != null)
            {
                option.Select();
                // A stored index beyond the palette is clamped: 7 with five colours becomes 4; an
                // empty palette gives 0.
                option.colorIndex = Mathf.Clamp(descriptor.layers[i].colorIndex, 0, Mathf.Max(option.colorPalette.Length - 1, 0));
            }
        }
    }

    public void SetRandomUnlockedSetting(Func<string, bool> isElementUnlocked)
    {
        for (int i = 0; i < children.Count; i++)
        {
            // Candidates are the element's free options plus the priced ones the callback reports
            // unlocked; with none, the element keeps its current option.
            List<DEIconEditorNode> available = children[i].children.FindAll(option => option.cost == null || isElementUnlocked(option.path));
            if (available.Count > 0)
            {
                // Picks a candidate by an index below available.Count, then a colour index below
                // the palette length.
                DEIconEditorNode option = available[DE.random.Next(available.Count)];
                option.Select();
                option.colorIndex = option.colorPalette.Length > 0 ? DE.random.Next(option.colorPalette.Length) : 0;
                option.SetRandomUnlockedSetting(isElementUnlocked);
            }
        }
    }

    private DEIconEditorNode FindByPath(string nodePath)
    {
        // Depth-first and by full path, so a bare suffix never matches: "avatar/hat/cap" is found
        // by descending through avatar and hat.
        if (path == nodePath)
        {
            return this;
        }
        for (int i = 0; i < children.Count; i++)
        {
            DEIconEditorNode found = children[i].FindByPath(nodePath);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}

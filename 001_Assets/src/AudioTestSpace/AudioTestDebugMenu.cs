/*
 * Builds a tree-shaped debug menu out of callbacks and draws whichever level the user has opened.
 * AddMenuOption hangs each callback under a slash-separated section path, creating any missing
 * sections along the way. GuiUpdate then draws the children of currentSection as buttons, moves
 * into a section when its button is hit, and climbs back up with Back. The static root and
 * currentSection are shared by every method. Reset and RemoveAllMenuOptions both replace root with
 * a fresh empty node and point currentSection at it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AudioTestSpace
{
	public static partial class DebugMenu
	{
		public class DebugMenuOption
		{
			DebugMenuOption _parent;
			List<DebugMenuOption> children;
			public OnMenuOption option;
			/// <summary>
			/// Holds the button result from the last GuiUpdate and is passed to the callback on the
			/// next one, so a callback sees a press one frame after the click.
			/// </summary>
			public bool state;
			/// <summary>
			/// A non-null value marks the node as a section rather than an option, and GuiUpdate
			/// branches on that.
			/// </summary>
			public string sectionName = null;
			public DebugMenuOption(DebugMenuOption parent, OnMenuOption o)
			{
				_parent = parent;
				option = o;
				state = false;
			}
			/// <summary>
			/// A node built here has no parent, so GuiUpdate would log the null-parent error on
			/// entering it and would draw no Back button.
			/// </summary>
			public DebugMenuOption(string sectionName)
			{
				this.sectionName = sectionName;
			}

			public void Remove(DebugMenuOption option)
			{
				if (children != null && option != null)
					children.Remove(option);
			}
			public DebugMenuOption parent
			{
				get { return _parent; }
			}

			public void AddChild(DebugMenuOption child)
			{
				if (children == null)
					children = new List<DebugMenuOption>();
				if (!Contains(child))
					children.Add(child);
			}
			public int childCount
			{
				get { return children != null ? children.Count : 0; }
			}
			public DebugMenuOption GetChild(int idx)
			{
				if (children != null && children.Count > idx)
					return children[idx];
				return null;
			}
			/// <summary>
			/// Sections match by name. Options match by label text, which is obtained by calling
			/// both callbacks with pressed false, so callbacks run during comparisons. Because
			/// Contains and Remove rely on this, AddChild ignores a second option whose label
			/// equals an existing one.
			/// </summary>
			public override bool Equals(System.Object obj)
			{
				if (obj == null)
					return false;
				DebugMenuOption other = obj as DebugMenuOption;
				if (other == null)
					return false;
				//check if section equals
				if (sectionName != null && sectionName == other.sectionName)
					return true;

				if ((other.option == null && option != null) || option == null)
					return false;
				//check if option equals
				string a, b;
				other.option(out a, false);
				option(out b, false);
				return a == b;
			}
			public bool Contains(DebugMenuOption option)
			{
				return children != null ? children.Contains(option) : false;
			}
			public override int GetHashCode()
			{
				return option.GetHashCode();
			}

			/// <summary>
			/// Resolves one path segment per level and recurses on the rest. For example,
			/// "Audio/Mixer" finds or creates "Audio" under this node, then "Mixer" under that. A
			/// null or empty name returns null.
			/// </summary>
			public DebugMenuOption FindOrCreateSection(string name)
			{
				if (name == null || name.Length == 0)
					return null;
				string[] split = name.Split('/');
				if (children != null)
				{
					foreach (DebugMenuOption dmo in children)
					{
						if (dmo.sectionName == split[0])
						{
							if (split.Length == 1)
								return dmo;
							else
								return dmo.FindOrCreateSection(name.Substring(name.IndexOf('/') + 1));
						}
					}
				}
				DebugMenuOption newOption = new DebugMenuOption(this, null);
				newOption.sectionName = split[0];
				AddChild(newOption);
				if (split.Length == 1)
					return newOption;
				else
					return newOption.FindOrCreateSection(name.Substring(name.IndexOf('/') + 1));
			}
			/// <summary>
			/// Walks up through the parents, using "Main" for any unnamed node. A section "Mixer"
			/// under "Audio" under root gives "Main/Audio/Mixer".
			/// </summary>
			public string FullSectionName()
			{
				string str = sectionName;
				if (str == null || str.Length == 0)
					str = "Main";
				DebugMenuOption par = parent;
				while (par != null)
				{
					string ps = par.sectionName;
					if (ps == null || ps.Length == 0)
						ps = "Main";
					str = ps + "/" + str;
					par = par.parent;
				}
				return str;
			}

			/// <summary>
			/// Searches depth first by delegate equality and removes only the first match.
			/// Returning right after the removal stops the foreach from advancing over the modified
			/// list.
			/// </summary>
			public bool FindAndRemove(OnMenuOption o)
			{
				if (children != null)
				{
					foreach (DebugMenuOption dmo in children)
					{
						if (dmo.option == o)
						{
							children.Remove(dmo);
							return true;
						}
						if (dmo.FindAndRemove(o))
							return true;
					}
				}
				return false;
			}
		}

		public static DebugMenuOption root = new DebugMenuOption(null, null);
		public static DebugMenuOption currentSection = root;

		public static void Reset()
		{
			root = new DebugMenuOption(null, null);
			currentSection = root;
		}
		public static void AddMenuOption(OnMenuOption o, string section = null)
		{
			DebugMenuOption o2 = null;
			if (section == null)
				o2 = root;
			else
				o2 = root.FindOrCreateSection(section);
			DebugMenuOption o3 = new DebugMenuOption(o2, o);
			o2.AddChild(o3);
		}
		public static bool RemoveMenuOption(OnMenuOption o)
		{
			// root is only ever built with a null option, so passing null matches here and clears
			// the whole menu.
			if (root.option == o)
			{
				RemoveAllMenuOptions();
				return true;
			}else
				return root.FindAndRemove(o);
		}
		public static void RemoveAllMenuOptions()
		{
			root = new DebugMenuOption(null, null);
			currentSection = root;
		}
		static int startY = 30;
		public static void GuiUpdate()
		{
			Vector2 menusize = new Vector2(200, 60);
			Vector2 buttonpos = new Vector2(0, startY);
			Vector2 label = new Vector2(0, 0);
			DrawLabel("" + currentSection.FullSectionName(), ref label, menusize);
			for (int i = 0; i < currentSection.childCount; i++)
			{
				DebugMenuOption o = currentSection.GetChild(i);
				if (o.sectionName != null)
				{
					if (DrawButton(o.sectionName, ref buttonpos, menusize))
					{
						currentSection = o;
						if (currentSection.parent == null)
							Debug.LogError("Parent is null!");
					}
				}
				else
				{
					string s;
					// The label is fetched every frame by calling the callback with the previous
					// frame's press state.
					o.option(out s, o.state);
					o.state = DrawButton(s, ref buttonpos, menusize);
				}
			}
			if (currentSection.parent != null)
				if (DrawButton("Back", ref buttonpos, menusize))
					currentSection = currentSection.parent;
		}

		/// <summary>
		/// The lookup creates any part of the path that is missing, and only the last segment is
		/// then detached. Remove finds that segment by section name.
		/// </summary>
		public static void RemoveSection(string sectionPath)
		{
			DebugMenuOption section = root.FindOrCreateSection(sectionPath);
			if (section != null)
			{
				section.parent.Remove(section);
			}
		}

		public delegate void OnMenuOption(out string buttonText, bool pressed);
	}
}

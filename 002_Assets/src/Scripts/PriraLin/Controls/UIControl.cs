/*
 * A node of the UI tree that turns an info's encoded sizes, alignment and offsets into a rect
 * relative to its parent, and derives screen rects by adding up its ancestors. Realign runs
 * Redimension, Reposition and Pack in that order, then marks the nearest draw call dirty so its
 * mesh is rebuilt. Handlers are attached by class name from the info or in code and run on each
 * Update, with deferred and self-requested removal. CanInteract combines branch visibility with
 * the priority and owner that UI.Update computes each frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// A node of the UI tree: info, layout, visibility, handlers, screen rects and interaction priority.
	/// </summary>
	public class UIControl
	{
		protected UIControlInfo _info;
		/// <summary>
		/// When set, it shadows _info in the info getter, and MakeInfoUnique returns it directly.
		/// </summary>
		protected UIControlInfo _altSetupInfo;
		protected static int __toStringTabs = 0;
		protected List<UIControlHandler> handlers;

		List<UIControlHandler> handlersToRemove;
		/// <summary>
		/// Set by SetInfo; Init leaves it as it is, so the first write through MakeInfoUnique
		/// derives a private info only when needed.
		/// </summary>
		bool infoIsUnique;
		bool _visible = true;
		/// <summary>
		/// Its x and y are relative to the parent; globalPosition adds position and the ancestors.
		/// </summary>
		Rect _dimensions;

		public UIControlInfo info
		{
			get { return _altSetupInfo != null ? _altSetupInfo : _info; }
		}

		public UIControl_Container parent { get; set; }

		public string id
		{
			get { return info != null ? info.id : null; }
		}

		Vector2 _position;

		/// <summary>
		/// Translation added to the laid out place (scroll panes move their children with it; a draw call's moves its GameObject)
		/// </summary>
		public Vector2 position
		{
			get { return _position; }
			set
			{
				if (_position != value)
				{
					_position = value;
					// A draw call would find itself in DrawCallChanged, so moving it does not mark
					// its own mesh dirty.
					if (!(this is UIControl_DrawCall))
					{
						DrawCallChanged();
					}
				}
			}
		}

		public Rect dimensions
		{
			get { return _dimensions; }
			set { _dimensions = value; }
		}

		public float width
		{
			get { return _dimensions.width; }
			set { _dimensions.width = value; }
		}

		public float height
		{
			get { return _dimensions.height; }
			set { _dimensions.height = value; }
		}

		/// <summary>
		/// Absolute top left screen position (pixels, y down)
		/// </summary>
		public Vector2 globalPosition
		{
			get
			{
				// Sums rect origin and position up the chain: a child at (10,5) in a parent at
				// (100,50), both with zero position, lies at (110,55).
				Vector2 p = new Vector2(_dimensions.x, _dimensions.y) + _position;
				if (parent != null)
				{
					p += parent.globalPosition;
				}
				return p;
			}
		}

		/// <summary>
		/// Kept in the info (callers show and hide controls through MakeInfoUnique().visible as well as here)
		/// </summary>
		public bool visible
		{
			// With an info, _visible is only a fallback, so visibility follows the info even when
			// it is set through MakeInfoUnique().visible.
			get { return info != null ? info.visible : _visible; }
			set
			{
				if (visible != value)
				{
					if (info != null)
					{
						// Writes to this control's own info, never to a shared template.
						MakeInfoUnique().visible = value;
					}
					_visible = value;
					DrawCallChanged();
					if (value)
					{
						// OnBecomeVisible runs only on a change from hidden to shown.
						OnBecomeVisible();
					}
				}
			}
		}

		#region init

		public virtual void Init(UIControlInfo info)
		{
			_info = info;
			BaseInit(info);
		}

		/// <summary>
		/// Applies the info-driven state and creates the handlers named in the info.
		/// </summary>
		protected void BaseInit(UIControlInfo info)
		{
			_visible = info.visible;
			CreateHandlersFromInfo(info);
		}

		static Dictionary<string, Type> handlerTypes;

		/// <summary>
		/// Finds a UIControlHandler class of the game by its name.
		/// </summary>
		public static Type FindHandlerType(string name)
		{
			// The name table is built once, on first use, from the assemblies loaded at that
			// moment; classes loaded later are not found.
			if (handlerTypes == null)
			{
				handlerTypes = new Dictionary<string, Type>();
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try
					{
						types = a.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						// A partial load still yields the types that did load; its null entries
						// are skipped below.
						types = e.Types;
					}
					foreach (Type t in types)
					{
						if (t != null && !t.IsAbstract && typeof(UIControlHandler).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
						{
							// Keyed by short name, so of two handler classes with one name the
							// last one seen wins.
							handlerTypes[t.Name] = t;
						}
					}
				}
			}
			Type result;
			handlerTypes.TryGetValue(name, out result);
			return result;
		}

		void CreateHandlersFromInfo(UIControlInfo info)
		{
			string names = info.handlers;
			if (names == null)
			{
				return;
			}
			// Names may be separated by commas, semicolons or whitespace: "A, B;C" gives A, B and
			// C.
			foreach (string name in names.Split(new char[] { ',', ' ', ';', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Type t = FindHandlerType(name);
				if (t == null)
				{
					Debug.LogError("Unknown handler class: " + name);
					continue;
				}
				// A handler class already attached, from code or earlier in the list, is not added
				// twice.
				bool present = false;
				for (int i = 0; handlers != null && i < handlers.Count; i++)
				{
					if (handlers[i] != null && handlers[i].GetType() == t)
					{
						present = true;
					}
				}
				if (!present)
				{
					AddHandler((UIControlHandler)Activator.CreateInstance(t));
				}
			}
		}

		public void SetInfo(UIControlInfo info)
		{
			_info = info;
			_altSetupInfo = null;
			// The given info now belongs to this control, so MakeInfoUnique writes into it
			// directly.
			infoIsUnique = true;
		}

		/// <summary>
		/// Returns this control's own writable info (a template info is shared, so it gets derived once).
		/// </summary>
		public UIControlInfo MakeInfoUnique()
		{
			if (_altSetupInfo != null)
			{
				return _altSetupInfo;
			}
			if (!infoIsUnique)
			{
				// Derives a new info whose baseInfo is the shared one; setting infoIsUnique stops
				// this from happening twice.
				_info = new UIControlInfo { baseInfo = _info };
				infoIsUnique = true;
			}
			return _info;
		}

		#endregion

		#region tree

		public virtual void OnAdd()
		{
		}

		public virtual void OnRemove()
		{
			for (int i = 0; handlers != null && i < handlers.Count; i++)
			{
				if (handlers[i] != null)
				{
					handlers[i].OnRemove();
				}
			}
		}

		public virtual void OnBecomeVisible()
		{
		}

		public void RemoveFromTree()
		{
			if (parent != null)
			{
				parent.Remove(this);
			}
		}

		public static void TryRemove(UIControl_Container c, string id)
		{
			if (c != null)
			{
				UIControl found = c.FindControl<UIControl>(id);
				// Excludes c itself, so a container whose own id matches is not taken out of its
				// parent.
				if (found != null && found != c)
				{
					found.RemoveFromTree();
				}
			}
		}

		public void TryRemove(string id)
		{
			TryRemove(this as UIControl_Container, id);
		}

		public T FindParent<T>(string id = null) where T : UIControl
		{
			// Starts at the parent, so the control itself never matches.
			for (UIControl c = parent; c != null; c = c.parent)
			{
				if (c is T && (id == null || c.id == id))
				{
					return (T)c;
				}
			}
			return null;
		}

		public UIControl_DrawCall FindDrawCall()
		{
			return this as UIControl_DrawCall ?? FindParent<UIControl_DrawCall>();
		}

		public virtual VisitResult Accept(UIControlVisitor v, int depth = 0)
		{
			return v.Visit(this, depth);
		}

		class DelegateVisitor : UIControlVisitor
		{
			public UIControlVisitorDel del;

			public VisitResult Visit(UIControl c, int depth)
			{
				return del(c, depth);
			}
		}

		public VisitResult Accept(UIControlVisitorDel v, int depth = 0)
		{
			return Accept(new DelegateVisitor { del = v }, depth);
		}

		public override string ToString()
		{
			return new string('\t', __toStringTabs) + GetType().Name + " id=" + id + " rect=" + ComputeScreenRect() + (visible ? "" : " (hidden)") + "\n";
		}

		#endregion

		#region handlers

		public UIControlHandler AddHandler(UIControlHandler h)
		{
			if (h != null)
			{
				if (handlers == null)
				{
					handlers = new List<UIControlHandler>();
				}
				// Owner is set before OnAdd so the handler can reach its control there; a null
				// handler is ignored and returned.
				h.owner = this;
				handlers.Add(h);
				h.OnAdd();
			}
			return h;
		}

		public T AddHandler<T>() where T : UIControlHandler, new()
		{
			return (T)AddHandler(new T());
		}

		public UIControlHandler AddHandler(Func<UIControl, bool> evaluate = null, Action<UIControl> onClick = null, Action<UIControl> onDragOut = null)
		{
			return AddHandler(new UIControlHandler_Delegate(evaluate, onClick, onDragOut));
		}

		public virtual T FindHandler<T>() where T : UIControlHandler
		{
			return GetFirstHandlerOfType<T>();
		}

		public T GetFirstHandlerOfType<T>() where T : UIControlHandler
		{
			for (int i = 0; handlers != null && i < handlers.Count; i++)
			{
				T h = handlers[i] as T;
				if (h != null)
				{
					return h;
				}
			}
			return null;
		}

		public void RemoveHandlersOfType<T>() where T : UIControlHandler
		{
			for (int i = 0; handlers != null && i < handlers.Count; i++)
			{
				if (handlers[i] is T)
				{
					UIControlHandler h = handlers[i];
					// Stepping i back keeps the handler that slides into slot i from being
					// skipped.
					handlers.RemoveAt(i--);
					h.OnRemove();
				}
			}
		}

		public void RemoveAllHandlers()
		{
			while (handlers != null && handlers.Count > 0)
			{
				UIControlHandler h = handlers[0];
				// Taken out of the list before OnRemove runs, so the handler no longer finds
				// itself there.
				handlers.RemoveAt(0);
				if (h != null)
				{
					h.OnRemove();
				}
			}
		}

		/// <summary>
		/// Defers removal to the next flush, so a handler can ask to be removed while Update is
		/// iterating.
		/// </summary>
		public void AddToHandlerRemoveList(UIControlHandler h)
		{
			if (handlersToRemove == null)
			{
				handlersToRemove = new List<UIControlHandler>();
			}
			handlersToRemove.Add(h);
		}

		void FlushHandlerRemoveList()
		{
			if (handlersToRemove != null)
			{
				List<UIControlHandler> list = handlersToRemove;
				// Cleared before the loop: entries added during an OnRemove go to a new list for
				// the next flush.
				handlersToRemove = null;
				foreach (UIControlHandler h in list)
				{
					// OnRemove runs only for handlers still attached, so it is never called twice
					// for one removal.
					if (handlers != null && handlers.Remove(h))
					{
						h.OnRemove();
					}
				}
			}
		}

		/// <summary>
		/// Runs the handlers; a handler whose Update returns false is removed.
		/// </summary>
		public virtual void Update()
		{
			FlushHandlerRemoveList();
			if (handlers != null)
			{
				// Iterates a snapshot so handlers may add or remove handlers meanwhile; ones
				// removed earlier in this pass are skipped.
				UIControlHandler[] current = handlers.ToArray();
				for (int i = 0; i < current.Length; i++)
				{
					UIControlHandler h = current[i];
					if (h == null || handlers == null || !handlers.Contains(h))
					{
						continue;
					}
					// Returning false detaches the handler and calls its OnRemove.
					if (!h.Update())
					{
						if (handlers != null && handlers.Remove(h))
						{
							h.OnRemove();
						}
					}
				}
			}
			FlushHandlerRemoveList();
		}

		#endregion

		#region layout

		protected Rect GetParentRect()
		{
			if (parent != null)
			{
				return parent.dimensions;
			}
			// A control without a parent lays out against the whole screen.
			return new Rect(0, 0, Screen.width, Screen.height);
		}

		static bool SplitPair(string enc, out string a, out string b)
		{
			a = null;
			b = null;
			if (enc == null)
			{
				return false;
			}
			// "10,20" gives "10" and "20"; "10" alone is used for both sides.
			int comma = enc.IndexOf(',');
			if (comma < 0)
			{
				a = enc;
				b = enc;
			}
			else
			{
				a = enc.Substring(0, comma);
				b = enc.Substring(comma + 1);
			}
			return true;
		}

		/// <summary>
		/// Reads one encoded dimension: a number of pixels, or a number followed by %, %w, %h (of the reference rect)
		/// or %ss, %sl, %sw, %sh (of the screen's short side, long side, width, height).
		/// </summary>
		protected static bool ReadEncodedDimension(string enc, Rect reference, bool vertical, ref float result)
		{
			if (enc == null)
			{
				return false;
			}
			enc = enc.Trim();
			if (enc.Length == 0)
			{
				return false;
			}
			float basis = 1f;
			string number = enc;
			// "50%" of a reference 400 high gives 200 vertically; "1%ss" on a 1920 by 1080 screen
			// gives 10.8. An unknown unit or an unparsable number returns false and leaves result
			// unchanged.
			int pct = enc.IndexOf('%');
			if (pct >= 0)
			{
				number = enc.Substring(0, pct);
				string unit = enc.Substring(pct + 1).Trim();
				float sw = Screen.width;
				float sh = Screen.height;
				switch (unit)
				{
					// A bare % uses the reference height for vertical values and its width
					// otherwise.
					case "": basis = vertical ? reference.height : reference.width; break;
					case "w": basis = reference.width; break;
					case "h": basis = reference.height; break;
					case "ss": basis = Mathf.Min(sw, sh); break;
					case "sl": basis = Mathf.Max(sw, sh); break;
					case "sw": basis = sw; break;
					case "sh": basis = sh; break;
					default: return false;
				}
				basis /= 100f;
			}
			float value;
			if (!float.TryParse(number.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return false;
			}
			result = value * basis;
			return true;
		}

		static bool ReadPair(string enc, Rect reference, ref float x, ref float y)
		{
			string a, b;
			if (!SplitPair(enc, out a, out b))
			{
				return false;
			}
			bool rx = ReadEncodedDimension(a, reference, false, ref x);
			bool ry = ReadEncodedDimension(b, reference, true, ref y);
			// True when either side parsed; a side that failed keeps its previous value.
			return rx || ry;
		}

		/// <summary>
		/// Computes the size from the info, relative to the parent.
		/// </summary>
		public virtual void Redimension()
		{
			UIControlInfo i = info;
			if (i == null)
			{
				return;
			}
			Rect reference = GetParentRect();
			float w = _dimensions.width;
			float h = _dimensions.height;
			bool hasSize = i.size != null || i.width != null || i.height != null;
			// With no size in the info the control fills its parent, except a sprite that already
			// has a non-zero size.
			if (!hasSize && (!(this is UIControl_Sprite) || (w == 0 && h == 0)))
			{
				w = reference.width;
				h = reference.height;
			}
			string sa, sb;
			if (SplitPair(i.size, out sa, out sb))
			{
				ReadEncodedDimension(sa, reference, false, ref w);
				ReadEncodedDimension(sb, reference, true, ref h);
			}
			// width and height override the matching half of size.
			ReadEncodedDimension(i.width, reference, false, ref w);
			ReadEncodedDimension(i.height, reference, true, ref h);
			if (i.fitToParentWidth)
			{
				w = reference.width;
			}
			float dw = 0, dh = 0;
			if (ReadPair(i.sizeDeduction, reference, ref dw, ref dh))
			{
				// The deduction is taken after sizing: "85%,85%" in a 100 by 100 parent with "2,2"
				// gives 83 by 83.
				w -= dw;
				h -= dh;
			}
			_dimensions.width = w;
			_dimensions.height = h;
			if (i.preserveAspect)
			{
				// Sees the deducted size and runs before the limits below.
				DoPreserveAspect();
			}
			w = _dimensions.width;
			h = _dimensions.height;
			float limit = 0;
			// maxWidth and maxHeight scale both sides to keep the ratio: 300 by 100 with maxWidth
			// 150 becomes 150 by 50, while minWidth raises the width alone.
			if (ReadEncodedDimension(i.maxWidth, reference, false, ref limit) && w > limit)
			{
				h = h * limit / w;
				w = limit;
			}
			if (ReadEncodedDimension(i.maxHeight, reference, true, ref limit) && h > limit)
			{
				w = w * limit / h;
				h = limit;
			}
			if (ReadEncodedDimension(i.minWidth, reference, false, ref limit) && w < limit)
			{
				w = limit;
			}
			// maxSize caps the longer side, scaling both, and is read against the reference width.
			if (ReadEncodedDimension(i.maxSize, reference, false, ref limit) && Mathf.Max(w, h) > limit)
			{
				float s = limit / Mathf.Max(w, h);
				w *= s;
				h *= s;
			}
			_dimensions.width = w;
			_dimensions.height = h;
		}

		/// <summary>
		/// Computes the position inside the parent from info.align and info.offset.
		/// </summary>
		public virtual void Reposition()
		{
			UIControlInfo i = info;
			if (i == null)
			{
				return;
			}
			Rect reference = GetParentRect();
			// Align words combine, as in "topleft"; an axis without a word stays centred, left
			// beats right and top beats bottom.
			string align = i.align != null ? i.align.ToLowerInvariant() : "center";
			// Centred example: reference width 400 and control width 100 give x = 150, and offset
			// "10,0" then makes it 160.
			float x = (reference.width - _dimensions.width) * 0.5f;
			float y = (reference.height - _dimensions.height) * 0.5f;
			if (align.Contains("left"))
			{
				x = 0;
			}
			else if (align.Contains("right"))
			{
				x = reference.width - _dimensions.width;
			}
			if (align.Contains("top"))
			{
				y = 0;
			}
			else if (align.Contains("bottom"))
			{
				y = reference.height - _dimensions.height;
			}
			float ox = 0, oy = 0;
			// Offsets accept the same units as sizes, taken against the parent rect.
			ReadPair(i.offset, reference, ref ox, ref oy);
			_dimensions.x = x + ox;
			_dimensions.y = y + oy;
		}

		public virtual void Pack()
		{
			if (info != null && info.keepWithinView)
			{
				KeepWithinView();
			}
		}

		public virtual void DoPreserveAspect()
		{
		}

		public void Realign()
		{
			// Order matters: Reposition reads the new size, and Pack needs the final rect to keep
			// the control on screen.
			Redimension();
			Reposition();
			Pack();
			DrawCallChanged();
		}

		/// <summary>
		/// Moves the control so that its screen rect lies within the screen.
		/// </summary>
		protected void KeepWithinView()
		{
			Rect r = ComputeScreenRect();
			float dx = 0, dy = 0;
			// The right or bottom edge is pulled in first, then the left or top, so a control
			// larger than the screen ends with its left and top edges at 0.
			if (r.xMax > Screen.width)
			{
				dx = Screen.width - r.xMax;
			}
			if (r.x + dx < 0)
			{
				dx = -r.x;
			}
			if (r.yMax > Screen.height)
			{
				dy = Screen.height - r.yMax;
			}
			if (r.y + dy < 0)
			{
				dy = -r.y;
			}
			_dimensions.x += dx;
			_dimensions.y += dy;
		}

		/// <summary>
		/// Marks the owning draw call's mesh for rebuilding.
		/// </summary>
		public void DrawCallChanged()
		{
			UIControl_DrawCall dc = FindDrawCall();
			if (dc != null)
			{
				dc.MarkDirty();
			}
		}

		#endregion

		#region geometry and interaction

		/// <summary>
		/// Screen rect in pixels, origin at the top left, y down.
		/// </summary>
		public Rect ComputeScreenRect()
		{
			Vector2 p = globalPosition;
			return new Rect(p.x, p.y, _dimensions.width, _dimensions.height);
		}

		public bool ComputeClippingRect(out Rect r)
		{
			for (UIControl c = parent; c != null; c = c.parent)
			{
				// Uses the nearest ancestor with clipping enabled; the control's own flag is not
				// consulted.
				if (c.info != null && c.info.enableClipping)
				{
					r = c.ComputeScreenRect();
					return true;
				}
			}
			r = new Rect(0, 0, 0, 0);
			return false;
		}

		/// <summary>
		/// Position in the space of the nearest parent GameObject (a draw call's).
		/// </summary>
		public Vector2 ComputeGameObjectPosition()
		{
			// Relative to the nearest draw-call ancestor, never the control itself; with none it
			// is the screen position.
			UIControl_DrawCall dc = FindParent<UIControl_DrawCall>();
			Vector2 p = globalPosition;
			if (dc != null)
			{
				p -= dc.globalPosition;
			}
			return p;
		}

		public GameObject FindBestParentGameObject()
		{
			UIControl_DrawCall dc = FindParent<UIControl_DrawCall>();
			if (dc != null)
			{
				return dc.GetGameObject();
			}
			return UISystemRoot.root;
		}

		public float CalcZOffset()
		{
			float z = info != null ? info.zOffset : 0f;
			if (info != null && !string.IsNullOrEmpty(info.zOffsetId) && UIControlInfo.zOffsetFunc != null)
			{
				// zOffsetId adds a value looked up through UIControlInfo.zOffsetFunc when one is
				// installed.
				z += UIControlInfo.zOffsetFunc(info.zOffsetId);
			}
			return z;
		}

		public bool BranchVisible()
		{
			// Includes the control itself; any hidden ancestor hides the whole branch.
			for (UIControl c = this; c != null; c = c.parent)
			{
				if (!c.visible)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The highest interaction priority of this control and its ancestors.
		/// </summary>
		public int CalcInteractionPriority()
		{
			int p = 0;
			for (UIControl c = this; c != null; c = c.parent)
			{
				// Never below 0: a control and ancestors without priorities give 0.
				if (c.info != null && c.info.interactionPriority > p)
				{
					p = c.info.interactionPriority;
				}
			}
			return p;
		}

		/// <summary>
		/// A visible control may interact when its priority is above the highest one shown, or it lies in the branch that shows that one
		/// (a modal popup blocks what is under it, the top-most of popups at the same priority those beneath it).
		/// </summary>
		public bool CanInteract()
		{
			UIControl top = this;
			while (top.parent != null)
			{
				top = top.parent;
			}
			// A detached subtree falls back to UI.current.
			UI root = top as UI ?? UI.current;
			int current = root != null ? root.currentInteractionPriority : 0;
			UIControl owner = root != null ? root.currentInteractionOwner : null;
			UIControl c = this;
			// Stops on the owner if this control is the owner or lies under it, otherwise runs out
			// to null.
			while (c != null && c != owner)
			{
				c = c.parent;
			}
			// With no owner both sides are null, so every branch-visible control may interact.
			// Under a popup of priority 10, a control in the popup's branch passes, while a
			// priority-0 button elsewhere fails because 0 is not above 10.
			return BranchVisible() && (CalcInteractionPriority() > current || c == owner);
		}

		#endregion
	}
}

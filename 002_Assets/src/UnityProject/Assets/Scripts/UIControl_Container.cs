using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// Controller container.
	/// </summary>
	public class UIControl_Container : UIControl
	{
		
		//The list of all children in this controller.
		protected List<UIControl> children = new List<UIControl>();

		//A list of the children to be added once the current frame cycle is complete
		protected List<UIControl> addList;
		
		private bool forceUpdateChildrenThisFrame = false;

		/// <summary>
		/// Add the specified control.
		/// </summary>
		/// <param name="c">C.</param>
		/// <param name="realign">If set to <c>true</c> realign.</param>
		/// <param name="order">-1 is the end of the list; 0 is the top of the list</param>
		/// <typeparam name="T">Control Type</typeparam>
		public T Add <T> (T c, bool realign = true, int order = -1) where T : UIControl
		{
			if (c != null)
			{	
				if (c.parent != null)
				{
					Debug.LogError("Control already has a parent!");
					return null;
				}

				
				if (order >= 0 && order < this.children.Count)
				{
					this.children.Insert(order, c);
				}
				else if (this.info != null && !this.info.sortChildren)
				{
					this.children.Add(c);
				}
				else
				{
					float sortOrder = c.info.sortOrder;
					bool added = false;
					for (int i = 0; i < this.children.Count; i++)
					{
						if (this.children[i] != null && this.children[i].info != null && this.children[i].info.sortOrder > sortOrder)
						{
							this.children.Insert(i, c);
							added = true;
							break;
						}
					}
					if (!added)
					{
						this.children.Add (c);
					}
				}
				
				c.parent = this;
				c.OnAdd();
				
				if (realign)
				{
					c.Realign();
				}
				
				return c;
			}
			
			Debug.LogError("Attempted to add a null control!");
			return null;
		}
		
		public void AddToAddList(UIControl child)
		{
			if (child != null)
			{
				if (addList == null)
				{
					addList = new List<UIControl>();
				}
				addList.Add(child);
			}
		}
		
		/// <summary>
		/// Creates and adds a child
		/// <param name='id'>Control Type</param>
		/// </summary>
		public T CreateAndAddControl <T> (string id, bool realign = true) where T : UIControl
		{
			T c = UISystem.CreateControl<T>(id);
			if (c != null)
			{
				return Add(c, realign);
			}
			return null;
		}
		
		/// <summary>
		/// Creates and adds a child
		/// </summary>
		public UIControl CreateAndAddControl(string id, bool realign = true)
		{
			return CreateAndAddControl<UIControl>(id, realign);
		}
		
		/// <summary>
		/// Remove the specified control.
		/// </summary>
		/// <param name="c">C.</param>
		public void Remove(UIControl c, bool callOnRemove = true)
		{
			if (c != null)
			{
				if (this.children.Contains(c))
				{
					if (callOnRemove)
					{
						c.OnRemove();
					}
					
					c.parent = null;
					this.children.Remove(c);
				}
				else
				{
					Debug.LogError("The specified control does not belong to this container.");
				}
			}
		}

		/// <summary>
		/// Removes all children of this controller
		/// </summary>
		public void RemoveAll()
		{
			while(children.Count > 0)
			{
				Remove(children[0]);
			}
		}
		
		public void RemoveChildrenOfType<T>() where T : UIControl
		{
			for (int i = 0; i < children.Count; i++)
			{
				if (children[i] != null && children[i] is T)
				{
					Remove(children[i]);
					i -= 1;
				}
			}
		}
		
		/// <summary>
		/// Determines whether this instance contains the specified control as an immediate child.
		/// </summary>
		/// <returns><c>true</c> if this instance contains the specified child; otherwise, <c>false</c>.</returns>
		/// <param name="c">The child controller to check for.</param>
		public bool Contains(UIControl c)
		{
			return this.children.Contains(c);
		}
		
		/// <summary>
		/// Called when this is added to the stage.
		/// </summary>
		/// <remarks>This gets called after this is added to the stage, but before any children have been added. Therefore, 
		/// this will be on the stage, but the children will not.</remarks>
		public override void OnAdd ()
		{
			base.OnAdd ();
			
			//Add all the children to the stage
			for (int i = 0; i < this.children.Count; i++)
			{
				UIControl c = this.children[i];
				c.OnAdd();
			}
		}
		
		/// <summary>
		/// Called when this is removed from the stage.
		/// </summary>
		/// <remarks>Called right after removing this from the stage.</remarks>
		public override void OnRemove()
		{
			base.OnRemove();
			
			//Notify all the children of the removal
			if (this.children != null)
			{
				for (int i = 0; i < this.children.Count; i++)
				{
					UIControl c = this.children[i];
					c.OnRemove();
				}
			}
		}
		
		/// <summary>
		/// Called each frame
		/// </summary>
		/// <remarks>Updates all of the children</remarks>
		public override void Update()
		{
			//Add any children about to be added and clear the add list
			if (addList != null)
			{
				for (int i = 0; i < addList.Count; i++)
				{
					this.Add(addList[i]);
				}
				addList = null;
			}
			base.Update();
			if (info.updateChildren || forceUpdateChildrenThisFrame == true)
			{
				this.UpdateChildren();
			}
		}
		
		/// <summary>
		/// Updates all controls in this Container on the next update regardless of 'info.updateChildren'
		/// </summary>
		public void ForceUpdateChildrenThisFrame()
		{
			forceUpdateChildrenThisFrame = true;
		}
		
		/// <summary>
		/// Updates the children.
		/// </summary>
		public void UpdateChildren()
		{
			for (int i = 0; i < this.children.Count; i++)
			{
				UIControl c = this.children[i];
				if (c != null)
				{
					c.Update();
				}
			}
			forceUpdateChildrenThisFrame = false;
		}
		
		/// <summary>
		/// Initialize the specified UIControlInfo.
		/// </summary>
		/// <param name='info'> UIConstrolInfo </param>
		public override void Init(UIControlInfo info)
		{
			_info = info;
			
			int childCount = info.combinedChildrenCount;
			List<UIControl_Container> specialControlsToAdd = null; 
			
			for (int i = 0; i < childCount; i++)
			{
				UIControlInfo childInfo = info.GetCombinedChild(i);
				
				if (childInfo.type == "alt_setup")
				{
					continue;
				}
				
				if (((int)UISystem.qualitySetting) < 1)
				{
					if (childInfo.metadata != null && childInfo.metadata.Contains("high_quality"))
					{
						continue;
					}
				}
				
				UIControl childControl = UISystem.CreateControl<UIControl>(childInfo);
				
				bool specialAdd = childInfo.type == "add_to";
				if (specialAdd == false)
				{
					Add(childControl, false);
				}
				else
				{
					UIControl_Container childContainer = childControl as UIControl_Container;
					if (childContainer != null)
					{
						if (specialControlsToAdd == null)
						{
							specialControlsToAdd = new List<UIControl_Container>();
						}
						specialControlsToAdd.Add(childContainer);
					}
					else
					{
						Debug.LogError("add_to must be a container");
					}
				}
			}
			
			if (specialControlsToAdd != null)
			{
				for (int i = specialControlsToAdd.Count-1; i >= 0; i--)
				{
					UIControl_Container specialControl = specialControlsToAdd[i];
					
					UIControl_Container targetControl = FindControl<UIControl_Container>(specialControl.info.id);
					if (targetControl != null)
					{
						for (int j = 0 ; j < specialControl.ChildCount(); j++)
						{
							specialControl.children[j].parent = null;
							targetControl.Add(specialControl.children[j], false);
						}
					}
					else
					{
						Debug.LogError("<add_to id=\""+specialControl.info.id+"\"> control not found.");
					}
				}
			}
			
			if (info.text != null && info.text.Length > 0)
			{
				SetTextInChildLabels(info.text);
			}
			
			if (info.textId != null && info.textId.Length > 0)
			{
				SetTextIdInChildLabels(info.textId);
			}
			
			BaseInit(info);
			
			ProcessAltSetup();
		}
		
		/// <summary>
		/// Redimensions the controller
		/// </summary>
		public override void Redimension()
		{
			base.Redimension();
			RedimensionChildren();
		}
		
		/// <summary>
		/// Redimensions the children
		/// </summary>
		protected void RedimensionChildren()
		{
			for (int i = 0; i < this.children.Count; i++)
			{
				UIControl c = this.children[i];
				c.Redimension();
			}
		}
		
		/// <summary>
		/// Repositions the children and then the controller.
		/// </summary>
		public override void Reposition()
		{
			//First, move the children.
			for (int i = 0; i < this.children.Count; i++)
			{
				UIControl c = this.children[i];
				c.Reposition();
			}
			
			base.Reposition();
		}
		
		/// <summary>
		/// Packs the children and then this instance
		/// </summary>
		public override void Pack()
		{
			//First, pack the children.
			for (int i = 0; i < this.children.Count; i++)
			{
				UIControl c = this.children[i];
				c.Pack();
			}
			
			FitChildren();
			
			if (info.keepWithinView)
			{
				KeepWithinView();
			}
		}
		
		/// <summary>
		/// Fits the children because of info.fitChildren
		/// </summary>
		/// <remarks>Sets the size of this contoller so that it will fit all its child controllers. 
		/// Sets x = 0 and y = 0.</remarks>
		protected void FitChildren()
		{
			if (info.fitChildren)
			{
				UIChildrenBounds bounds = new UIChildrenBounds(this);
				this.Accept(bounds);
				Rect rect = bounds.bounds;
				rect.x = 0;
				rect.y = 0;
				dimensions = rect;
				
				base.Reposition();
			}
		}
		
		/// <summary>
		/// Sets the text in labels by its id
		/// </summary>
		public void SetTextIdInChildLabels(string textId)
		{
			SetTextInChildLabels(UIText.Get(textId));
		}
		
		/// <summary>
		/// Sets the text in a child label
		/// </summary>
		public void SetTextInChildLabels(string s)
		{
			if (s == null)
			{
				s = string.Empty;
			}
			List<UIControl_Label> labels = this.FindControls<UIControl_Label>();
			if (labels != null)
			{
				for (int i = 0; i < labels.Count; i++)
				{
					UIControl_Label label = labels[i];
					label.text = s;
				}
			}
		}
		
		/// <summary>
		/// Finds a control with the specified id.
		/// </summary>
		/// <returns>The control.</returns>
		/// <param name="id">Identifier.</param>
		public T FindControl <T> (string id, bool recursive = true) where T : UIControl
		{
			if (this is T && this.id == id)
			{
				return this as T;
			}
			
			if (this.children != null)
			{
				foreach (UIControl c in this.children)
				{
					if (c.id == id)
					{
						if (c is T)
						{
							return (T)c;
						}
						else
						{							
							Debug.LogWarning("Found a controller with id: '" + id + "', but its type is " + c.GetType().ToString() + " instead of " + typeof(T).ToString());
						}
					}
					
					if (recursive && c is UIControl_Container)
					{
						UIControl c2 = ((UIControl_Container)c).FindControl<T>(id, true);
						if (c2 != null)
						{
							return (T)c2;
						}
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Finds the first control of the specified type
		/// </summary>
		public T FindControl<T>(bool recursive = true) where T : UIControl
		{
			if (this is T)
			{
				return this as T;
			}
			
			for (int i = 0; i < children.Count; i++)
			{
				UIControl c = children[i];
				
				if (c is T)
				{
					return (T)c;
				}
				
				if (recursive && c is UIControl_Container)
				{
					UIControl c2 = ((UIControl_Container)c).FindControl<T>(true);
					if (c2 != null)
					{
						return (T)c2;
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Finds all the controls of the specified type
		/// </summary>
		public List<T> FindControls<T> (List<T> listToAddTo = null, bool recursive = true) where T : UIControl
		{
			if (listToAddTo == null)
			{
				listToAddTo = new List<T>();
			}
			
			if (this is T)
			{
				listToAddTo.Add(this as T);
			}
			
			for(int i = 0; i < children.Count; i++)
			{
				UIControl c = children[i];
				
				if (recursive && c is UIControl_Container)
				{
					((UIControl_Container)c).FindControls<T>(listToAddTo);
				}
				else
				{
					if (c is T)
					{
						listToAddTo.Add(c as T);
					}
				}
			}
			
			return listToAddTo;
		}

		
		/// <summary>
		/// To the string.
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString ()
		{
			string str = base.ToString ();
			__toStringTabs++;
			foreach (UIControl c in children)
			{
				str += c.ToString();
			}
			__toStringTabs--;
			return str;
		}
		
		/// <summary>
		/// Runs visitor.visit on this and all our children.
		/// </summary>
		/// <param name="visitor">Visitor.</param>
		public override VisitResult Accept(UIControlVisitor visitor, int depth = 0)
		{
			VisitResult vr = base.Accept(visitor, depth);
			
			if (vr == VisitResult.Abort)
			{
				return VisitResult.Abort;
			}
			else if (vr == VisitResult.SkipBranch)
			{
				return VisitResult.Continue;
			}
			
			depth += 1;
			for (int i = 0; i < children.Count; i++)
			{
				UIControl c = children[i];
				vr = c.Accept(visitor, depth);
				
				if (vr == VisitResult.Abort)
				{
					return VisitResult.Abort;
				}
			}
			return VisitResult.Continue;
		}
		
		public delegate bool CollideFunc(UIControl control, Vector2 pos);
		
		public CollideFunc customCollideFunc = null;
		
		public static bool DefaultCollideFunc(UIControl control, Vector2 pos)
		{
			Rect r = control.ComputeScreenRect();
			
			if (r.x <= pos.x && r.y <= pos.y && r.x + r.width >= pos.x && r.y + r.height >= pos.y)
			{
				return true;
			}
			
			return false;
		}
		
		public UIControl GetChildByIndex(int index)
		{
			return children[index];
		}
		
		public int ChildCount()
		{
			return children != null ? children.Count : 0;
		}
		
		public bool Collide(Vector2 pos)
		{
			if (customCollideFunc == null)
			{
				return DefaultCollideFunc(this, pos);
			}
			else
			{
				return customCollideFunc.Invoke(this, pos);
			}
		}
		
		public override void OnBecomeVisible()
		{
			base.OnBecomeVisible();
			
			foreach(UIControl c in children)
			{
				c.OnBecomeVisible(); 
			}
		}
		
		public void RemoveHandlersOfTypeRecursively<T>() where T : UIControlHandler
		{
			this.RemoveHandlersOfType<T>();
			
			if (children == null)
			{
				return;
			}
			
			foreach (UIControl child in children)
			{
				UIControl_Container subCon = child as UIControl_Container;
				if (subCon != null)
				{
					subCon.RemoveHandlersOfTypeRecursively<T>();
				}
				else
				{
					child.RemoveHandlersOfType<T>();
				}
			}
		}
		
		public List<T> FindHandlers <T> (bool recursively = true, List<T> addTo = null) where T : UIControlHandler
		{
			if (addTo == null)
			{
				addTo = new List<T>();
			}
			
			for (int i = 0; handlers != null && i < handlers.Count; i++)
			{
				T h = handlers[i] as T;
				if (h != null)
				{
					addTo.Add(h);
				}
			}
			
			for (int i = 0; recursively && children != null && i < children.Count; i++)
			{
				UIControl_Container c = children[i] as UIControl_Container;
				if (c != null)
				{
					c.FindHandlers<T>(true, addTo);
				}
			}
			return addTo;
		}
		
		public override T FindHandler <T> ()
		{
			T h = base.FindHandler<T>();
			if (h == null)
			{
				for (int i = 0; children != null && i < children.Count; i++)
				{
					if (children[i] != null)
					{
						h = children[i].FindHandler<T>();
					}
					if (h != null)
					{
						break;
					}
				}
			}
			return h;
		}
		
		public bool IsTapped()
		{
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2) || Input.GetMouseButtonDown(3))
			{
				Vector2 v = Input.mousePosition;
				v.y = Screen.height - v.y;
				if (this.Collide(v))
				{
					return true;
				}
			}	
			return false;
		}
		
		public bool IsInputOver()
		{
			if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2) || Input.GetMouseButton(3))
			{
				Vector2 v = Input.mousePosition;
				v.y = Screen.height - v.y;
				if (this.Collide(v))
				{
					return true;
				}
			}	
			return false;
		}
		
		
		/// <summary>
		/// Resolves the setup for this control.
		/// </summary>
		public void ProcessAltSetup()
		{
			_altSetupInfo = null;
			
			bool found = false;
			for (int i = 0; i < info.combinedChildrenCount; i++)
			{
				if (info.GetCombinedChild(i).type == "alt_setup")
				{
					found = true;
					break;
				}
			}
			if (found == false)
			{
				return;
			}
			
			
			List<string> altSetups = null;
			
			for (UIControl_Container c = this; c != null; c = c.parent)
			{
				c.info.GetAltSetups(ref altSetups);
			}
			
			if (altSetups == null || altSetups.Count <= 0)
			{
				return;
			}
			
			for (int i = 0; i < altSetups.Count; i++)
			{
				//dedupe
				for (int j = i+1; j < altSetups.Count; j++)
				{
					if (altSetups[i] == altSetups[j])
					{
						altSetups.RemoveAt(j);
						j -= 1;
					}
				}
			}
			
			for (int i = 0; i < altSetups.Count; i++)
			{
				UIControlInfo specialControls = _info.FindCombinedChild(altSetups[i]);
				if (specialControls != null)
				{
					if (_altSetupInfo == null)
					{
						UIControlInfo newInfo = specialControls.SpecialCopy();
						newInfo.id = null;
						newInfo.baseInfo = info;
						_altSetupInfo = newInfo;
					}
					else
					{
						UIControlInfo newInfo = specialControls.SpecialCopy();
						newInfo.id = null;
						newInfo.baseInfo = _altSetupInfo;
						_altSetupInfo = newInfo;
					}
				}
			}
			
		}
	}
}

using Priralin;
using UnityEngine;
using System.Collections.Generic;

public class RenderObject
{
	protected DEObject deObject;

	//
	// Tree related data members
	//

	protected RenderObject parent;

	protected List<RenderObject> children;

	protected List< RenderObject > removeList;

	protected List< RenderObjectHandler > handlers;

	//
	// This is our index into the manager.. So when we work with a render object, we don't have
	// to search for it in the RenderObjectManager.. we can know right away
	//
	public int 	_listIndex = -1;
	
	public RenderObject( DEObject o ) 
	{
		deObject = o;
	}

	public DEObject GetDEObject()
	{
		return deObject;
	}

	public void SetDEObject( DEObject deObject )
	{
		this.deObject = deObject;
	}

	//
	// Child adder: make sure the child isn't on someone's else's list! 
	//
	public void AddChild( RenderObject child )
	{
		if ( child.parent != null )
		{
			// This only logs; the child is still attached to this object below.
			DEDebug.LogError.Invoke( "Object already has a parent!" );
		}

		child.parent = this;

		if ( children == null )
			children = new List< RenderObject >();

		children.Add( child );
	}

	//
	// Add/remove a handler from our tree, using the interface RenderObjectHandler
	//
	public void AddHandler( RenderObjectHandler handler )
	{
		if ( handler.owner != null )
		{
			// Unlike AddChild, a handler that already has an owner is refused.
			DEDebug.LogError.Invoke( "handler already has an owner!" );

			return;
		}

		if ( handlers == null )
			handlers = new List< RenderObjectHandler >();

		handlers.Add( handler );

		handler.owner = this;
	}

	//
	// Remove the specified handler
	//
	public bool RemoveHandler( RenderObjectHandler handler )
	{
		if ( handlers != null && handler != null && handlers.Remove( handler ) )
		{
			// The owner is cleared only when the handler was actually in this list.
			handler.owner = null;

			return true;
		}

		return false;
	}

	//
	// Find the first handler that matches the type specified
	//
	public T FindFirstHandler< T >() where T: RenderObjectHandler
	{
		for ( int i = 0; handlers != null && i < handlers.Count; ++i )
		{
			if ( handlers[ i ] is T )
			{
				return handlers[ i ] as T;
			}
		}

		return null;
	}

	//
	// Find the first handler that matches the type specified, remove it from the list
	// and return it
	//
	public T RemoveFirstHandlerOfType< T >() where T: RenderObjectHandler
	{
		T handler = FindFirstHandler< T >();

		if ( handler != null )
		{
			RemoveHandler( handler );

			return handler;
		}

		return null;
	}

	//
	// Remove the specified child
	//
	public void RemoveChild( RenderObject obj )
	{
		if ( children != null && obj != null )
		{
			obj.parent = null;

			children.Remove( obj );
		}
	}

	//
	// Find the first render object of the specified type, remove it from the list and return
	//
	public T RemoveFirst< T >() where T: RenderObject
	{
		T child = GetFirstChild< T >();

		// When no child of type T exists, this gets null and does nothing, and null is returned.
		RemoveChild( child );

		return child;
	}

	//
	// Find the first child of type <T>
	//
	public T GetFirstChild< T >() where T: RenderObject
	{
		if ( children != null )
		{
			for ( int i = 0; i < children.Count; ++i )
			{
				T child = children [ i ] as T;

				if ( child != null )
				{
					return child;
				}
			}
		}

		return null;
	}

	//
	// Shutdown
	//
	public virtual void Shutdown()
	{
		if ( children != null )
		{
			// Children are shut down before the fields are cleared, and only then is this object
			// removed from the manager.
			for ( int i = 0; i < children.Count; ++i )
			{
				children[ i ].Shutdown();
			}
		}

		parent = null;
		children = null;
		deObject = null;

		RenderObjectManager.Remove( this );
	}

	//
	// Shut down and remove every child of the specified type
	//
	public void ShutdownAndRemoveChildrenOfType<T>() where T: RenderObject
	{
		if ( children != null )
		{
			for ( int i = 0; i < children.Count; ++i )
			{
				if ( children[ i ] is T )
				{
					children[ i ].Shutdown();
					children.RemoveAt(i);
					// Restarts the scan at index 0 after each removal, because ++i turns -1 into
					// 0, so no child is skipped when the list shifts.
					i = -1;
				}
			}
		}
	}

	//
	// Removes this RenderObject from its parent
	//
	public virtual void RemoveFromTree()
	{
		if ( parent != null )
		{
			parent.RemoveChild( this );
		}
	}

	//
	// Update this object, and its children
	//
	public virtual void Update()
	{
		UpdateChildrenAndHandlers();
	}
	
	public void UpdateChildrenAndHandlers()
	{
		if ( children != null )
		{
			// Rechecks children on every pass, since a child's Update may shut this object down
			// and null the list.
			for ( int i = 0; children != null && i < children.Count; ++i )
			{
				if ( children[ i ] != null )
				{
					children[ i ].Update();
				}
			}
		}

		if ( handlers != null )
		{
			List< RenderObjectHandler > removeMe = null;

			for ( int i = 0; i < handlers.Count; ++i )
			{
				if ( !handlers[ i ].Update() )
				{
					if ( removeMe == null )
					{
						removeMe = new List< RenderObjectHandler >();
					}

					removeMe.Add( handlers[ i ] );
				}
			}

			// Handlers whose Update returns false are removed only after the loop, so the list is
			// not changed while it is being walked.
			for ( int i = 0; removeMe != null && i < removeMe.Count; ++i )
			{
				handlers.Remove( removeMe[i] );
			}
		}
	}


	//
	// Check for resolution changes, etc..
	//
	public virtual void Reposition()
	{
		if ( children != null )
		{
			for ( int i = 0; i < children.Count; ++i )
			{
				children[ i ].Reposition();
			}
		}
	}

	//
	// Apply a tint color to this subtree
	//
	public virtual void ApplyTintColor( Color tintColor )
	{
		if ( children != null )
		{
			for ( int i = 0; i < children.Count; ++i )
			{
				children[ i ].ApplyTintColor( tintColor );
			}
		}
	}

	//
	// Force a subtree rebuild..
	//
	public virtual void Recreate()
	{
		if ( children != null )
		{
			for ( int i = 0; i < children.Count; ++i )
			{
				children[ i ].Recreate();
			}
		}
	}

	//
	// Set object as selected or deselected
	//
	public virtual void SetSelected( bool b )
	{
		if ( children != null )
		{
			for ( int i = 0; i < children.Count; ++i )
			{
				children[ i ].SetSelected( b );
			}
		}		
	}

	public void EnableArrows( bool b )
	{
		if ( b )
		{
			if ( GetFirstChild< RenderObject_SelectionArrows >() == null )
			{
				if ( deObject != null)
				{
					if(deObject.spreadsheet.allowRepositioning)
					{
						if( (Game.currentScreen is GameScreen_Town_Home) || ( Game.currentScreen is GameScreen_Town_CityPlanner ) )
						{
							AddChild( new RenderObject_SelectionArrows( deObject ) );
							return;
						}
					}

				}
			}
			else
			{
				// Arrows already exist, so nothing is added or removed.
				return;
			}
		}

		// GetFirstChild is called again after each removal, so every arrows child is shut down and
		// removed, not just the first.
		for ( RenderObject_SelectionArrows arrows = GetFirstChild< RenderObject_SelectionArrows >(); arrows != null;
				arrows = GetFirstChild< RenderObject_SelectionArrows >() )
		{
			arrows.Shutdown();

			RemoveChild( arrows );
		}
	}

	public virtual Priralin.UIControl_DrawCall GetDrawCall()
	{
		return null;
	}

	/*
	 * Normalized to map size (-50 to 50 appx, if the map is 100x100)
	 */
	public static float ComputeZOffset( Vector2 position, float farZOffset = 173.018f, float nearZOffset = -973.02f )
	{
		// Worked example with the defaults: totalRange = 173.018 - (-973.02) = 1146.038. At (0,0),
		// val = 0.5, giving 173.018 - 573.019 = -400.001. At (50,0), val = 0, giving farZOffset;
		// at (-50,0), val = 1, giving nearZOffset.
		float totalRange = farZOffset - nearZOffset;

		float val = 50 - position.x + position.y;
		val /= 100f;
		val = farZOffset - val * totalRange;

		return val;
	}

	/*
	 * multiply original z value by 3.  It turns out a lot more of the map are using
	 * tile1x1 as their base art, compared with tile1x3, so making the z offset scaled
	 * by 3 makes tile1x1 objects look right.  Scenery is maintaining it's artwork manually,
	 * probably by making height == width.
	 */
	public static float ComputeZOffset( Vector3 position, float farZOffset = 173.018f, float nearZOffset = -973.02f )
	{
		float totalRange = farZOffset - nearZOffset;

		// Same mapping as the Vector2 overload, but z counts three times as much as y.
		float val = 50 - position.x + 3f * position.z +  position.y;
		val /= 100f;
		val = farZOffset - val * totalRange;

		return val;
	}

	
	//
	// Some objects will update selected status outside of this manager, like towers
	// so give a manager a chance to determine this
	//
	public virtual void UpdateSelected()
	{
		
	}

	public virtual Priralin.UIControl_DrawCall CreateGhostedVersion( Vector2 direction )
	{
		return null;
	}

	protected static GameObject InstantiatePrefabUnderGameObject ( Transform parent, string prefabPath, string name )
	{
		GameObject go = Object.Instantiate(Resources.Load(prefabPath)) as GameObject;
		
		// go is null when the loaded asset is not a GameObject.
		if ( go != null )
		{
			// The local transform is reset so the instance sits at the parent's origin with unit
			// scale and no rotation.
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.transform.localRotation = Quaternion.identity;
			go.name = name;
			Renderer renderer = go.GetComponent<Renderer>();
			if(renderer != null)
			{
			renderer.sortingLayerName = "Particles";
			}
			else
			{
			    // The instance is still returned when it has no Renderer.
			    DEDebug.LogError.Invoke("Prefab not setup properly: " + prefabPath);
			}
		}
		return go;		
	}
}

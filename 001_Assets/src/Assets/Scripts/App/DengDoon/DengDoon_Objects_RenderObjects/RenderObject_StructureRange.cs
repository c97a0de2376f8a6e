using UnityEngine;
using Priralin;

//=============================================================================
public class RenderObject_StructureRange : RenderObject
{
	public delegate float RangeFunc(); //  get the structure's range

	// member variables
	protected UIControl_DrawCall drawCall;
	private RangeFunc rangeFunc;
	private float lastRange;
	private Color color;

	//=============================================================================
	public RenderObject_StructureRange(DEObject owner, RangeFunc rangeFunc, Color color) : base(owner)
	{
		Init(owner, rangeFunc, color);
	}
	
	public RenderObject_StructureRange(DEObject owner, RangeFunc rangeFunc = null) : base(owner)
	{
		Init(owner, rangeFunc, Color.white);
	}

	//=============================================================================
	protected virtual string controlName
	{
		get { return "groundCircle"; }
	}
	
	//=============================================================================
	protected virtual float range
	{
		get { return rangeFunc(); }
	}

	//=============================================================================
	protected virtual Color tintColor
	{
		get { return color; }
	}

	//=============================================================================
	private void Init(DEObject owner, RangeFunc rangeFunc, Color color)
	{	
		this.color = color;
		this.rangeFunc = rangeFunc ?? (() => deObject.spreadsheet.attackRange);
	}

	//=============================================================================
	protected void CreateDrawCall()
	{
		if (drawCall != null)
		{
			return;
		}

		drawCall = UISystem.CreateControl<UIControl_DrawCall>(controlName);
		if (drawCall != null && Map.mapRoot != null)
		{
			// make circle grow out and fade in
			drawCall.AddHandler(new UIHandler_AlphaFadeIn());
			drawCall.AddHandler(new UIHandler_ScaleIn());
			
			Map.mapRoot.Add(drawCall);

			UpdatePosition();
		}
	}

	//=============================================================================
	public void UpdatePosition()
	{
		if (drawCall != null)
		{
			UISprite sprite = drawCall.FindControl<UIControl_Sprite>().GetSprite();
			drawCall.FindControl<UIControl_Sprite>().MakeInfoUnique().SetColor(tintColor);

			float diameter = 2.0f;
			Vector2 size = new Vector2(
				sprite.originalWidth * (range / diameter) * 0.725f,
				sprite.originalHeight * (range / diameter) * 0.725f);

			drawCall.info.size = size.x + "," + size.y;
			drawCall.info.zOffset = 191.0f;
			Vector2 s = Map.MapToUI(deObject.position2D);
			drawCall.info.offset = s.x + "," + s.y;
			drawCall.position = new Vector2(s.x, s.y);
			drawCall.Realign();
		}
	}

	//=============================================================================
	private void DestroyDrawCall()
	{
		if(drawCall != null)
		{
			drawCall.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			drawCall.AddHandler(new UIHandler_ScaleUp());

			drawCall = null;
		}
	}

	//=============================================================================
	/// <summary>
	/// Instruct the render object to destroy itself
	/// </summary>
	public override void Shutdown()
	{
		DestroyDrawCall();
		base.Shutdown();
	}

	//=============================================================================
	public override void Update()
	{
		base.Update();

		// Display the ranges of the defensive structure that the user has selected in a Structure Group
		// OR the defensive structure that the user is currently moving
        bool isShowing = false;
        
		if (Input_StructureMovement.GetSelectedStructures().Contains(deObject as DEObject_Structure) || 
		    Input_StructureMovement.GetMovingStructures().Contains(deObject as DEObject_Structure))
		{
			isShowing = true;
		}

		// DE-1589: cloaked units cannot display their own range, even if they are selected. They can
        // display their cloaked indicators though. 
		if(RenderObject_Structure.ShouldRenderCloakedVersion(deObject))
		{
			isShowing = false;
		}

		if (PlayerPrefs.GetInt("DebugRender.Ranges", 0) == 1) {
			DebugRender.DrawCircle(deObject.position2D, range, Color.red, 150);
		}

        // If the defensive structure range changes (someone else selects an upgrade while we are moving) do an
        // Fade Out
		if (drawCall != null && lastRange != rangeFunc())
		{
			DestroyDrawCall();
		}

        // Show if current render object is selected and has not fired a Fade Out
		if (isShowing && drawCall == null)
		{
            // Display the range of the defensive structure
			CreateDrawCall();
            UpdatePosition();
			lastRange = rangeFunc();
		}
        else if(!isShowing && drawCall != null)
        {
            // Fade the range of the defensive structure out
            DestroyDrawCall();
        }
	}

	//=============================================================================
	public override void Reposition()
	{
		UpdatePosition();
		base.Reposition();
	}
}

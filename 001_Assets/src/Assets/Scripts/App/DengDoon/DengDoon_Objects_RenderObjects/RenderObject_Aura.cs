using UnityEngine;
using Priralin;

//=============================================================================
// The aura's circle on the ground, in its tint, for as long as the aura lives
public class RenderObject_Aura : RenderObject_StructureRange
{
	//=============================================================================
	public RenderObject_Aura(DEObject_Aura aura) : base(aura, () => aura.radius, aura.theTintColor)
	{
	}

	//=============================================================================
	protected override Color tintColor
	{
		get { return (deObject as DEObject_Aura).theTintColor; }
	}

	//=============================================================================
	public override void Update()
	{
		UpdateChildrenAndHandlers();

		if (drawCall == null)
		{
			CreateDrawCall();
		}
		UpdatePosition();
	}
}

/// <summary>
/// Road block trap with its own type id and spreadsheet name. Activate does only what the trap base
/// does, and the reveal hook is overridden with an empty body, so becoming visible adds no sound or
/// effect.
/// </summary>
public class DEObject_RoadBlock : DEObject_Trap {
	
	// ------------------------------------------------------------
	// identification
	// ------------------------------------------------------------
	
	public override string	objectTypeId
	{
		get { return "road_block"; }
	}
	public override string	spreadsheetName
	{
		get { return "Structure_RoadBlock"; }
	}
	
	// ------------------------------------------------------------
	// activation (trigger point invokes Activate)
	// ------------------------------------------------------------

	public	override	void	Activate()
	{
		base.Activate();
	}

	protected	override	void	OnBecameVisible()
	{
	}
}

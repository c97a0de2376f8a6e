/// <summary>
/// Draws a research facility with a research countdown and progress bar as children.
/// </summary>
public class RenderObject_ResearchFacility : RenderObject_Structure {
	public RenderObject_ResearchFacility(DEObject_ResearchFacility obj) : base(obj) {
		AddChild(new RenderObject_TimeDisplay_Research(obj));
		AddChild(new RenderObject_ProgressBar_Research(obj));
	}
}

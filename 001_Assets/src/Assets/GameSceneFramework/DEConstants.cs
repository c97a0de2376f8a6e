/// <summary>
/// Constants of the game simulation.
/// </summary>
public static class DEConstants
{
	/// <summary>
	/// The simulation runs at a fixed 60 cycles per second; this is the time one cycle stands for.
	/// </summary>
	public const float cDeltaTime60Fps = 1.0f / 60.0f;
}

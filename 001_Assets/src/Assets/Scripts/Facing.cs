/// <summary>
/// The eight directions a sprite animation can face (None: no facing).
/// </summary>
public enum Facing
{
	None,
	NorthEast,
	East,
	SouthEast,
	South,
	SouthWest,
	West,
	NorthWest,
	North,
}

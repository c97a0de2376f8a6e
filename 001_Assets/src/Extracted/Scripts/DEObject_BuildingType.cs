/// <summary>
/// Kinds of building the training queue looks up.
/// </summary>
public enum DEObject_BuildingType
{
	Barracks,
}

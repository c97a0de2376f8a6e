namespace Priralin
{
	/// <summary>
	/// Atlases by resource path, loaded once.
	/// </summary>
	public static class UITextureAtlasCache
	{
		public static UITextureAtlas Get(string atlasPath)
		{
			return UISystem.GetAtlasFromPath(atlasPath);
		}
	}
}

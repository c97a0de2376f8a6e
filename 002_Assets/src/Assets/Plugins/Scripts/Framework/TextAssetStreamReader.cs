using System.IO;
using UnityEngine;

/// <summary>
/// Extends IO.StreamReader with methods to read from text assets (e.g. from Resources directory).
/// <see cref="StreamReader"/>
/// </summary>
public class TextAssetStreamReader : StreamReader
{
	/// <summary>
	/// Returns a TextAssetStreamReader created from a text asset
	/// </summary>
	public static TextAssetStreamReader Create(TextAsset textAsset)
	{
		if (textAsset == null)
		{
			Debug.Log("TextAsset is null");
			return null;
		}

		Stream stream = new MemoryStream(textAsset.bytes);
		if (stream == null)
		{
			Debug.Log("Error creating MemoryStream from text: " + textAsset.text);
			return null;
		}

		return new TextAssetStreamReader(stream);
	}
	
	/// <summary>
	/// Returns a TextAssetStreamReader created either from the built-in Resources directory or as
	/// a TextAsset linked to the Unity project (e.g. ConfigParser.txt), or null if textAssetPath
	/// does not refer to a loadable asset.
	/// </summary>
	/// <param name="textAssetPath">
	/// this must be a path into the Resource directory, as described by the resource manager, without extension(no .txt), e.g.
	/// "ConfigParser"
	/// See: http://unity3d.com/support/documentation/ScriptReference/Resources.Load.html
	/// </param>
	public static TextAssetStreamReader Create(string textAssetPath)
	{
		TextAsset textAsset = Resources.Load(textAssetPath) as TextAsset;
		if (textAsset == null)
		{
			Debug.LogError("Failed loading TextAsset: " + textAssetPath);
			return null;
		}
		
		TextAssetStreamReader reader = Create(textAsset);
		
		Resources.UnloadAsset(textAsset);

		return reader;
	}
	
	private TextAssetStreamReader(Stream stream) : base(stream)
	{
    }
}

/*
 * Groups an atlas's sprites into named animations for one base name, reading ids shaped like
 * base_anim_frame. The constructor filters the sprites and buckets them, then SortAnims orders
 * each bucket by its numeric frame suffix. GetCached keeps one instance per atlasPath+baseName in
 * a static dictionary until ResetCache. CreateUncached builds from an atlas it is given, with no
 * cache entry and a null atlasPath.
 */
using Priralin;
using UnityEngine;
using System.Collections.Generic;

public class SpriteAnimData
{
    /// <summary>
    /// Keys are lowercased animation names; each list holds frames sorted by frame number.
    /// </summary>
    public Dictionary<string, List<Priralin.UISprite>> anims = new Dictionary<string, List<Priralin.UISprite>>();

    public string atlasPath;
    public Priralin.UITextureAtlas atlas;
    private string _baseName;

    private SpriteAnimData(Priralin.UITextureAtlas atlas, string atlasPath, Priralin.UISprite[] sprites, string baseName)
    {
        this.atlas = atlas;
        this.atlasPath = atlasPath;
        this._baseName = baseName;

        foreach (var s in sprites)
        {
            if (s == null)
            {
                continue;
            }

            string[] parts = s.id.Split('_');
            // An id needs at least three underscore-separated parts, and its first part must equal
            // baseName exactly, with case mattering.
            if (parts.Length < 3)
            {
                continue;
            }

            if (parts[0] != baseName)
            {
                continue;
            }

            // The animation name is everything between the first and last underscore, lowercased,
            // so it can contain underscores: "hero_Walk_Left_03" gives "walk_left".
            string animName = s.id.Substring(s.id.IndexOf('_') + 1, s.id.LastIndexOf('_') - s.id.IndexOf('_') - 1).ToLower();

            // The list is created before the frame suffix is checked, so an animation name can map
            // to an empty list.
            if (!anims.ContainsKey(animName))
            {
                anims[animName] = new List<Priralin.UISprite>();
            }
            var anim = anims[animName];

            int ifindex;
            if (!int.TryParse(parts[parts.Length - 1], out ifindex))
            {
                continue;
            }

            // List.Contains compares with Equals, so this catches the same sprite object listed
            // twice.
            if (anim.Contains(s))
            {
                DEDebug.LogWarning("Duplicated frame: " + s.id);
            }
            else
            {
                anim.Add(s);
            }
        }

        SortAnims();
    }

    public string[] GetAnimNames()
    {
        var names = new List<string>();
        foreach(var a in this.anims)
        {
            names.Add(a.Key);
        }

        return names.ToArray();
    }

    void SortAnims()
    {
        foreach (var a in anims)
        {
            a.Value.Sort((x, y) =>
            {
                string[] xParts = x.id.Split('_');
                string[] yParts = y.id.Split('_');
                if (xParts == null || xParts.Length < 3 || yParts == null || yParts.Length < 3)
                {
                    DEDebug.LogWarning("Error sorting sprites " + x.id + " and " + y.id);
                    return 0;
                }

                int xIndex, yIndex;
                if (int.TryParse(xParts[xParts.Length - 1], out xIndex) && int.TryParse(yParts[yParts.Length - 1], out yIndex))
                {
                    // Numeric ordering puts frame 2 before 10, unlike string order; unparsable
                    // pairs compare as equal.
                    return xIndex - yIndex;
                }

                DEDebug.LogWarning("Error sorting sprites " + x.id + " and " + y.id);
                return 0;
            });
        }
    }

    public override string ToString()
    {
        string str = baseName + "\n";
        foreach (var pair in anims)
        {
            str += "  " + pair.Key + "\n";

            for (int i = 0; i < pair.Value.Count; i++)
            {
                str += "    " + pair.Value[i].id + "\n";
            }
        }

        return str;
    }

    public string baseName
    {
        get
        {
            return _baseName;
        }
    }

    public List<Priralin.UISprite> GetAnim(string animName)
    {
        // Null, empty or unknown names return null; the match is case-sensitive against the
        // lowercased keys.
        if(animName != null && animName.Length > 0 && anims.ContainsKey(animName))
        {
            return anims[animName];
        }

        return null;
    }

    #region Caching

    public static void ResetCache()
    {
        // Replacing the dictionary drops all entries; instances already handed out stay with their
        // holders.
        _spriteAnimDataCache = new Dictionary<string, SpriteAnimData>();
    }

    public static SpriteAnimData GetCached(string atlasPath, string baseName)
    {
        if (atlasPath == null || atlasPath.Length == 0 || baseName == null || baseName.Length == 0)
        {
            DEDebug.LogError("Invalid baseName");
            return null;
        }

        // The key is a plain concatenation of path and base name; cache hits return the same
        // shared instance.
        string key = atlasPath + baseName;
        if (_spriteAnimDataCache.ContainsKey(key))
        {
            return _spriteAnimDataCache[key];
        }

        var at = UITextureAtlasCache.Get(atlasPath);
        // Nothing is cached on failure, so a later call tries to load the atlas again.
        if(at == null)
        {
            DEDebug.LogError("Invalid atlasPath: " + atlasPath);
            return null;
        }

        var ret = new SpriteAnimData(at, atlasPath, at.sprites, baseName);
        _spriteAnimDataCache[key] = ret;

        return ret;
    }

    public static SpriteAnimData CreateUncached(Priralin.UITextureAtlas atlas, string baseName)
    {
        if (atlas == null || baseName == null || baseName.Length == 0)
        {
            DEDebug.LogError("Invalid parameters");
            return null;
        }

        var ret = new SpriteAnimData(atlas, null, atlas.sprites, baseName);
        return ret;
    }

    private static Dictionary<string, SpriteAnimData> _spriteAnimDataCache = new Dictionary<string, SpriteAnimData>();
    #endregion Caching
}

using System;

// Bob Jenkins' one-at-a-time hash over a string's UTF-16 chars: the int keys of DEObjectData
// (client and server alike) and the short hex ids in Game.GetDeviceIdentifier.
public static class DEJenkinsHash
{
    public static int ComputeHash(string s)
    {
        uint h = 0;
        if (s != null)
        {
            for (int i = 0; i < s.Length; i++)
            {
                h += s[i];
                h += h << 10;
                h ^= h >> 6;
            }
        }
        h += h << 3;
        h ^= h >> 11;
        h += h << 15;
        return unchecked((int)h);
    }
}

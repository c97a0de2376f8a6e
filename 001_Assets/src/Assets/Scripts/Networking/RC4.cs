using System.Security.Cryptography;
using System.Text;

/// <summary>
/// RC4 cipher for the request/response payloads of a ClientSession. Every message is ciphered with a key of its
/// own, the HMAC-SHA256 of its request index under the session key, so no two messages share a keystream and a
/// re-sent request has the same bytes. An encoded message is {D: ciphered ToBytes(data),
/// C: hex HMAC-MD5 under the session key of (plain bytes + big-endian request index), I: request index}.
/// </summary>
public class RC4
{
    private const string secretChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    private byte[] key;

    public RC4(string key)
    {
        this.key = Encoding.UTF8.GetBytes(key);
    }

    public static string CreateSecret(int length)
    {
        byte[] random = new byte[length];
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(random);
        }

        StringBuilder secret = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            secret.Append(secretChars[random[i] % secretChars.Length]);
        }
        return secret.ToString();
    }

    private byte[] Crypt(byte[] data, int requestIndex)
    {
        byte[] messageKey;
        using (HMACSHA256 hmac = new HMACSHA256(key))
        {
            messageKey = hmac.ComputeHash(IndexBytes(requestIndex));
        }

        byte[] s = new byte[256];
        for (int i = 0; i < 256; i++)
        {
            s[i] = (byte)i;
        }

        for (int i = 0, j = 0; i < 256; i++)
        {
            j = (j + s[i] + messageKey[i % messageKey.Length]) & 255;
            byte t = s[i]; s[i] = s[j]; s[j] = t;
        }

        byte[] result = new byte[data.Length];
        for (int n = 0, i = 0, j = 0; n < data.Length; n++)
        {
            i = (i + 1) & 255;
            j = (j + s[i]) & 255;
            byte t = s[i]; s[i] = s[j]; s[j] = t;
            result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 255]);
        }
        return result;
    }

    private static byte[] IndexBytes(int requestIndex)
    {
        return new byte[] { (byte)(requestIndex >> 24), (byte)(requestIndex >> 16), (byte)(requestIndex >> 8), (byte)requestIndex };
    }

    private string ComputeChecksum(byte[] plain, int requestIndex)
    {
        byte[] message = new byte[plain.Length + 4];
        System.Buffer.BlockCopy(plain, 0, message, 0, plain.Length);
        System.Buffer.BlockCopy(IndexBytes(requestIndex), 0, message, plain.Length, 4);

        byte[] hash;
        using (HMACMD5 hmac = new HMACMD5(key))
        {
            hash = hmac.ComputeHash(message);
        }

        StringBuilder hex = new StringBuilder(hash.Length * 2);
        for (int i = 0; i < hash.Length; i++)
        {
            hex.Append(hash[i].ToString("x2"));
        }
        return hex.ToString();
    }

    public DEObjectData EncodeWithChecksum(DEObjectData data, int objectDataVersion, int requestIndex)
    {
        byte[] plain = data.ToBytes(objectDataVersion);

        DEObjectData encoded = new DEObjectData();
        encoded.SetBytes("D", Crypt(plain, requestIndex));
        encoded.SetString("C", ComputeChecksum(plain, requestIndex));
        encoded.SetInt("I", requestIndex);
        return encoded;
    }

    /// <summary>
    /// Returns the decoded data, or null when the message is not one of ours or its checksum does not match.
    /// </summary>
    public DEObjectData DecodeWithChecksum(DEObjectData encoded, out string checksum, int objectDataVersion)
    {
        checksum = null;
        byte[] ciphered = encoded != null ? encoded.GetBytes("D") : null;
        if (ciphered == null)
        {
            DEDebug.LogError("RC4.DecodeWithChecksum - no data");
            return null;
        }

        int requestIndex = encoded.GetInt("I");
        byte[] plain = Crypt(ciphered, requestIndex);
        checksum = encoded.GetString("C");
        if (checksum != ComputeChecksum(plain, requestIndex))
        {
            DEDebug.LogError("RC4.DecodeWithChecksum - checksum mismatch");
            return null;
        }

        return DEObjectData.FromBytes(plain);
    }
}

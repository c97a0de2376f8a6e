/*
 * Connects protobuf-net to DEObjectData. ToData serializes any object to a byte array stored under
 * "serializedBytes", and FromData reads that same key back, so both must keep using it. Currency
 * amounts are stored as strings through DECurrencyAmount's ToString and FromString, and currency
 * types as their integer enum values.
 */
using System;
using System.Text;
using System.IO;
using ProtoBuf;

public static class DEObjectDataExtensions
{
    /// <summary>
    /// Null input gives null rather than an empty DEObjectData. The bytes are copied out with
    /// ToArray before the using block disposes the stream.
    /// </summary>
    public static DEObjectData ToData<T>(T obj)
    {
        if (obj == null)
            return null;

        using (MemoryStream stream = new MemoryStream())
        {
            Serializer.Serialize(stream, obj);

            DEObjectData data = new DEObjectData();
            byte[] bytes = stream.ToArray();
            data.SetBytes("serializedBytes", bytes);
            return data;
        }
    }

    /// <summary>
    /// Returns default(T) in three logged cases: null data, no "serializedBytes" entry, or an
    /// exception from protobuf-net while reading.
    /// </summary>
    public static T FromData<T>(DEObjectData data)
    {
        if (data == null)
        {
            DEDebug.LogError("data is null");
            return default(T);
        }

        byte[] bytes = data.GetBytes("serializedBytes");
        if (bytes != null)
        {
            try
            {
                MemoryStream stream = new MemoryStream(bytes);
                return Serializer.Deserialize<T>(stream);
            }
            catch (Exception e)
            {
                DEDebug.LogErrorWithStackTrace("Unable to deserialize data with ProtoBuf. Exception: " + e.ToString());
                return default(T);
            }

        }
        else
        {
            DEDebug.LogError("Deserialization error");
            return default(T);
        }
    }

    public static DECurrencyAmount GetCurrency(this DEObjectData data, string key)
    {
        return data.GetCurrency(key, DECurrencyAmount.Invalid);
    }
    /// <summary>
    /// A null key or an empty stored string returns defaultValue; any other string is parsed by
    /// DECurrencyAmount.FromString.
    /// </summary>
    public static DECurrencyAmount GetCurrency(this DEObjectData data, string key, DECurrencyAmount defaultValue)
    {
        if (key == null)
        {
            return defaultValue;
        }
        var stringValue = data.GetString(key);
        if (stringValue == null || stringValue.Length <= 0)
        {
            return defaultValue;
        }
        return DECurrencyAmount.FromString(stringValue);
    }

    public static void SetCurrency(this DEObjectData data, string key, DECurrencyAmount c)
    {
        // A null amount is stored as a null string.
        data.SetString(key, (c == null) ? null : c.ToString());
    }

    public static void SetCurrencyType(this DEObjectData data, string key, DECurrencyType currencyType)
    {
        data.SetInt(key, (int)currencyType);
    }

    public static DECurrencyType GetCurrencyType(this DEObjectData data, string key)
    {
        return data.GetCurrencyType(key, DECurrencyType.INVALID);
    }
    /// <summary>
    /// Whether the key is present decides the result; a stored int is cast straight back to the
    /// enum.
    /// </summary>
    public static DECurrencyType GetCurrencyType(this DEObjectData data, string key, DECurrencyType defaultValue)
    {
        DECurrencyType result = defaultValue;
        if (data.ContainsKey(key))
        {
            result = (DECurrencyType)data.GetInt(key);
        }
        return result;
    }
}

using Priralin;

/// <summary>
/// Direct deserialization of troop request data, or direct serialization of this client side data.
///
/// We wont do any conversion to enums, it will be performed when it is used by apps.
/// </summary>
public class DETroopRequestData
{
    public int troopRequestId = -1;
    public int totalTroopsRequested = -1;
    public int totalTroopsDonated = -1;

    #region Computed: Properties

    public int housingSpaceLeft { get { return DEMath.Max(totalTroopsRequested - totalTroopsDonated, 0); } }
    /// <summary>
    /// Something is seriously wrong if this property isn't between 0 and 1.
    /// </summary>
    public float percentageComplete
    {
        get
        {
            if(totalTroopsRequested <= 0)
            {
                return 1.0f;
            }

            return DEMath.Clamp01((float)totalTroopsDonated / (float)totalTroopsRequested);
        }
    }

    #endregion Computed: Properties

    #region Utility Construction

    /// <summary>
    /// Note: This may produce unpredictable results as the data is being queried live.
    /// For example the total troops requested may have increased if the values are read in different frames for certain server configurations.
    /// This function is meant for unit testing only, data from the server should be queried once and stored in the view object. E.g. don't read totalTroopsDonated twice.
    /// </summary>
    public static DETroopRequestData Create(int troopRequestId, int totalTroopsRequested, int totalTroopsDonated)
    {
        return new DETroopRequestData()
        {
            troopRequestId = troopRequestId,
            totalTroopsRequested = totalTroopsRequested,
            totalTroopsDonated = totalTroopsDonated,
        };
    }

    #endregion Utility Construction

    #region Serialization

    public static DETroopRequestData FromData(DEObjectData data)
    {
        if(data == null)
        {
            DEDebug.LogError("DETroopRequestData.FromData - data is null");
            return null;
        }

        return new DETroopRequestData()
        {
            troopRequestId = data.GetInt("troopRequestId"),
            totalTroopsRequested = data.GetInt("totalTroopsRequested"),
            totalTroopsDonated = data.GetInt("totalTroopsDonated"),
        };
    }

    public DEObjectData ToData()
    {
        var data = new DEObjectData();
        data.SetInt("troopRequestId", troopRequestId);
        data.SetInt("totalTroopsRequested", totalTroopsRequested);
        data.SetInt("totalTroopsDonated", totalTroopsDonated);
        return data;
    }

    #endregion Serialization
}

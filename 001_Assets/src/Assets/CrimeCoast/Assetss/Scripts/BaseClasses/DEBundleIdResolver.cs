/// <summary>
/// Which store build this is, sent to the server with the timecheck.
/// </summary>
public static class DEBundleIdResolver
{
    public enum BundleId
    {
        GooglePlay = 0,
        Amazon = 1,
        BlueStacks = 2,
        CafeBazaar = 3,
        Maysalward = 4
    }

    public static BundleId GetBundleId()
    {
        if (Game.isBlueStacksVersion)
            return BundleId.BlueStacks;
        if (Game.isAmazonStoreVersion)
            return BundleId.Amazon;
        if (Game.isCafeBazaarVersion)
            return BundleId.CafeBazaar;
        if (Game.isMaysalwardVersion)
            return BundleId.Maysalward;
        return BundleId.GooglePlay;
    }
}

/// <summary>
/// A/B tests sent by the server in the timecheck's "abtestdata": one entry per test name, holding its
/// variants "0".."n", each {value}. A player gets the variant (gameStateId modulo the variant count).
/// </summary>
public static class DEABTestManager
{
    private static DEObjectData tests = new DEObjectData();

    public static void LoadTests(DEObjectData data)
    {
        tests = data != null ? data : new DEObjectData();
    }

    private static DEObjectData GetVariant(int gameStateId, string testName)
    {
        DEObjectData test = tests.GetData(testName);
        if (test == null)
            return null;

        int variantCount = 0;
        while (test.ContainsKey(variantCount.ToString()))
            variantCount++;
        if (variantCount == 0)
            return null;

        int index = gameStateId % variantCount;
        if (index < 0)
            index += variantCount;
        return test.GetData(index.ToString());
    }

    public static bool GetBoolValue(int gameStateId, string testName)
    {
        return GetBoolValue(gameStateId, testName, false);
    }

    public static bool GetBoolValue(int gameStateId, string testName, bool defaultValue)
    {
        DEObjectData variant = GetVariant(gameStateId, testName);
        return variant != null ? variant.GetBool("value", defaultValue) : defaultValue;
    }

    public static int GetIntValue(int gameStateId, string testName, int defaultValue)
    {
        DEObjectData variant = GetVariant(gameStateId, testName);
        return variant != null ? variant.GetInt("value", defaultValue) : defaultValue;
    }
}

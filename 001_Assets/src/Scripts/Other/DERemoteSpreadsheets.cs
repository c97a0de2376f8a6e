using UnityEngine;
/// <summary>
/// Downloads a spreadsheet asset bundle and serves text assets from it, falling back to local
/// Resources. Call Init with the server response first, then poll UpdateInitialise until it returns
/// true, then read data through LoadStringFromResource. The CRC of the last downloaded bundle and a
/// version counter are kept in PlayerPrefs. The version is bumped whenever the server's CRC
/// differs, which makes the cached download request a fresh copy. The new version and CRC are saved
/// only after a successful load. Reset unloads the bundle and clears all in-memory state.
/// </summary>
public static class DERemoteSpreadsheets
{
    private static bool wasInitCalled = false;
    private static AssetBundle assetBundle;
    private static WWW www;

    private static bool shouldIncrementVersion;
    private static string currentCRC;

    public static bool forceUseLocalSpreadsheets = false;

    public static void Reset()
    {
        wasInitCalled = false;
        www = null;
        shouldIncrementVersion = false;
        currentCRC = null;
        _initialisationError = false;

        // Unload(true) also destroys any assets already loaded from the bundle.
        if (assetBundle != null)
            assetBundle.Unload(true);
        assetBundle = null;
    }

    public static bool initialisationError
    {
        get
        {
            // Errors are hidden while remote spreadsheets are disabled.
            return useRemoteSpreadsheets ? _initialisationError : false;
        }
    }

    private static bool _initialisationError = false;

    public static bool useRemoteSpreadsheets
    {
        // The preference defaults to 1, so remote loading is on unless it is explicitly turned off
        // or forced local.
        get { return !forceUseLocalSpreadsheets && PlayerPrefs.GetInt("UseRemoteSpreadsheets", 1) == 1; }
    }

    private static string lastDownloadedSpreadsheetCRC
    {
        get {return PlayerPrefs.GetString("lastDownloadedSpreadsheetCRC", "0");}
        set { PlayerPrefs.SetString("lastDownloadedSpreadsheetCRC", value); }
    }

    private static int currentVersion
    {
        get { return PlayerPrefs.GetInt("spreadsheetVersion", 0); }
        set { PlayerPrefs.SetInt("spreadsheetVersion", value); }
    }

    public static void Init(DEObjectData response)
    {
        wasInitCalled = true;
        _initialisationError = false;

        var spreadsheetBundle = "spreadsheet_ios";
        var spreadsheetCRCKey = "spreadsheet_crc_ios";

        // These assignments overwrite the iOS names, so the Android keys are always used.
        spreadsheetBundle = "spreadsheet_android";
        spreadsheetCRCKey = "spreadsheet_crc_android";

        currentCRC = response.GetString(spreadsheetCRCKey);

        if (lastDownloadedSpreadsheetCRC != currentCRC)
        {
            shouldIncrementVersion = true;                
            DEDebug.Log("shouldIncrementVersion = true;");
        }

        uint currentCRCint;
        if (uint.TryParse(currentCRC, out currentCRCint))
        {
            // For example, a stored version of 3 with a changed CRC requests version 4. The cache
            // treats a new version as a separate entry, so it downloads again.
            int version = currentVersion + (shouldIncrementVersion ? 1 : 0);

            var url = response.GetString(spreadsheetBundle) + "?targetVersion=" + version;
            DEDebug.Log("Downloading spreadsheet: " + url);
            www = WWW.LoadFromCacheOrDownload(url, version, currentCRCint);
        }
        else
        {
            DEDebug.LogError("Unable to parse CRC: " + currentCRC);
            // No request is started, so UpdateInitialise will keep returning false.
            _initialisationError = true;
        }
    }

    /// <summary>
    /// Returns true if spreadsheet remote bundle was sucessfully loaded
    /// </summary>
	public static bool UpdateInitialise()
    {
        if (!useRemoteSpreadsheets)
            return true;

        // A null request means Init was never called, the request failed, or it has finished. True
        // is returned only after a completed Init with no error.
        if (www == null)
            return wasInitCalled == true && initialisationError == false;
        
        // The request is dropped on error, so later calls take the null path and keep returning
        // false.
        if (www.error != null)
        {
            DEDebug.LogError("Error downloading remote spreadsheet: " + www.url + "\nLocal / current version will be used! Error: " + www.error);
            www = null;
            _initialisationError = true;
            return false;
        }

        if (www.isDone)
        {
            if (www.assetBundle == null)
            {
                DEDebug.LogError("Unable to download asset bundle!");
                _initialisationError = true;
            }
            else
            {
                assetBundle = www.assetBundle;
                // The version and CRC are saved only on success, so a failed download retries the
                // same version next time.
                if (shouldIncrementVersion)
                {
                    currentVersion++;
                    lastDownloadedSpreadsheetCRC = currentCRC;
                    DEDebug.LogWarning("Updated spreadsheets to version: " + currentCRC);
                }
            }

            www = null;
        }

        // Returns false while downloading and also on the call that completes; the next poll
        // returns true.
        return false;
    }

    public static string LoadStringFromResource(string resourceName)
    {
        // Names containing "Spreadsheets" return null at once, without any lookup.
        if (resourceName != null && resourceName.Contains("Spreadsheets") == true)
            return null;

        TextAsset asset = null;

        if (useRemoteSpreadsheets && assetBundle != null)
            asset = assetBundle.LoadAsset(resourceName) as TextAsset;


        if (asset == null)
        {
            DEDebug.LogWarning("Remote spreadsheet not found: " + resourceName + " - attempting to load local version instead");
            // The local copy under Resources/Spreadsheets is also used whenever remote loading is
            // off or the bundle is missing.
            asset = Resources.Load("Spreadsheets/"+resourceName) as TextAsset;
        }

        if (asset != null)
            return asset.text;
        // Null when neither source has the asset.
        return null;
    }
}

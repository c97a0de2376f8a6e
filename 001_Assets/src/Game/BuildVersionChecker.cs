using System;
using Priralin;
using UnityEngine;

namespace AdditionalPlugins
{
    /// <summary>
    /// Checks whether a newer build is out. The config names a text file holding the latest build version
    /// (build_version_url) and where to get it (build_download_url); without build_version_url it does nothing.
    /// The file is fetched at start and then every hour; when it holds a higher number than this build, the
    /// player is offered the download once.
    /// </summary>
    public static class BuildVersionChecker
    {
        private static string versionUrl;
        private static string downloadUrl;
        private static WWW www;
        private static DateTime nextCheck = DateTime.MaxValue;
        private static bool offered;

        public static void Init(ConfigFileContents config)
        {
            versionUrl = config.GetString("build_version_url", null);
            downloadUrl = config.GetString("build_download_url", null);
            nextCheck = string.IsNullOrEmpty(versionUrl) ? DateTime.MaxValue : DateTime.Now;
        }

        public static void Update()
        {
            if (www == null)
            {
                if (!offered && DateTime.Now >= nextCheck)
                {
                    www = new WWW(versionUrl);
                    nextCheck = DateTime.Now.AddHours(1);
                }
                return;
            }

            if (!www.isDone)
                return;

            int latestVersion;
            if (www.error == null && int.TryParse(www.text.Trim(), out latestVersion) && latestVersion > CurrentBundleVersion.versionAsInt)
            {
                offered = true;
                PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("new_version_t"), UIText.Get("new_version_dont_force"), delegate
                {
                    Application.OpenURL(downloadUrl);
                }, 60, 60, "yes", "later");
            }
            www = null;
        }
    }
}

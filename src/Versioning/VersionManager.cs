/*
 * Reads the locally stored package version info, fetches the latest one from a URL inside a
 * coroutine, and decides whether an update is needed. Both sources are JSON read through Parse
 * into PackageInfo, and IsUpToDate compares game versions numerically with System.Version.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace Versioning {
    public class VersionManager {
        public VersionManager() {
        }

        public static PackageInfo CreateEmptyPackageInfo() {
            PackageInfo pi 		= new PackageInfo();
            pi.game				= new AppInfo();
            pi.launcher			= new AppInfo();
            return pi;
        }

        /// <summary>
        /// Returns null when the file is missing or empty; malformed JSON makes the parse throw.
        /// </summary>
        public PackageInfo GetCurrentVersionInfo(string path) {
            Debug.Log("Getting local version info from " + path);
            if(!File.Exists(path)) {
                Debug.Log("No current version info file found");
                return null;
            }

            string fullPath = Path.GetFullPath(path);
            Debug.Log("Fullpath is " + fullPath);
            string contents = File.ReadAllText(fullPath, System.Text.Encoding.UTF8);
            Debug.Log("Current version info: " + contents);
            PackageInfo p = Parse(contents);
            return p;
        }

        public delegate void OnPackageInfo(PackageInfo info);

        public delegate void OnDownloadFail(string error);

        /// <summary>
        /// Must run as a coroutine. A transport error, or a body not starting with {, ends with
        /// onPackageInfoDelegate(null). The malformed case first calls onFail with getter.error,
        /// which is empty on that path. The request is disposed even if a callback throws.
        /// </summary>
        public IEnumerator GetLatestVersionInfo(string url, OnPackageInfo onPackageInfoDelegate, OnDownloadFail onFail) {
            Debug.Log("Getting latest version information from " + url);

            WWW getter = new WWW(url);
            yield return getter;

            try {
                if(!string.IsNullOrEmpty(getter.error)) {
                    Debug.Log("Failed to retrieve latest version info: " + getter.error);
                    onPackageInfoDelegate(null);
                } else {
                    string data = getter.text;
                    // Leading whitespace before { also counts as malformed.
                    if(!string.IsNullOrEmpty(data) && data[0] == '{') {
                        Debug.Log("Latest info " + data);

                        PackageInfo info = Parse(data);

                        onPackageInfoDelegate(info);
                    } else {
                        Debug.Log("Latest version info is malformed");
                        onFail(getter.error);
                        onPackageInfoDelegate(null);
                    }
                }
            } finally {
                getter.Dispose();
            }
        }

        public static PackageInfo Parse(string data) {
            if(string.IsNullOrEmpty(data)) {
                return null;
            }

            return JsonMapper.ToObject<PackageInfo>(data);
        }

        /// <summary>
        /// Throws when latest is null; a null current means nothing installed and returns false.
        /// Versions compare part by part, e.g. 1.2.0 against 1.10 is not up to date since 2 &lt;
        /// 10, and 1.2 against 1.2.0 is not up to date either, because a missing build number ranks
        /// below 0.
        /// </summary>
        public static bool IsUpToDate(AppInfo current, AppInfo latest) {
            if(latest == null) {
                Debug.Log("Nothing to compare the current version to");
                throw new Exception("No version to compare to");
            }

            if(current == null) {
                Debug.Log("No version of the game is currently installed. Installing");
                return false;
            }

            // Assume correct format for now
            Version currentVersion = current.GetVersion();
            Version latestVersion = latest.GetVersion();
            bool isUpToDate = currentVersion >= latestVersion;

            return isUpToDate;
        }
    }
}

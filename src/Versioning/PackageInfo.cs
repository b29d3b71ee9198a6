/*
 * Pairs game and launcher version info and serialises both as JSON for the local version file.
 */
using UnityEngine;
using LitJson;

namespace Versioning {
    public class PackageInfo {
        public AppInfo game;
        public AppInfo launcher;

        public override string ToString() {
            return JsonMapper.ToJson(this);
        }
    }
}

/*
 * Holds one application's version string and last-update text, parses the version for comparison,
 * and prints itself as JSON.
 */
using UnityEngine;
using LitJson;

namespace Versioning {
    public class AppInfo {
        public string version 		= string.Empty;
        public string lastUpdate 	= string.Empty;

        /// <summary>
        /// Empty gives 0.0; otherwise System.Version parsing applies, so a single number like 1 or
        /// text like 1.2-beta throws.
        /// </summary>
        public System.Version GetVersion() {
            if(string.IsNullOrEmpty(version)) {
                return new System.Version(0, 0);
            }
			
            return new System.Version(version);
        }

        public override string ToString() {
            return JsonMapper.ToJson(this);
        }
    }
}

using System;
using System.Linq;
using System.Reflection;

namespace Alsatix.Monocles
{
    /// <summary>
    /// Information about the version of the build, pulled from assembly generation
    /// </summary>
	public class VersionInfo
	{
        /// <summary>
        /// Version of the game, built by assembly generation
        /// </summary>
        public static string GeneratedVersion
        {
            get
            {
                // Loaded on first read and cached; there is no locking, but repeated loads give
                // the same result.
                if (_cachedVersion == null)
                    LoadVersion();
                return _cachedVersion;
            }
        }

        // Cache version looked up
        static string _cachedVersion = null;

        /// <summary>
        /// Get the version as built by assembly generation
        /// </summary>
        static void LoadVersion()
        {
            // Get the generated version, omitting the "frame" version (e.g., don't include 555 in "1.0.555")
            var fullVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var pos = fullVersion.LastIndexOf(".");
            _cachedVersion = fullVersion.Substring(0, pos);
        }
	}
}

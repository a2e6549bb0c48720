using System.IO;
using System.Runtime.InteropServices;

namespace Config
{
    /// <summary>
    /// The whitelist_sources table lives in the shared database file; the files of local sources
    /// are written to ExcludesDirectory.
    /// </summary>
    [ComVisible(true)]
    public static class WhitelistSourcesConfiguration
    {
        public static string FilePath => SettingsConfiguration.FilePath;

        public static string ExcludesDirectory => Path.Combine(SettingsConfiguration.DataDirectory, "Excludes");
    }
}

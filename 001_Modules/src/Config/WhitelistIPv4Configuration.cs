using System.Runtime.InteropServices;

namespace Config
{
    /// <summary>
    /// The whitelist_ipv4 table lives in the shared database file.
    /// </summary>
    [ComVisible(true)]
    public static class WhitelistIPv4Configuration
    {
        public static string FilePath => SettingsConfiguration.FilePath;
    }
}

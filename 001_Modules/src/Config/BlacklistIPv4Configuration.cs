using System.Runtime.InteropServices;

namespace Config
{
    /// <summary>
    /// The blacklist_ipv4 table lives in the shared database file.
    /// </summary>
    [ComVisible(true)]
    public static class BlacklistIPv4Configuration
    {
        public static string FilePath => SettingsConfiguration.FilePath;
    }
}

using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Config
{
    /// <summary>
    /// Where the data lives: one database file under LocalApplicationData, shared by every table.
    /// </summary>
    [ComVisible(true)]
    public static class SettingsConfiguration
    {
        public const string FileName = "blacklist.db";

        /// <summary>
        /// The folder is created when it does not exist yet, so the first migration can create the
        /// database file in it.
        /// </summary>
        public static string DataDirectory =>
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)).FullName;

        public static string FilePath => Path.Combine(DataDirectory, FileName);
    }
}

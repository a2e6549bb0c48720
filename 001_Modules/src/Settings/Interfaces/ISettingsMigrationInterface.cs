/*
 * Declares settings-file setup: creating the file when absent, validating its table, and migrating
 * to a new table, each reporting success as bool.
 */
using System.Runtime.InteropServices;

namespace Modules.Settings.Interfaces
{
    [ComVisible(true)]
    public interface ISettingsMigrationInterface
    {
        bool CreateSettingsFileIfNotExist(string filePath);
        bool ValidateSettingsTable(string filePath);
        bool MigrateNewSettingsTable(string filePath);
    }
}

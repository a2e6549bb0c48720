/*
 * Declares a validation check for a settings file table and a lookup of one named string value in
 * it.
 */
using System.Runtime.InteropServices;

namespace Modules.Settings.Interfaces
{
    [ComVisible(true)]
    public interface ISettingsFileInterface
    {
        bool ValidateSettingsFile(string filePath, string table);
        string GetSettingsStringValue(string filePath, string table, string name);
    }
}

/*
 * Declares name-keyed settings storage with string values, a per-table count, and a Delete that
 * reports no result.
 */
using System.Runtime.InteropServices;

namespace Modules.Settings.Interfaces
{
    [ComVisible(true)]
    public interface ISettingsRepository
    {
        bool Create(string name, string value);
        int GetSettingsCount(string table);
        string Read(string name);
        bool Update(string name, string value);
        void Delete(string name);
    }
}

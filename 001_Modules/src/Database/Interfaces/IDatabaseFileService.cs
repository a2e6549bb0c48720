/*
 * Declares file-level operations on a database: size as a double and as a string, extension,
 * backup and restore by path or for the current database, and a backup-exists check.
 */
using System.Runtime.InteropServices;

namespace Modules.Database.Interfaces
{
    [ComVisible(true)]
    public interface IDatabaseFileService
    {
        double GetFileSize(string path);
        string GetFileExtension(string path);
        string GetFileSizeInMb(string path);
        void BackupDatabase(string path);
        void BackupCurrentDatabase();
        void RestoreDatabase(string path);
        void RestoreCurrentBackup();
        bool HasBackupFile();
    }
}

/*
 * Reports file sizes, and copies the database file named in SettingsConfiguration to and from one
 * backup that sits beside it. Backing up deletes any old backup first, and restoring deletes the
 * live database first. Both deletions are needed because File.Copy is called here without
 * overwrite and throws if the target exists. Progress is logged through the injected logger.
 */
using Config;
using Modules.Database.Interfaces;
using Serilog;
using System.IO;
using System.Runtime.InteropServices;

namespace Modules.Database
{
    [ComVisible(true)]
    public class DatabaseFileService : IDatabaseFileService
    {
        private readonly ILogger _logger;

        private const string SqliteFileExtension = ".db";
        private const string CompressedFileExtension = ".zip";
        private const string BackupFileExtension = ".bak";

        public DatabaseFileService(
            ILogger logger
        )
        {
            _logger = logger;
        }

        private static string GetDbFilePath()
        {
            return SettingsConfiguration.FilePath;
        }

        private static string GetDbBackupPath()
        {
            // Appends .bak to the full database path, so a path ending in app.db gives app.db.bak
            // in the same folder.
            return GetDbFilePath() + BackupFileExtension;
        }

        /// <summary>
        /// Returns the byte length as a double; FileInfo.Length throws FileNotFoundException for a
        /// missing path.
        /// </summary>
        public double GetFileSize(string path)
        {
            return new FileInfo(path).Length;
        }

        public string GetFileExtension(string path)
        {
            return Path.GetExtension(path);
        }

        public string GetFileSizeInMb(string path)
        {
            // Divides bytes by 1024 twice and rounds to two decimals in the current culture. For
            // example, 3,145,728 bytes gives "3.00 MB" where the decimal separator is a period.
            return (GetFileSize(path) / 1024.0 / 1024.0).ToString("0.00") + " MB";
        }

        public void BackupDatabase(string path)
        {
            File.Copy(GetDbFilePath(), path);
        }

        public void BackupCurrentDatabase()
        {
            _logger.Information("Creating database backup...");

            if (HasBackupFile())
            {
                _logger.Information("Deleting current backup file...");
                File.Delete(GetDbBackupPath());
                _logger.Information("Current backup file deleted successfully");
            }

            BackupDatabase(GetDbBackupPath());
            _logger.Information("Database backup created successfully");
        }

        public void RestoreDatabase(string path)
        {
            File.Copy(path, GetDbFilePath());
        }

        public void RestoreCurrentBackup()
        {
            _logger.Information("Restoring database from backup...");

            // Checked before anything is deleted, so a missing backup leaves the live database
            // intact.
            if (!HasBackupFile())
            {
                throw new FileNotFoundException("Backup file not found");
            }

            // A missing live database is allowed; the backup is then simply copied into place.
            if (File.Exists(GetDbFilePath()))
            {
                _logger.Information("Deleting current database file...");
                File.Delete(GetDbFilePath());
                _logger.Information("Current database file deleted successfully");
            }

            // The backup is copied, not moved, so it stays available for a later restore.
            RestoreDatabase(GetDbBackupPath());
            _logger.Information("Database restored successfully");
        }

        public bool HasBackupFile()
        {
            return File.Exists(GetDbBackupPath());
        }
    }
}

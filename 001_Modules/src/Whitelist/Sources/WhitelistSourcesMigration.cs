/*
 * Creates the SQLite file and the whitelist_sources table that WhitelistSourcesRepository requires
 * before it will open a connection. MigrateTable makes sure the file exists and checks
 * sqlite_master for the table. It issues CREATE TABLE only when the table is absent, so calling it
 * again is harmless. Every method opens and disposes its own connection on the given path.
 */
using Modules.Helpers;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;

namespace Modules.Whitelist.Sources
{
    [ComVisible(true)]
    public static class WhitelistSourcesMigration
    {
        private const string DataSource = "Data Source={0};Version=3;";
        /// <summary>
        /// There is no IF NOT EXISTS, so MigrateTable must check for the table first. source_name
        /// is UNIQUE, which makes the repository's Create throw on a duplicate name.
        /// </summary>
        private const string CreateTable = "\r\n        CREATE TABLE whitelist_sources (\r\n           id INTEGER PRIMARY KEY,\r\n           source_name TEXT UNIQUE,\r\n           source_value TEXT,\r\n           description TEXT,\r\n           whitelist_group TEXT,\r\n           source_type TEXT,\r\n           tags TEXT,\r\n           enabled BOOLEAN,\r\n           latest_sync TIMESTAMP NULL DEFAULT NULL,\r\n           created_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP,\r\n           updated_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP\r\n        );\r\n    ";
        /// <summary>
        /// {0} is the table name; a row comes back only if that table exists.
        /// </summary>
        private const string SelectNameFromTable = "\r\n        SELECT name \r\n        FROM sqlite_master \r\n        WHERE type='table' AND name='{0}';\r\n    ";
        public static bool CreateDbFileIfNotExist(string filePath)
        {
            if (File.Exists(filePath))
            {
                return true;
            }
            // On open, SQLite creates an empty database file when none exists.
            using (SQLiteConnection connection = CreateAndOpenConnection(filePath))
            {
                connection.Close();
                // Confirms that the open actually produced the file, and reports the path if it
                // did not.
                if (!File.Exists(filePath))
                {
                    throw new WhitelistSourcesException(WhitelistSourcesException.FileWasNotCreated, filePath);
                }
                return true;
            }
        }

        public static bool ValidateTable(string filePath)
        {
            // This open has no existence check, so a missing file is created empty here.
            using (SQLiteConnection connection = CreateAndOpenConnection(filePath))
            {
                using (SQLiteCommand command = CreateCommand(connection, SelectNameFromTable, "whitelist_sources"))
                {
                    // A null scalar means no matching row in sqlite_master, which means no table.
                    return command.ExecuteScalar() != null;
                }
            }
        }

        public static bool MigrateTable(string filePath)
        {
            // Returns true or throws, so its result is not checked.
            CreateDbFileIfNotExist(filePath);
            // An existing table ends the migration before CREATE TABLE can fail on it.
            if (ValidateTable(filePath))
            {
                return true;
            }
            using (SQLiteConnection connection = CreateAndOpenConnection(filePath))
            {
                // CreateTable holds no {0}, so formatting it with "" changes nothing.
                using (SQLiteCommand command = CreateCommand(connection, CreateTable, ""))
                {
                    command.ExecuteNonQuery();
                    connection.Close();
                    return true;
                }
            }
        }

        private static SQLiteCommand CreateCommand(SQLiteConnection connection, string commandText, string table = "")
        {
            SQLiteCommand command = connection.CreateCommand();
            command.CommandText = string.Format(commandText, table);
            return command;
        }

        private static SQLiteConnection CreateAndOpenConnection(string filePath)
        {
            // Returned open; callers dispose it through using.
            SQLiteConnection connection = new SQLiteConnection(string.Format(DataSource, filePath));
            connection.Open();
            return connection;
        }
    }
}

/*
 * Sets up the SQLite database file and the whitelist_ipv6 table inside it. MigrateTable is the
 * entry point: it makes sure the file exists, asks sqlite_master whether the table is there, and
 * runs CREATE TABLE only when it is missing. Repeated calls on a file that is already migrated
 * therefore do nothing. Each method opens its own connection from the path it is given and
 * disposes it before returning.
 */
using Modules.Helpers;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;

namespace Modules.Whitelist.IPv6
{
    [ComVisible(true)]
    public static class WhitelistIPv6Migration
    {
        /// <summary>
        /// Connection string template; {0} takes the file path exactly as given.
        /// </summary>
        private const string DataSource = "Data Source={0};Version=3;";
        /// <summary>
        /// There is no IF NOT EXISTS, so running this on a file that already has the table fails;
        /// MigrateTable guards it with ValidateTable. ip_address is UNIQUE, and created_at and
        /// updated_at take SQLite defaults unless values are given.
        /// </summary>
        private const string CreateTable = "\r\n        CREATE TABLE whitelist_ipv6 (\r\n            id INTEGER PRIMARY KEY,\r\n            ip_address TEXT UNIQUE,\r\n            whitelist_source_id LONG,\r\n            enabled BOOLEAN,\r\n            latest_sync TIMESTAMP NULL DEFAULT NULL,\r\n            created_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP,\r\n            updated_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP\r\n        );\r\n    ";
        /// <summary>
        /// {0} is the table name; the query yields a row only when a table of that name exists.
        /// </summary>
        private const string SelectNameFromTable = "\r\n        SELECT name \r\n        FROM sqlite_master \r\n        WHERE type='table' AND name='{0}';\r\n    ";

        /// <summary>
        /// CreateDbFileIfNotExist method.
        /// </summary>
        /// <returns></returns>
        public static bool CreateDbFileIfNotExist(string filePath)
        {
            // An existing file is accepted without looking at its contents or tables.
            if (File.Exists(filePath))
            {
                return true;
            }
            // Opening the connection is what creates the missing file, because SQLite makes a new
            // empty database on open by default.
            using (SQLiteConnection connection = CreateAndOpenConnection(filePath))
            {
                connection.Close();
                // Confirms that the open really left a file at filePath; if not, the exception
                // message carries the path.
                if (!File.Exists(filePath))
                {
                    throw new WhitelistIPv6Exception(WhitelistIPv6Exception.FileWasNotCreated, filePath);
                }
                return true;
            }
        }

        /// <summary>
        /// ValidateTable method.
        /// </summary>
        /// <returns></returns>
        public static bool ValidateTable(string filePath)
        {
            // This open does not check that the file exists, so SQLite creates an empty database
            // here when it is missing.
            using (SQLiteConnection connection = CreateAndOpenConnection(filePath))
            {
                using (SQLiteCommand command = CreateCommand(connection, SelectNameFromTable, "whitelist_ipv6"))
                {
                    // ExecuteScalar returns null when the query yields no row, so true means the
                    // table is present.
                    return (command.ExecuteScalar() != null);
                }
            }
        }

        /// <summary>
        /// MigrateTable method.
        /// </summary>
        /// <returns></returns>
        public static bool MigrateTable(string filePath)
        {
            // This call either returns true or throws, so only a thrown exception matters here.
            CreateDbFileIfNotExist(filePath);
            // Returning on an existing table is what keeps CREATE TABLE from running twice.
            if (ValidateTable(filePath))
            {
                return true;
            }
            using (SQLiteConnection connection = CreateAndOpenConnection(filePath))
            {
                // CreateTable has no {0}, so the empty table argument leaves its text unchanged.
                using (SQLiteCommand command = CreateCommand(connection, CreateTable, ""))
                {
                    command.ExecuteNonQuery();
                    connection.Close();
                    return true;
                }
            }
        }

        /// <summary>
        /// CreateCommand method.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="commandText"></param>
        /// <returns></returns>
        private static SQLiteCommand CreateCommand(SQLiteConnection connection, string commandText, string table = "")
        {
            SQLiteCommand command = connection.CreateCommand();
            // Single braces in commandText that are not valid placeholders would make
            // string.Format throw FormatException.
            command.CommandText = string.Format(commandText, table);
            return command;
        }

        /// <summary>
        /// CreateAndOpenConnection method.
        /// </summary>
        /// <returns></returns>
        private static SQLiteConnection CreateAndOpenConnection(string filePath)
        {
            // The connection is returned open, and the caller owns it; each caller here disposes
            // it through using.
            SQLiteConnection connection = new SQLiteConnection(string.Format(DataSource, filePath));
            connection.Open();
            return connection;
        }
    }
}

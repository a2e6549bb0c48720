/*
 * Prepares a SQLite database file that holds the whitelist_ipv4 table. MigrateTable first makes
 * sure the file exists, then checks sqlite_master for the table, and creates the table only when
 * it is absent, so repeated calls leave an existing table alone. Each step opens its own
 * connection through CreateAndOpenConnection. Commands are built by putting a table name into a
 * format string.
 */
using System;
using System.IO;
using System.Data.SQLite;

namespace Modules.Whitelist.IPv4
{
    public static class WhitelistIPv4Migration
    {
        const string DataSource = "Data Source={0};Version=3;";

        const string CreateTable = @"
        CREATE TABLE whitelist_ipv4 (
            id INTEGER PRIMARY KEY,
            ip_address TEXT UNIQUE,
            whitelist_source_id LONG,
            enabled BOOLEAN,
            latest_sync TIMESTAMP NULL DEFAULT NULL,
            created_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
            updated_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP
        );
    ";

        const string SelectNameFromTable = @"
        SELECT name 
        FROM sqlite_master 
        WHERE type='table' AND name='{0}';
    ";

        /// <summary>
        /// Opening a connection is what makes SQLite create a missing file. The existence check
        /// after closing turns a failed creation into FileWasNotCreated. Every path that does not
        /// throw returns true.
        /// </summary>
        public static bool CreateDbFileIfNotExist(string filePath)
        {
            if (File.Exists(filePath))
            {
                return true;
            }

            using (var connection = CreateAndOpenConnection(filePath))
            {
                connection.Close();
                if (!File.Exists(filePath))
                {
                    throw new WhitelistIPv4Exception(WhitelistIPv4Exception.FileWasNotCreated, filePath: filePath);
                }

                return true;
            }
        }

        public static bool ValidateTable(string filePath)
        {
            using (var connection = CreateAndOpenConnection(filePath))
            {
                using (var command = CreateCommand(connection, SelectNameFromTable, "whitelist_ipv4"))
                {
                    return command.ExecuteScalar() != null;
                }
            }
        }

        /// <summary>
        /// A plain CREATE TABLE fails on a database that already has the table, so ValidateTable
        /// decides whether it runs. The method either returns true or throws.
        /// </summary>
        public static bool MigrateTable(string filePath)
        {
            CreateDbFileIfNotExist(filePath);

            if (ValidateTable(filePath))
            {
                return true;
            }

            using (var connection = CreateAndOpenConnection(filePath))
            {
                using (var command = CreateCommand(connection, CreateTable))
                {
                    command.ExecuteNonQuery();
                    connection.Close();
                    return true;
                }
            }
        }

        /// <summary>
        /// string.Format runs on every command text, including CreateTable, so any literal braces
        /// added to SQL here must be doubled.
        /// </summary>
        private static SQLiteCommand CreateCommand(SQLiteConnection connection, string commandText, string table = "")
        {
            var command = connection.CreateCommand();
            command.CommandText = string.Format(commandText, table);
            return command;
        }

        private static SQLiteConnection CreateAndOpenConnection(string filePath)
        {
            var connection = new SQLiteConnection(
                string.Format(DataSource, filePath)
            );

            connection.Open();
            return connection;
        }
    }
}

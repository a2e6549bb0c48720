using System;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;
using Serilog;

namespace Modules.Blacklist.IPv6
{
    /// <summary>
    /// Represents a migration for creating the "blacklist_ipv6" table in an SQLite database.
    /// </summary>
    /// <remarks>
    /// This migration creates a table named "blacklist_ipv6" in the specified SQLite database file.
    /// The table structure includes columns for id, ip_address, blacklist_source_id, enabled, latest_sync, created_at, and updated_at.
    /// The class includes methods for creating the database file, validating the table, and migrating the table.
    /// </remarks>
    [ComVisible(true)]
    public static class BlacklistIPv6Migration
    {
        /// <summary>
        /// Version=3 selects the SQLite 3 file format; the file path is inserted unescaped.
        /// </summary>
        private const string DataSource = "Data Source={0};Version=3;";

        /// <summary>
        /// ip_address is UNIQUE, so the same address cannot be stored twice, even under two
        /// sources.
        /// </summary>
        private const string CreateTable = @"
        CREATE TABLE blacklist_ipv6 (
            id INTEGER PRIMARY KEY,
            ip_address TEXT UNIQUE,
            blacklist_source_id LONG,
            enabled BOOLEAN,
            latest_sync TIMESTAMP NULL DEFAULT NULL,
            created_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
            updated_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP
        );
    ";

        /// <summary>
        /// The table name is formatted straight into the literal; only fixed names are passed here.
        /// </summary>
        private const string SelectNameFromTable = @"
        SELECT name 
        FROM sqlite_master 
        WHERE type='table' AND name='{0}';
    ";

        /// <summary>
        /// Creates a database file if it doesn't exist.
        /// </summary>
        /// <param name="filePath">The path of the database file.</param>
        /// <returns>True if the database file exists or was successfully created; otherwise, throws a <see cref="BlacklistIPv6Exception"/>.</returns>
        public static bool CreateDbFileIfNotExist(string filePath)
        {
            if (File.Exists(filePath))
            {
                return true;
            }

            // Opening a connection is what creates the empty database file; the connection is
            // closed at once.
            using var connection = CreateAndOpenConnection(filePath);
            connection.Close();

            // Checks afterwards because opening can succeed without the file appearing at the
            // given path.
            if (!File.Exists(filePath))
            {
                throw new BlacklistIPv6Exception(BlacklistIPv6Exception.FileWasNotCreated, filePath);
            }

            return true;
        }

        /// <summary>
        /// Validates if the "blacklist_ipv6" table exists in the specified SQLite database file.
        /// </summary>
        /// <param name="filePath">The path of the SQLite database file.</param>
        /// <returns>True if the "blacklist_ipv6" table exists; otherwise false.</returns>
        public static bool ValidateTable(string filePath)
        {
            using SQLiteConnection connection = CreateAndOpenConnection(filePath);
            using SQLiteCommand command = CreateCommand(
                connection,
                SelectNameFromTable,
                "blacklist_ipv6"
            );
            // ExecuteScalar returns null when no row matches, meaning the table is absent.
            return command.ExecuteScalar() != null;
        }

        /// <summary>
        /// Migrates the blacklist_ipv6 table in the database file to the latest version.
        /// </summary>
        /// <param name="filePath">The path of the database file.</param>
        /// <returns>True if the migration is successful, False otherwise</returns>
        public static bool MigrateTable(string filePath)
        {
            // The file must exist before the table check, or the check would open a new empty
            // database.
            CreateDbFileIfNotExist(filePath);

            // Already migrated; running CREATE TABLE again would fail because the table exists.
            if (ValidateTable(filePath))
            {
                return true;
            }

            using SQLiteConnection connection = CreateAndOpenConnection(filePath);
            using SQLiteCommand command = CreateCommand(connection, CreateTable);
            command.ExecuteNonQuery();
            connection.Close();

            return true;
        }

        /// <summary>
        /// Creates a SQLite command with the specified connection, command text, and table name.
        /// </summary>
        /// <param name="connection">The SQLite connection.</param>
        /// <param name="commandText">The SQL command text.</param>
        /// <param name="table">The table name (optional).</param>
        /// <returns>A new instance of the <see cref="SQLiteCommand"/> class.</returns>
        private static SQLiteCommand CreateCommand(
            SQLiteConnection connection,
            string commandText,
            string table = ""
        )
        {
            SQLiteCommand command = connection.CreateCommand();
            // Every command text goes through string.Format, so literal braces in SQL would have
            // to be doubled.
            command.CommandText = string.Format(commandText, table);
            return command;
        }

        /// <summary>
        /// Creates and opens a new SQLite connection.
        /// </summary>
        /// <param name="filePath">The file path of the SQLite database.</param>
        /// <returns>A new instance of the <see cref="SQLiteConnection"/> class, representing the opened connection.</returns>
        private static SQLiteConnection CreateAndOpenConnection(string filePath)
        {
            SQLiteConnection connection = new SQLiteConnection(
                string.Format(DataSource, filePath)
            );
            connection.Open();
            return connection;
        }
    }
}

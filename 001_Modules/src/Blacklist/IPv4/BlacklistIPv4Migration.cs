using System;
using System.Data.SQLite;
using System.IO;

namespace Modules.Blacklist.IPv4
{
    /// <summary>
    /// Blacklist IPv4 Migration.
    /// </summary>
    public static class BlacklistIPv4Migration
    {
        /// <summary>
        /// Data source sqlite 3.
        /// </summary>
        private const string DataSource = "Data Source={0};Version=3;";

        /// <summary>
        /// Query to create database table.
        /// </summary>
        private const string CreateTable = @"
        CREATE TABLE blacklist_ipv4 (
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
        /// Query to select table name from master database.
        /// </summary>
        private const string SelectNameFromTable = @"
        SELECT name 
        FROM sqlite_master 
        WHERE type='table' AND name='{0}';
    ";

        /// <summary>
        /// Create the database file if it doesn't exist.
        /// </summary>
        /// <param name="filePath">File path of the database.</param>
        /// <returns>Returns true if the file already existed or was successfully created; throws otherwise.</returns>
        public static bool CreateDbFileIfNotExist(string filePath)
        {
            // An existing file counts as success without being opened.
            if (File.Exists(filePath))
            {
                return true;
            }

            using SQLiteConnection connection = CreateAndOpenConnection(filePath);
            // Opening a SQLite connection on a missing path creates an empty database file;
            // closing here releases it before the check below.
            connection.Close();

            // Throws, rather than returning false, if the file still does not exist.
            return File.Exists(filePath) ? true : throw new BlacklistIPv4Exception(BlacklistIPv4Exception.FileWasNotCreated, filePath);
        }

        /// <summary>
        /// Validates the table.
        /// </summary>
        /// <param name="filePath">File path of the database.</param>
        /// <returns>Returns true if the table exists, false otherwise.</returns>
        public static bool ValidateTable(string filePath)
        {
            using SQLiteConnection connection = CreateAndOpenConnection(filePath);
            using SQLiteCommand command = CreateCommand(connection, SelectNameFromTable, "blacklist_ipv4");
            // ExecuteScalar returns null when sqlite_master has no row for the table, which is why
            // a null check is enough.
            return command.ExecuteScalar() != null;
        }

        /// <summary>
        /// Migrate the database table.
        /// </summary>
        /// <param name="filePath">File path of the database.</param>
        /// <returns>Returns true if the table exists or was successfully migrated.</returns>
        public static bool MigrateTable(string filePath)
        {
            // The file must exist first, since ValidateTable opens it.
            CreateDbFileIfNotExist(filePath);
            // Makes migration repeatable: an existing table is left untouched.
            if (ValidateTable(filePath))
            {
                return true;
            }

            using SQLiteConnection connection = CreateAndOpenConnection(filePath);
            using SQLiteCommand command = CreateCommand(connection, CreateTable);
            // The CREATE TABLE text has no braces, so formatting it with an empty table name
            // leaves it unchanged.
            command.ExecuteNonQuery();
            // Explicit close before the using block disposes the connection.
            connection.Close();
            // Always true; failures surface as exceptions.
            return true;
        }

        /// <summary>
        /// Creates a SQLite command.
        /// </summary>
        /// <param name="connection">Connection.</param>
        /// <param name="commandText">Command text.</param>
        /// <param name="table">Table name (optional).</param>
        /// <returns>Returns the created SQLite command.</returns>
        private static SQLiteCommand CreateCommand(SQLiteConnection connection, string commandText, string table = "")
        {
            // The command is tied to this connection and is disposed by the caller.
            var command = connection.CreateCommand();
            // The table name is placed into the SQL text by formatting, so the command text must
            // contain no braces other than {0}.
            command.CommandText = string.Format(commandText, table);
            // Returned without parameters.
            return command;
        }

        /// <summary>
        /// Creates and opens a database connection.
        /// </summary>
        /// <param name="filePath">File path of the database.</param>
        /// <returns>Returns the opened SQLite connection.</returns>
        private static SQLiteConnection CreateAndOpenConnection(string filePath)
        {
            // No existence check happens here, so this also creates the file on first open.
            SQLiteConnection connection = new SQLiteConnection(string.Format(DataSource, filePath));
            // Open failures propagate unwrapped.
            connection.Open();
            // The caller owns and disposes the connection.
            return connection;
        }
    }
}

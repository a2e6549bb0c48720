/*
 * Creates the SQLite database file and the blacklist_sources table on demand. MigrateTable is the
 * entry point: it ensures the file exists, looks the table up in sqlite_master and runs CREATE
 * TABLE only when the table is absent. Every step opens and disposes its own connection.
 */
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;

namespace Modules.Sources
{
    [ComVisible(true)]
    public static class BlacklistSourcesMigration
    {
        /// <summary>
        /// Version=3 selects the SQLite 3 file format; {0} receives the file path.
        /// </summary>
        private const string DataSource = "Data Source={0};Version=3;";
        /// <summary>
        /// source_name is UNIQUE, so inserting a duplicate name makes the insert throw.
        /// </summary>
        private const string CreateTable = @"
        CREATE TABLE blacklist_sources (
           id INTEGER PRIMARY KEY,
           source_name TEXT UNIQUE,
           source_value TEXT,
           description TEXT,
           source_type TEXT,
           enabled BOOLEAN,
           latest_sync TIMESTAMP NULL DEFAULT NULL,
           created_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
           updated_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP
        );
    ";
        /// <summary>
        /// The table name is placed with string.Format rather than bound as a parameter, and the
        /// only caller passes a fixed name.
        /// </summary>
        private const string SelectNameFromTable = @"
        SELECT name 
        FROM sqlite_master 
        WHERE type='table' AND name='{0}';
    ";

        /// <summary>
        /// Opening a connection to a missing path makes System.Data.SQLite create an empty database
        /// file. The check afterwards throws if the file still is not there, so the method never
        /// returns false.
        /// </summary>
        public static bool CreateDbFileIfNotExist(string filePath)
        {
            if (File.Exists(filePath))
            {
                return true;
            }
            using (SQLiteConnection connection = CreateAndOpenConnection(filePath))
            {
                connection.Close();
                if (!File.Exists(filePath))
                {
                    throw new BlacklistSourcesModelException(BlacklistSourcesModelException.FileWasNotCreated, filePath);
                }
                return true;
            }
        }

        /// <summary>
        /// ExecuteScalar returns null when sqlite_master has no matching row, meaning the table
        /// does not exist yet.
        /// </summary>
        public static bool ValidateTable(string filePath)
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(filePath))
            {
                using (SQLiteCommand command = CreateCommand(connection, SelectNameFromTable, "blacklist_sources"))
                {
                    return command.ExecuteScalar() != null;
                }
            }
        }

        /// <summary>
        /// Returns true whether the table already existed or was just created; errors surface as
        /// exceptions.
        /// </summary>
        public static bool MigrateTable(string filePath)
        {
            CreateDbFileIfNotExist(filePath);
            if (ValidateTable(filePath))
            {
                return true;
            }
            using (SQLiteConnection connection = CreateAndOpenConnection(filePath))
            {
                using (SQLiteCommand command = CreateCommand(connection, CreateTable))
                {
                    command.ExecuteNonQuery();
                    connection.Close();
                    return true;
                }
            }
        }

        /// <summary>
        /// CreateTable has no {0} placeholder, so formatting it with the empty default leaves the
        /// statement unchanged.
        /// </summary>
        private static SQLiteCommand CreateCommand(SQLiteConnection connection, string commandText, string table = "")
        {
            SQLiteCommand command = connection.CreateCommand();
            command.CommandText = string.Format(commandText, table);
            return command;
        }

        private static SQLiteConnection CreateAndOpenConnection(string filePath)
        {
            SQLiteConnection connection = new SQLiteConnection(string.Format(DataSource, filePath));
            connection.Open();
            return connection;
        }
    }
}

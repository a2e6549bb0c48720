/*
 * Opens SQLite connections and checks whether a file is a readable SQLite database and whether a
 * given table has rows. The three table validators share one body. Each opens with FailIfMissing,
 * selects every row of the quoted table and reports whether any row came back. An empty table
 * therefore gives false, and a missing table throws. QuerySelectValue and CreateCommand build a
 * lookup of configuration_value by configuration_name.
 */
using System;
using System.Data.SQLite;
using System.Runtime.InteropServices;

namespace Modules.Database.Sqlite3
{
    [ComVisible(true)]
    public static class SqliteHelper
    {
        private const string DataSource = "Data Source={0};Version=3;";

        /// <summary>
        /// The placeholders are column, table, key column and key value; CreateCommand fills the
        /// two column slots with configuration_value and configuration_name.
        /// </summary>
        public const string QuerySelectValue = "SELECT {0} FROM {1} WHERE {2} = '{3}';";

        public static SQLiteConnection CreateAndOpenConnection(string filePath, bool failIfMissing = false)
        {
            // Without failIfMissing, a missing file is created as an empty database.
            var connection = new SQLiteConnection(string.Format(DataSource, filePath) + (failIfMissing ? "FailIfMissing=True;" : ""));
            connection.Open();
            return connection;
        }

        public static SQLiteCommand CreateCommand(SQLiteConnection connection, string query, string table, string name)
        {
            // A query without placeholders, like the validators' SELECT, passes through
            // string.Format unchanged, which lets them pass a null name. Doubling single quotes
            // keeps a name such as O'Neil inside the string literal.
            return new SQLiteCommand(string.Format(query, "configuration_value", table, "configuration_name", name?.Replace("'", "''")), connection);
        }

        public static bool ValidateFileIsSqLiteDatabase(string filePath)
        {
            // Succeeds only if the file exists, opens and its header reads as a database;
            // otherwise the open or the read throws instead of returning false.
            using var connection = CreateAndOpenConnection(filePath, true);
            using var command = new SQLiteCommand("PRAGMA schema_version;", connection);
            command.ExecuteScalar();
            return true;
        }

        public static bool ValidateFileIsSqLiteDatabaseWithCorrectSchema(string filePath, string table)
        {
            using var connection = CreateAndOpenConnection(filePath, true);

            var showQuery = "SELECT * FROM " + QuoteIdentifier(table) + ";";

            using var command = CreateCommand(connection, showQuery, table, null);
            using var reader = command.ExecuteReader();

            // HasRows is true as soon as one row exists; the rows themselves are never read.
            return reader.HasRows;
        }

        public static bool ValidateFileIsSqLiteDatabaseWithCorrectSchemaAndData(string filePath, string table)
        {
            using var connection = CreateAndOpenConnection(filePath, true);

            var showQuery = "SELECT * FROM " + QuoteIdentifier(table) + ";";

            using var command = CreateCommand(connection, showQuery, table, null);
            using var reader = command.ExecuteReader();

            return reader.HasRows;
        }

        public static bool ValidateFileIsSqLiteDatabaseWithCorrectSchemaAndDataAndDataIsNotCorrupted(string filePath, string table)
        {
            using var connection = CreateAndOpenConnection(filePath, true);

            var showQuery = "SELECT * FROM " + QuoteIdentifier(table) + ";";

            using var command = CreateCommand(connection, showQuery, table, null);
            using var reader = command.ExecuteReader();

            return reader.HasRows;
        }

        private static string QuoteIdentifier(string identifier)
        {
            // Doubles embedded double quotes and wraps the name, so my"tab becomes "my""tab". A
            // null identifier yields an empty quoted name.
            return "\"" + identifier?.Replace("\"", "\"\"") + "\"";
        }
    }
}

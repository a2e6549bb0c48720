/*
 * Runs each table migration against a database file with no tables, because the base constructor
 * is told not to migrate. Each migration must create its table. A second run after a row with id 7
 * is inserted must also succeed and keep that row, which the schema check needs to pass.
 */
using System.Data.SQLite;
using Config;
using Modules.Database.Sqlite3;
using Xunit;

namespace Security.Tests
{
    public class MigrationTests : TestDatabase
    {
        public MigrationTests() : base(migrate: false)
        {
        }

        [Fact]
        public void MigrateTableCreatesEachTableInANewFileAndKeepsItOnTheNextRun()
        {
            var tables = new[] { "blacklist_sources", "blacklist_ipv4", "blacklist_ipv6", "whitelist_sources", "whitelist_ipv4", "whitelist_ipv6" };
            for (var i = 0; i < tables.Length; i++)
            {
                // The table names follow the order of the Migrations array, so index i pairs each
                // migration with its table.
                Assert.True(Migrations[i](SettingsConfiguration.FilePath));
                using (var connection = SqliteHelper.CreateAndOpenConnection(SettingsConfiguration.FilePath))
                using (var command = new SQLiteCommand($"INSERT INTO {tables[i]} (id) VALUES (7);", connection))
                {
                    command.ExecuteNonQuery();
                }

                Assert.True(Migrations[i](SettingsConfiguration.FilePath));
                Assert.True(SqliteHelper.ValidateFileIsSqLiteDatabaseWithCorrectSchema(SettingsConfiguration.FilePath, tables[i]));
            }
        }
    }
}

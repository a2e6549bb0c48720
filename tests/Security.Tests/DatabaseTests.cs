/*
 * Tests the database file service, the SQLite helper checks and queries, and two static helpers
 * that validate IP addresses and format stored times. The database tests work on the migrated file
 * that TestDatabase places in a fresh data folder. HelperTests needs no database and does not
 * derive from it.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Config;
using Modules.Blacklist.IPv4;
using Modules.Database;
using Modules.Database.Sqlite3;
using Modules.Helpers;
using Serilog;
using Xunit;

namespace Security.Tests
{
    public class DatabaseTests : TestDatabase
    {
        private readonly DatabaseFileService _files = new DatabaseFileService(new LoggerConfiguration().CreateLogger());

        [Fact]
        public void RestoringTheCurrentBackupBringsBackTheBackedUpRows()
        {
            // Before any backup exists, restoring throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => _files.RestoreCurrentBackup());
            var repository = new BlacklistIPv4Repository();
            var source = CreateSyncedSource("feed");
            repository.BulkCreate(new[] { "1.2.3.4" }, source.Id);

            // Backups are taken after one row and after two. Restoring after a third row brings
            // back 2 rows, so the restore uses the latest backup, not the first.
            _files.BackupCurrentDatabase();
            repository.BulkCreate(new[] { "5.6.7.8" }, source.Id);
            _files.BackupCurrentDatabase();
            repository.BulkCreate(new[] { "9.9.9.9" }, source.Id);
            Assert.Equal(3, repository.CountAll());

            _files.RestoreCurrentBackup();
            Assert.Equal(2, repository.CountAll());
            Assert.True(_files.HasBackupFile());
            // The extension comes back with its leading dot.
            Assert.Equal(".db", _files.GetFileExtension(SettingsConfiguration.FilePath));
        }

        [Fact]
        public void TheSizeInMegabytesIsTheByteCountOverTwoTo20()
        {
            var file = Path.Combine(DataDirectory, "sized.bin");
            // 1572864 bytes is 1.5 × 1048576, so the size reads 1.50 MB. The expected text is
            // formatted in the same current culture, so the decimal separator matches.
            File.WriteAllBytes(file, new byte[1572864]);

            Assert.Equal(1.5.ToString("0.00") + " MB", _files.GetFileSizeInMb(file));
        }

        [Fact]
        public void SchemaChecksPassOnlyForATableWithRows()
        {
            var database = SettingsConfiguration.FilePath;
            Assert.True(SqliteHelper.ValidateFileIsSqLiteDatabase(database));
            // A freshly migrated file passes as a SQLite database, yet the schema check for
            // blacklist_ipv4 fails while that table is empty and passes once it holds a row.
            Assert.False(SqliteHelper.ValidateFileIsSqLiteDatabaseWithCorrectSchema(database, "blacklist_ipv4"));

            new BlacklistIPv4Repository().BulkCreate(new[] { "1.2.3.4" }, CreateSyncedSource("feed").Id);
            Assert.True(SqliteHelper.ValidateFileIsSqLiteDatabaseWithCorrectSchema(database, "blacklist_ipv4"));
            Assert.True(SqliteHelper.ValidateFileIsSqLiteDatabaseWithCorrectSchemaAndData(database, "blacklist_ipv4"));
            Assert.True(SqliteHelper.ValidateFileIsSqLiteDatabaseWithCorrectSchemaAndDataAndDataIsNotCorrupted(database, "blacklist_ipv4"));
            // Checking a table that the file does not contain throws SQLiteException rather than
            // returning false.
            Assert.ThrowsAny<SQLiteException>(() => SqliteHelper.ValidateFileIsSqLiteDatabaseWithCorrectSchema(database, "settings"));

            var text = Path.Combine(DataDirectory, "notes.txt");
            File.WriteAllText(text, "not a database, only some text that is long enough to fill a header");
            // A text file and a missing path both make the checks throw SQLiteException, and the
            // checks leave no file behind at the missing path.
            Assert.ThrowsAny<SQLiteException>(() => SqliteHelper.ValidateFileIsSqLiteDatabase(text));
            var missing = Path.Combine(DataDirectory, "missing.db");
            Assert.ThrowsAny<SQLiteException>(() => SqliteHelper.ValidateFileIsSqLiteDatabase(missing));
            Assert.ThrowsAny<SQLiteException>(() => SqliteHelper.ValidateFileIsSqLiteDatabaseWithCorrectSchema(missing, "blacklist_ipv4"));
            Assert.False(File.Exists(missing));
        }

        [Fact]
        public void TheSettingsValueQueryReadsAValueByNameWithAQuoteInIt()
        {
            using (var connection = SqliteHelper.CreateAndOpenConnection(SettingsConfiguration.FilePath))
            {
                // The second name holds an apostrophe, doubled only inside this SQL literal, and
                // the lookup below must find it from the plain string with a single apostrophe.
                new SQLiteCommand("CREATE TABLE settings (configuration_name TEXT, configuration_value TEXT);" +
                                  "INSERT INTO settings VALUES ('rule_name', 'plain'), ('owner''s rule', 'quoted');", connection).ExecuteNonQuery();

                Assert.Equal("quoted", SqliteHelper.CreateCommand(connection, SqliteHelper.QuerySelectValue, "settings", "owner's rule").ExecuteScalar());
                Assert.Equal("plain", SqliteHelper.CreateCommand(connection, SqliteHelper.QuerySelectValue, "settings", "rule_name").ExecuteScalar());
            }
        }
    }

    public class HelperTests
    {
        [Fact]
        public void IpHelperTellsTheAddressFormsApart()
        {
            // IPv4 validation accepts leading zeros but refuses an octet over 255, a three-part
            // address, a CIDR suffix and null. IPv6 validation refuses the IPv4 form and non-hex
            // digits.
            Assert.True(IpHelper.ValidateIPv4("192.168.0.1"));
            Assert.True(IpHelper.ValidateIPv4("010.0.0.255"));
            Assert.False(IpHelper.ValidateIPv4("256.0.0.1"));
            Assert.False(IpHelper.ValidateIPv4("1.2.3"));
            Assert.False(IpHelper.ValidateIPv4("10.0.0.0/8"));
            Assert.False(IpHelper.ValidateIPv4(null));
            Assert.True(IpHelper.ValidateIPv6("2001:db8::1"));
            Assert.True(IpHelper.ValidateIPv6("::1"));
            Assert.False(IpHelper.ValidateIPv6("1.2.3.4"));
            Assert.False(IpHelper.ValidateIPv6("2001:db8::zz"));
        }

        [Fact]
        public void StoredTimesAreShownAsElapsedTimeOrNotAvailable()
        {
            // Empty and unparseable strings show as N/A, and a time just taken from UtcNow shows
            // in seconds. One written 150 minutes ago in the same yyyy-MM-dd HH:mm:ss form shows
            // as 2 hours ago.
            Assert.Equal("N/A", DateTimeHelper.FormatDefaultDateTimeFromString(""));
            Assert.Equal("N/A", DateTimeHelper.FormatDefaultDateTimeFromString("not a time"));
            Assert.Matches("^[0-9]+ seconds ago$", DateTimeHelper.FormatDefaultDateTimeFromString(DateTimeHelper.UtcNow()));
            Assert.Equal("2 hours ago", DateTimeHelper.FormatDefaultDateTimeFromString(DateTime.UtcNow.AddMinutes(-150).ToString("yyyy-MM-dd HH:mm:ss")));
        }
    }
}

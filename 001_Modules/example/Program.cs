/*
 * Runs the library end to end against the shared database. It migrates the six tables and
 * registers the first argument as a remote blacklist source, then downloads and imports it. Next
 * it stores the trimmed lines of the second argument's file as a local whitelist source and
 * bulk-inserts the valid addresses. Finally it prints counts, stats and the first page of active
 * blacklist entries not on the whitelist, and backs up the database. The migrations must run
 * first, because the blacklist sources repository throws when the database file is missing. Exit
 * codes are 2 for wrong arguments, 1 for a failed download or any exception, and 0 on success.
 */
using System;
using System.IO;
using System.Linq;
using Config;
using Modules.Blacklist;
using Modules.Blacklist.IPv4;
using Modules.Blacklist.IPv6;
using Modules.Database;
using Modules.Helpers;
using Modules.Sources;
using Modules.Whitelist.IPv4;
using Modules.Whitelist.IPv6;
using Modules.Whitelist.Sources;
using Serilog;

namespace Modules.Example
{
    /// <summary>
    /// Plays the library's caller: creates the tables, downloads and imports a blacklist source,
    /// adds a local whitelist source, prints what the repositories report and backs up the database.
    /// </summary>
    internal static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly two arguments are accepted, the list address and the whitelist file path;
            // any other count prints the usage and exits with 2.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: mono Example.exe <list address> <whitelist file>");
                return 2;
            }

            try
            {
                // Reading FilePath creates the data folder when it is missing, and every migration
                // below gets the same path.
                var database = SettingsConfiguration.FilePath;
                // The blacklist sources migration creates the file when it is missing and creates
                // the table only when sqlite_master lacks it, so it can run on every start.
                BlacklistSourcesMigration.MigrateTable(database);
                BlacklistIPv4Migration.MigrateTable(database);
                BlacklistIPv6Migration.MigrateTable(database);
                WhitelistSourcesMigration.MigrateTable(database);
                WhitelistIPv4Migration.MigrateTable(database);
                WhitelistIPv6Migration.MigrateTable(database);
                Console.WriteLine($"Database: {database}");

                // Source names are unique, so each run names its sources by the time it started.
                var name = "Example " + DateTime.UtcNow.ToString("O");
                // Create fills in the source's Id from the inserted row, and the downloader uses
                // that Id to name the source's directories. A name that already exists makes the
                // insert throw, which ends in the catch below.
                var source = new BlacklistSourcesRepository().Create(new BlacklistSourceModel(name, args[0], "Example list", "remote", true));
                var downloader = new BlacklistDownloader(new MyHttpClient());
                // False means the server answered with a failed status and nothing was written.
                // Network errors throw instead and reach the catch.
                if (!downloader.DownloadBlacklist(source))
                {
                    Console.WriteLine($"Download failed: {args[0]}");
                    return 1;
                }

                var ipv4 = new BlacklistIPv4Repository();
                var ipv6 = new BlacklistIPv6Repository();
                var import = new BlacklistImportService(ipv4, ipv6, downloader);
                // The IPv4 import runs before the IPv6 import, since interpolation holes are
                // evaluated left to right.
                Console.WriteLine($"Imported {import.ImportIpv4FromBlacklistSource(source)} IPv4 and {import.ImportIpv6FromBlacklistSource(source)} IPv6 addresses from {args[0]}");

                // Lines are trimmed once, and the same array feeds the stored whitelist source and
                // both bulk inserts.
                var lines = File.ReadAllLines(args[1]).Select(line => line.Trim()).ToArray();
                var whitelistSource = new WhitelistSourcesRepository().Create(WhitelistSourcesCreateCommand.PrepareWhitelistSourceFile(
                    name, "Example whitelist", lines, WhitelistSourceModel.GroupDefault, WhitelistSourceModel.TypeLocal, WhitelistSourceModel.TagDefault, true));
                var whitelistIpv4 = new WhitelistIPv4Repository();
                var whitelistIpv6 = new WhitelistIPv6Repository();
                // Only lines that pass the IPv4 or IPv6 check reach the address tables; other
                // lines, such as comments, are not inserted.
                whitelistIpv4.BulkCreate(lines.Where(IpHelper.ValidateIPv4).ToArray(), whitelistSource.Id);
                whitelistIpv6.BulkCreate(lines.Where(IpHelper.ValidateIPv6).ToArray(), whitelistSource.Id);

                Console.WriteLine($"Blacklist source {source.Id} ({source.Value}):");
                Console.WriteLine($"  IPv4: {ipv4.Count(source.Id)} entries, {ipv4.CountActive(source.Id)} active, {ipv4.CountMatchedWhitelist(source.Id)} on the whitelist");
                Console.WriteLine($"  IPv6: {ipv6.Count(source.Id)} entries, {ipv6.CountActive(source.Id)} active, {ipv6.CountMatchedWhitelist(source.Id)} on the whitelist");
                // Each stats collection is flattened into entries keyed by source id, and only
                // this run's source is kept. Its IPv4 and IPv6 stats are printed on separate
                // lines.
                foreach (var stats in ipv4.GetBlacklistSourcesStats().Concat(ipv6.GetBlacklistSourcesStats()).SelectMany(s => s).Where(s => s.Key == source.Id))
                {
                    Console.WriteLine($"  stats: total {stats.Value["total"]}, latest sync {stats.Value["latest_sync"]}");
                }
                // Pages 1 with 10 per page are requested for each family, so at most the first
                // page of each is listed.
                var active = ipv4.GetActiveExcludesWhitelistByBlacklistSourceId(1, 10, source.Id).Select(m => m.IpAddress)
                    .Concat(ipv6.GetActiveExcludesWhitelistByBlacklistSourceId(1, 10, source.Id).Select(m => m.IpAddress));
                Console.WriteLine($"  active, not on the whitelist (first page): {string.Join(", ", active)}");

                Console.WriteLine($"Whitelist source {whitelistSource.Id} ({whitelistSource.Value}):");
                Console.WriteLine($"  IPv4: {whitelistIpv4.CountBySourceId(whitelistSource.Id)} entries, {whitelistIpv4.CountMatchedBlacklist(whitelistSource.Id)} on the blacklist");
                Console.WriteLine($"  IPv6: {whitelistIpv6.CountBySourceId(whitelistSource.Id)} entries, {whitelistIpv6.CountMatchedBlacklist(whitelistSource.Id)} on the blacklist");

                // A Serilog logger built with no sinks writes its events nowhere.
                var files = new DatabaseFileService(new LoggerConfiguration().CreateLogger());
                files.BackupCurrentDatabase();
                // Reports the size of the file at the database path plus ".bak".
                Console.WriteLine($"Backup: {files.GetFileSizeInMb(database + ".bak")}");
                return 0;
            }
            catch (Exception e)
            {
                // GetBaseException gives the innermost exception's message, so a wrapped SQLite
                // error shows its own text.
                Console.WriteLine("Error: " + e.GetBaseException().Message);
                return 1;
            }
        }
    }
}

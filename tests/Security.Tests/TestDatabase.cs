using System;
using System.IO;
using Config;
using Modules.Blacklist.IPv4;
using Modules.Blacklist.IPv6;
using Modules.Sources;
using Modules.Whitelist.IPv4;
using Modules.Whitelist.IPv6;
using Modules.Whitelist.Sources;
using Xunit;

// Every test points LocalApplicationData (XDG_DATA_HOME under Mono) at its own folder, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Gives each test a new data folder with every table migrated.
    /// </summary>
    public abstract class TestDatabase
    {
        protected TestDatabase(bool migrate = true)
        {
            DataDirectory = Path.Combine(Path.GetTempPath(), "security-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDirectory);
            if (migrate)
            {
                foreach (var migrateTable in Migrations)
                {
                    migrateTable(SettingsConfiguration.FilePath);
                }
            }
        }

        protected string DataDirectory { get; }

        protected static readonly Func<string, bool>[] Migrations =
        {
            BlacklistSourcesMigration.MigrateTable, BlacklistIPv4Migration.MigrateTable, BlacklistIPv6Migration.MigrateTable,
            WhitelistSourcesMigration.MigrateTable, WhitelistIPv4Migration.MigrateTable, WhitelistIPv6Migration.MigrateTable,
        };

        /// <summary>
        /// A blacklist source stamped as synced, as bulk imports require.
        /// </summary>
        protected static BlacklistSourceModel CreateSyncedSource(string name)
        {
            var repository = new BlacklistSourcesRepository();
            var source = repository.Create(new BlacklistSourceModel(name, "http://127.0.0.1/" + name, "test source", "remote", true));
            source.SetLatestSync("2026-01-02 03:04:05");
            repository.UpdateLatestSync(source);
            return source;
        }

        /// <summary>
        /// A local whitelist source made from lines, as a caller makes one.
        /// </summary>
        protected static WhitelistSourceModel CreateWhitelistSource(string name, params string[] lines)
        {
            var model = WhitelistSourcesCreateCommand.PrepareWhitelistSourceFile(name, "test whitelist", lines,
                WhitelistSourceModel.GroupDefault, WhitelistSourceModel.TypeLocal, WhitelistSourceModel.TagDefault, true);
            return new WhitelistSourcesRepository().Create(model);
        }
    }
}

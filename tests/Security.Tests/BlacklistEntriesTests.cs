/*
 * Exercises the IPv4 and IPv6 blacklist entry repositories against the fresh, fully migrated
 * database that TestDatabase gives each test. Whitelist repositories join in only where timestamps
 * or whitelist matches are checked. Each test first registers a synced blacklist source, since
 * bulk imports need one. It then stores entries through Create or BulkCreate and reads them back
 * through counts, pages, disabling, deletion and whitelist matching on the same repositories.
 */
using System;
using System.Linq;
using Modules.Blacklist.IPv4;
using Modules.Blacklist.IPv6;
using Modules.Whitelist.IPv4;
using Modules.Whitelist.IPv6;
using Xunit;

namespace Security.Tests
{
    public class BlacklistEntriesTests : TestDatabase
    {
        private readonly BlacklistIPv4Repository _ipv4 = new BlacklistIPv4Repository();
        private readonly BlacklistIPv6Repository _ipv6 = new BlacklistIPv6Repository();

        [Fact]
        public void AnEntryIsCreatedFoundUpdatedAndDeleted()
        {
            var source = CreateSyncedSource("feed");

            // Create returns the stored model with its new Id, which the later FindById, Update
            // and Delete calls rely on.
            var created = _ipv4.Create(new BlacklistIPv4Model("1.2.3.4", source.Id, true));
            Assert.Equal("1.2.3.4", _ipv4.FindById(created.Id).IpAddress);

            created.IpAddress = "4.3.2.1";
            created.Enabled = false;
            // Update returns true, and the reread below shows that both the new address and the
            // cleared Enabled flag were written.
            Assert.True(_ipv4.Update(created));
            var updated = _ipv4.FindById(created.Id);
            Assert.Equal("4.3.2.1", updated.IpAddress);
            Assert.False(updated.Enabled);

            Assert.True(_ipv4.Delete(updated));
            Assert.Null(_ipv4.FindById(created.Id));
            // A second Delete of the already removed row throws instead of returning false.
            Assert.Throws<BlacklistIPv4Exception>(() => _ipv4.Delete(updated));
        }

        [Fact]
        public void ABadAddressOrAnUnknownSourceIsRefused()
        {
            var source = CreateSyncedSource("feed");

            // Each of these six calls must throw. The cases are a three-part IPv4 address, source
            // id 99 (absent from the fresh database) and a batch with one address of the wrong
            // family, and the IPv6 lines repeat them the other way round.
            Assert.Throws<BlacklistIPv4Exception>(() => _ipv4.Create(new BlacklistIPv4Model("1.2.3", source.Id, true)));
            Assert.Throws<BlacklistIPv4Exception>(() => _ipv4.Create(new BlacklistIPv4Model("1.2.3.4", 99, true)));
            Assert.Throws<BlacklistIPv4Exception>(() => _ipv4.BulkCreate(new[] { "1.2.3.4", "2001:db8::1" }, source.Id));
            Assert.Throws<BlacklistIPv6Exception>(() => _ipv6.Create(new BlacklistIPv6Model("1.2.3.4", source.Id, true)));
            Assert.Throws<BlacklistIPv6Exception>(() => _ipv6.Create(new BlacklistIPv6Model("2001:db8::1", 99, true)));
            Assert.Throws<BlacklistIPv6Exception>(() => _ipv6.BulkCreate(new[] { "2001:db8::1", "garbage" }, source.Id));
            // Nothing from the refused batches was kept, so a bulk import that fails on one line
            // stores none of its lines, not even the valid ones before it.
            Assert.Equal(0, _ipv4.CountAll() + _ipv6.CountAll());
        }

        [Fact]
        public void DisablingASourceKeepsItsEntriesButLeavesNoneActive()
        {
            var source = CreateSyncedSource("feed");
            var other = CreateSyncedSource("other");
            // There are three IPv4 entries for source, one for other, and two IPv6 entries for
            // source, so disabling source must leave other's entry untouched.
            _ipv4.BulkCreate(new[] { "1.1.1.1", "1.1.1.2", "1.1.1.3" }, source.Id);
            _ipv4.BulkCreate(new[] { "2.2.2.2" }, other.Id);
            _ipv6.BulkCreate(new[] { "2001:db8::1", "2001:db8::2" }, source.Id);

            // Paging rounds up: three entries at two per page give 2 pages, and page 2, counted
            // from 1, holds the single remaining entry.
            Assert.Equal(2, _ipv4.GetTotalPages(2, source.Id));
            Assert.Single(_ipv4.GetByBlacklistSourceId(2, 2, source.Id));
            // Disabling returns the number of rows it switched off, here all 3 IPv4 and both IPv6
            // entries of source.
            Assert.Equal(3, _ipv4.DisableByBlacklistSourceId(source.Id));
            Assert.Equal(2, _ipv6.DisableByBlacklistSourceId(source.Id));

            // Disabled rows still count in Count but not in CountActive, and CountAllActive keeps
            // only the entry of other.
            Assert.Equal(3, _ipv4.Count(source.Id));
            Assert.Equal(0, _ipv4.CountActive(source.Id));
            Assert.Equal(1, _ipv4.CountAllActive());
            Assert.Empty(_ipv4.GetActiveByBlacklistSourceId(1, 10, source.Id));
            // With no active entries the active page count is 0, not 1.
            Assert.Equal(0, _ipv4.GetActiveTotalPages(2, source.Id));
            Assert.Equal(0, _ipv6.CountActive(source.Id));
            Assert.Equal(2, _ipv6.Count(source.Id));

            // Deleting by source returns the rows removed and leaves other's single entry in
            // place.
            Assert.Equal(3, _ipv4.DeleteByBlacklistSourceId(source.Id));
            Assert.Equal(1, _ipv4.CountAll());
        }

        [Fact]
        public void StoredUpdateTimesAreReadAsUtcInAnyLocalZone()
        {
            var source = CreateSyncedSource("feed");
            var whitelist = CreateWhitelistSource("mine", "unused");
            _ipv4.BulkCreate(new[] { "1.2.3.4" }, source.Id);
            _ipv6.BulkCreate(new[] { "2001:db8::1" }, source.Id);
            new WhitelistIPv4Repository().BulkCreate(new[] { "5.6.7.8" }, whitelist.Id);
            new WhitelistIPv6Repository().BulkCreate(new[] { "2001:db8::2" }, whitelist.Id);

            // TZ is moved to a zone nine hours ahead of UTC, and ClearCachedData makes
            // TimeZoneInfo.Local read it again. A stored UTC time read as local time would then be
            // off by 32400 seconds and fall outside the window checked below.
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // Each row was written moments ago, so its update timestamp in Unix seconds must
                // lie within the 60 seconds before now, for both blacklist tables and both
                // whitelist tables.
                Assert.InRange(_ipv4.GetByBlacklistSourceId(1, 10, source.Id).Single().GetUpdatedTimestamp(), now - 60, now);
                Assert.InRange(_ipv6.GetByBlacklistSourceId(1, 10, source.Id).Single().GetUpdatedTimestamp(), now - 60, now);
                Assert.InRange(new WhitelistIPv4Repository().GetBySourceId(1, 10, whitelist.Id).Single().GetUpdatedTimestamp(), now - 60, now);
                Assert.InRange(new WhitelistIPv6Repository().GetBySourceId(1, 10, whitelist.Id).Single().GetUpdatedTimestamp(), now - 60, now);
            }
            finally
            {
                // The old TZ is put back even when an assertion fails, and the cache is cleared
                // again so later tests run in the original zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void AnEntryOnTheWhitelistIsCountedAsMatchedAndLeftOutOfTheActivePage()
        {
            var source = CreateSyncedSource("feed");
            _ipv4.BulkCreate(new[] { "1.2.3.4", "5.6.7.8" }, source.Id);
            _ipv6.BulkCreate(new[] { "2001:db8::1", "2001:db8::2" }, source.Id);
            var whitelist = CreateWhitelistSource("mine", "5.6.7.8", "2001:db8::2");
            new WhitelistIPv4Repository().BulkCreate(new[] { "5.6.7.8" }, whitelist.Id);
            new WhitelistIPv6Repository().BulkCreate(new[] { "2001:db8::2" }, whitelist.Id);

            // The matched count and the most recent match both point at the whitelisted address,
            // while the active page that leaves out whitelisted entries keeps only the other one.
            Assert.Equal(1, _ipv4.CountMatchedWhitelist(source.Id));
            Assert.Equal("5.6.7.8", _ipv4.GetRecentMatchedWhitelist(source.Id).IpAddress);
            Assert.Equal("1.2.3.4", Assert.Single(_ipv4.GetActiveExcludesWhitelistByBlacklistSourceId(1, 10, source.Id)).IpAddress);
            Assert.Equal(1, _ipv6.CountMatchedWhitelist(source.Id));
            Assert.Equal("2001:db8::1", Assert.Single(_ipv6.GetActiveExcludesWhitelistByBlacklistSourceId(1, 10, source.Id)).IpAddress);
        }
    }
}

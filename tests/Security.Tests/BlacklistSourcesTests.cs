/*
 * Checks the blacklist source repository and how the IPv4 entry repository depends on it. The
 * tests cover bulk imports into a synced source and refusal of a missing or never-synced source.
 * They also cover paging, activation, update and deletion of sources, each in a fresh per-test
 * database.
 */
using System.Linq;
using Modules.Blacklist.IPv4;
using Modules.Sources;
using Xunit;

namespace Security.Tests
{
    public class BlacklistSourcesTests : TestDatabase
    {
        private readonly BlacklistSourcesRepository _sources = new BlacklistSourcesRepository();
        private readonly BlacklistIPv4Repository _ipv4 = new BlacklistIPv4Repository();

        [Fact]
        public void ASyncedSourceTakesABulkImportAndReportsItsTotal()
        {
            var source = CreateSyncedSource("feed");

            // The comment line is skipped and the surrounding spaces are trimmed, so 2 of the 3
            // lines are saved and that count is returned.
            var saved = _ipv4.BulkCreate(new[] { "# a comment", "1.2.3.4", " 5.6.7.8 " }, source.Id);

            Assert.Equal(2, saved);
            // Stats come back as one dictionary keyed by source id, with the total held as a
            // string.
            var stats = Assert.Single(_ipv4.GetBlacklistSourcesStats());
            Assert.Equal("2", stats[source.Id]["total"]);
            // Addresses are sorted before comparing, because the order in which entries are
            // returned is not part of the check.
            Assert.Equal(new[] { "1.2.3.4", "5.6.7.8" }, _ipv4.GetByBlacklistSourceId(1, 10, source.Id).Select(m => m.IpAddress).OrderBy(ip => ip));
        }

        [Fact]
        public void BulkCreateRefusesAnUnknownOrUnsyncedSource()
        {
            Assert.Null(_sources.FindById(42));
            Assert.Throws<BlacklistIPv4Exception>(() => _ipv4.BulkCreate(new[] { "1.2.3.4" }, 42));

            // A source created without SetLatestSync is refused with this message, and
            // GetLatestSyncedId reports 0 while no source has been synced.
            var unsynced = _sources.Create(new BlacklistSourceModel("unsynced", "http://127.0.0.1/list", "never synced", "remote", true));
            var error = Assert.Throws<BlacklistIPv4Exception>(() => _ipv4.BulkCreate(new[] { "1.2.3.4" }, unsynced.Id));
            Assert.Equal("Invalid latest sync.", error.Message);
            Assert.Equal(0, _sources.GetLatestSyncedId());
        }

        [Fact]
        public void SourcesArePagedFromOneUpdatedAndDeleted()
        {
            for (var i = 1; i <= 5; i++)
            {
                // Only even i are enabled, so sources 2 and 4 are active and 1, 3 and 5 are
                // inactive.
                _sources.Create(new BlacklistSourceModel("source " + i, "http://127.0.0.1/" + i, "description", "remote", i % 2 == 0));
            }

            // Five sources at two per page give 3 pages. Page 2 holds sources 3 and 4 and page 3
            // only source 5, so pages count from 1 in creation order.
            Assert.Equal(3, _sources.GetTotalPages(2));
            Assert.Equal(new[] { "source 3", "source 4" }, _sources.GetPaginate(2, 2).Select(s => s.Name));
            Assert.Equal("source 5", Assert.Single(_sources.GetPaginate(3, 2)).Name);
            Assert.Equal(2, _sources.GetActive(10).Count);
            Assert.Equal(3, _sources.GetInactive(10).Count);

            // The first row of the default page is the disabled source 1, so enabling it raises
            // the active count from 2 to 3.
            var first = _sources.GetPaginate()[0];
            first.Enabled = true;
            Assert.True(_sources.Update(first));
            Assert.Equal(3, _sources.GetActive(10).Count);
            Assert.True(_sources.Delete(first.Id));
            Assert.Null(_sources.FindById(first.Id));
            Assert.Equal(4, _sources.Count());
        }
    }
}

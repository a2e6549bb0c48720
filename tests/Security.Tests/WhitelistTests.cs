/*
 * Tests whitelist sources and the IPv4 and IPv6 whitelist entry repositories in a fresh per-test
 * database. Sources come from CreateWhitelistSource, which writes the given lines to a file and
 * stores the source with that file's path as its value. Entries are then bulk created for a source
 * and checked through counts, paging, disabling, deletion and matches against blacklist entries.
 */
using System.IO;
using System.Linq;
using Modules.Blacklist.IPv4;
using Modules.Blacklist.IPv6;
using Modules.Whitelist.IPv4;
using Modules.Whitelist.IPv6;
using Modules.Whitelist.Sources;
using Xunit;

namespace Security.Tests
{
    public class WhitelistTests : TestDatabase
    {
        private readonly WhitelistSourcesRepository _sources = new WhitelistSourcesRepository();
        private readonly WhitelistIPv4Repository _ipv4 = new WhitelistIPv4Repository();
        private readonly WhitelistIPv6Repository _ipv6 = new WhitelistIPv6Repository();

        [Fact]
        public void ALocalSourceIsCreatedFromLinesListedSyncedAndDeleted()
        {
            var source = CreateWhitelistSource("office", "10.0.0.1", "10.0.0.2");

            // The source value is the path of the file written from the lines, one address per
            // line.
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, File.ReadAllLines(source.Value));
            var stored = _sources.FindById(source.Id);
            Assert.Equal("office", stored.Name);
            Assert.True(stored.Enabled);
            // A source that was never synced has an empty LatestSync string.
            Assert.Equal("", stored.LatestSync);

            CreateWhitelistSource("home", "10.0.0.3");
            CreateWhitelistSource("lab", "10.0.0.4");
            // Three sources at two per page give 2 pages, and the second holds only lab, the last
            // one created.
            Assert.Equal(2, _sources.GetTotalPages(2));
            Assert.Equal("lab", Assert.Single(_sources.GetPaginate(2, 2)).Name);
            Assert.Equal(3, _sources.GetByType(10, WhitelistSourceModel.TypeLocal).Count);

            // Stamping the sync time makes this source the one GetLatestSyncedId returns.
            Assert.True(_sources.UpdateLatestSyncById(source.Id));
            Assert.NotEqual("", _sources.FindById(source.Id).LatestSync);
            Assert.Equal(source.Id, _sources.GetLatestSyncedId());

            Assert.True(_sources.Delete(source.Id));
            Assert.Null(_sources.FindById(source.Id));
            Assert.Equal(2, _sources.Count());
        }

        [Fact]
        public void TheValidatorRefusesAnInvalidSource()
        {
            // An existing file from the preparing helper, so that in each call below only the
            // overridden field can make the model invalid.
            var file = WhitelistSourcesCreateCommand.PrepareWhitelistSourceFile("x", "d", new[] { "10.0.0.1" }, "g", "t", "x", true).Value;
            // Builds a valid model by default, and each argument given overrides one field.
            WhitelistSourceModel Model(string name = "office", string value = null, string group = WhitelistSourceModel.GroupDefault,
                string type = WhitelistSourceModel.TypeLocal, string tags = WhitelistSourceModel.TagDefault)
            {
                return new WhitelistSourceModel(name, value ?? file, "description", group, type, tags, true);
            }

            // Each case is refused with its own message: a two-letter name, a missing file, the
            // custom group and two tags. The remote type brings the file message as well, even
            // though the file exists.
            Assert.Equal("Invalid name.", Assert.Throws<WhitelistSourcesException>(() => _sources.Create(Model(name: "ab"))).Message);
            Assert.Equal("Invalid value. File does not exist.", Assert.Throws<WhitelistSourcesException>(() => _sources.Create(Model(value: file + ".missing"))).Message);
            Assert.Equal("Invalid whitelist group.", Assert.Throws<WhitelistSourcesException>(() => _sources.Create(Model(group: WhitelistSourceModel.GroupCustom))).Message);
            Assert.Equal("Invalid value. File does not exist.", Assert.Throws<WhitelistSourcesException>(() => _sources.Create(Model(type: "remote"))).Message);
            Assert.Equal("Invalid tags.", Assert.Throws<WhitelistSourcesException>(() => _sources.Create(Model(tags: "default,other"))).Message);
            // None of the refused models was stored.
            Assert.Equal(0, _sources.Count());
        }

        [Fact]
        public void BulkCreateStoresAGoodBatchAndRefusesABatchWithOneBadLine()
        {
            var source = CreateWhitelistSource("office", "unused");

            // One bad line refuses the whole batch, so an IPv4 batch with a three-part address and
            // an IPv6 batch with an IPv4 address both store nothing.
            Assert.Throws<WhitelistIPv4Exception>(() => _ipv4.BulkCreate(new[] { "10.0.0.1", "10.0.0" }, source.Id));
            Assert.Throws<WhitelistIPv6Exception>(() => _ipv6.BulkCreate(new[] { "2001:db8::1", "10.0.0.1" }, source.Id));
            Assert.Equal(0, _ipv4.CountAll() + _ipv6.CountAll());

            // The comment line is skipped, so 2 of the 3 lines are stored and counted.
            Assert.Equal(2, _ipv4.BulkCreate(new[] { "# office", "10.0.0.1", "10.0.0.2" }, source.Id));
            Assert.Equal(1, _ipv6.BulkCreate(new[] { "2001:db8::1" }, source.Id));
            Assert.Equal(2, _ipv4.CountBySourceId(source.Id));
            Assert.Equal("2", _ipv4.GetWhitelistSourcesStats().Single()[source.Id]["total"]);
            // Two entries at ten per page give 1 page.
            Assert.Equal(1, _ipv4.GetTotalPagesBySourceId(10, source.Id));

            // Disable and delete each return the number of rows they changed.
            Assert.Equal(2, _ipv4.DisableBySourceId(source.Id));
            Assert.Equal(0, _ipv4.CountActive(source.Id));
            Assert.Equal(1, _ipv6.DeleteBySourceId(source.Id));
            Assert.Equal(0, _ipv6.CountAll());
        }

        [Fact]
        public void AWhitelistEntryMatchesTheBlacklistWhateverTheBlacklistSourceId()
        {
            // The blacklist entries go into the second of two blacklist sources, and the whitelist
            // match below must find them whatever source id they carry.
            CreateSyncedSource("first");
            var blacklist = CreateSyncedSource("second");
            new BlacklistIPv4Repository().BulkCreate(new[] { "1.2.3.4" }, blacklist.Id);
            new BlacklistIPv6Repository().BulkCreate(new[] { "2001:db8::1" }, blacklist.Id);
            var source = CreateWhitelistSource("office", "unused");

            _ipv4.BulkCreate(new[] { "1.2.3.4", "4.3.2.1" }, source.Id);
            // The raw IPv6 line keeps a trailing space, yet the address read back below has none
            // and still matches the blacklist entry.
            _ipv6.UnsafeBulkCreate(new[] { "2001:db8::1 " }, source.Id);

            Assert.Equal(1, _ipv4.CountMatchedBlacklist(source.Id));
            Assert.Equal("1.2.3.4", _ipv4.GetRecentMatchedBlacklist(source.Id).IpAddress);
            Assert.Equal("2001:db8::1", _ipv6.GetBySourceId(1, 10, source.Id).Single().IpAddress);
            Assert.Equal(1, _ipv6.CountMatchedBlacklist(source.Id));
        }
    }
}

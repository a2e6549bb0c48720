/*
 * Tests the downloader and import service against a test database, using a fake client that
 * returns a fixed five-line list with a chosen status. The first test checks that a download
 * splits and imports two IPv4 addresses and one IPv6 address, records the sync date and removes
 * the temporary directory. The second test checks that a failed status writes nothing and that an
 * unsaved source is refused. The third test checks that each file import leaves only the file's
 * addresses active for that source.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Modules.Blacklist;
using Modules.Blacklist.IPv4;
using Modules.Blacklist.IPv6;
using Modules.Sources;
using Modules.Sources.Interfaces;
using Xunit;

namespace Security.Tests
{
    public class BlacklistDownloaderTests : TestDatabase
    {
        private sealed class ListClient : IMyHttpClient
        {
            /// <summary>
            /// A public field, so a test can switch the fake response to a failing status before
            /// downloading.
            /// </summary>
            public HttpStatusCode Status = HttpStatusCode.OK;

            public Task<HttpResponseMessage> GetAsync(string requestUri)
            {
                // The body has a "#" header line, one IPv4 address, one IPv6 address, a
                // non-address line and an IPv4 address padded with spaces. After trimming, that
                // yields two IPv4 addresses and one IPv6 address, and the other two lines become
                // comments that imports skip.
                return Task.FromResult(new HttpResponseMessage(Status)
                {
                    Content = new StringContent("# feed header\n1.2.3.4\n2001:db8::1\nnot an address\n 5.6.7.8 \n"),
                });
            }
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so Status starts at OK every time.
        /// </summary>
        private readonly ListClient _client = new ListClient();
        private readonly BlacklistSourcesRepository _sources = new BlacklistSourcesRepository();
        private readonly BlacklistIPv4Repository _ipv4 = new BlacklistIPv4Repository();
        private readonly BlacklistIPv6Repository _ipv6 = new BlacklistIPv6Repository();

        private BlacklistSourceModel CreateSource()
        {
            // Each test creates "feed" only once, because a second source with that name would
            // break the UNIQUE constraint.
            return _sources.Create(new BlacklistSourceModel("feed", "http://127.0.0.1/list.txt", "a feed", "remote", true));
        }

        [Fact]
        public void ADownloadedListImportsExactlyItsAddresses()
        {
            var source = CreateSource();
            var downloader = new BlacklistDownloader(_client);
            var import = new BlacklistImportService(_ipv4, _ipv6, downloader);

            Assert.True(downloader.DownloadBlacklist(source));

            // Reads the row back so the check covers the stored sync date, not only the in-memory
            // model.
            Assert.NotEqual("", _sources.FindById(source.Id).LatestSync);
            Assert.Equal(2, import.ImportIpv4FromBlacklistSource(source));
            Assert.Equal(1, import.ImportIpv6FromBlacklistSource(source));
            Assert.Equal(new[] { "1.2.3.4", "5.6.7.8" }, _ipv4.GetActiveByBlacklistSourceId(1, 10, source.Id).Select(m => m.IpAddress).OrderBy(ip => ip));
            Assert.Equal("2001:db8::1", Assert.Single(_ipv6.GetActiveByBlacklistSourceId(1, 10, source.Id)).IpAddress);
            // ValidateAndMoveFile deletes the temporary directory after writing the final files.
            Assert.False(Directory.Exists(downloader.GetTemporaryDirectory(source)));
        }

        [Fact]
        public void AFailedStatusLeavesNoFilesAndAnUnknownSourceIsRefused()
        {
            var source = CreateSource();
            var downloader = new BlacklistDownloader(_client);
            _client.Status = HttpStatusCode.NotFound;

            // The status is checked before any directory is created, so no final directory exists
            // afterwards.
            Assert.False(downloader.DownloadBlacklist(source));
            Assert.False(Directory.Exists(downloader.GetFinalDirectory(source)));
            // The sync date was never written, so the NULL column reads back as "".
            Assert.Equal("", _sources.FindById(source.Id).LatestSync);

            // This model was never stored, so its Id stays 0, and the import must refuse it with
            // BlacklistSourcesModelException.
            var unknown = new BlacklistSourceModel("unknown", "http://127.0.0.1/x", "not stored", "remote", true);
            var import = new BlacklistImportService(_ipv4, _ipv6, downloader);
            Assert.Throws<BlacklistSourcesModelException>(() => import.ImportIpv4FromBlacklistSource(unknown));
        }

        [Fact]
        public void AFileImportDisablesTheSourcesEarlierEntriesThenReadsTheFile()
        {
            var source = CreateSyncedSource("file");
            var import = new BlacklistImportService(_ipv4, _ipv6, new BlacklistDownloader(_client));
            var file = Path.Combine(DataDirectory, "list.txt");
            File.WriteAllLines(file, new[] { "12.0.0.1", "# skipped", "12.0.0.2" });

            // The "# skipped" line is not counted, so two addresses are imported.
            Assert.Equal(2, import.ImportIpv4FromFile(file, source.Id));
            Assert.Equal(new[] { "12.0.0.1", "12.0.0.2" }, _ipv4.GetActiveByBlacklistSourceId(1, 10, source.Id).Select(m => m.IpAddress).OrderBy(ip => ip));

            File.WriteAllLines(file, new[] { "12.0.0.2" });
            Assert.Equal(1, import.ImportIpv4FromFile(file, source.Id));
            Assert.Equal("12.0.0.2", Assert.Single(_ipv4.GetActiveByBlacklistSourceId(1, 10, source.Id)).IpAddress);

            File.WriteAllLines(file, new[] { "2001:db8::1" });
            // The same replacement holds for IPv6: after the second file, only 2001:db8::2 is
            // active.
            Assert.Equal(1, import.ImportIpv6FromFile(file, source.Id));
            File.WriteAllLines(file, new[] { "2001:db8::2" });
            Assert.Equal(1, import.ImportIpv6FromFile(file, source.Id));
            Assert.Equal("2001:db8::2", Assert.Single(_ipv6.GetActiveByBlacklistSourceId(1, 10, source.Id)).IpAddress);
        }
    }
}

using Modules.Helpers;
using Modules.Sources.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Modules.Sources
{
    /// <summary>
    /// Downloads a source's list into its temporary directory, then splits it into
    /// blacklist-ipv4.txt and blacklist-ipv6.txt in its final directory.
    /// </summary>
    [ComVisible(true)]
    public class BlacklistDownloader : IBlacklistDownloader
    {
        private const string DownloadFileName = "blacklist.txt";
        private const string IPv4FileName = "blacklist-ipv4.txt";
        private const string IPv6FileName = "blacklist-ipv6.txt";

        private readonly IMyHttpClient _httpClient;
        private string _baseDirectory;

        public BlacklistDownloader(IMyHttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// Sources live under the data folder unless OverrideBaseDirectory was called.
        /// </summary>
        private string BaseDirectory => _baseDirectory ?? Path.Combine(Config.SettingsConfiguration.DataDirectory, "Sources");

        public void OverrideBaseDirectory(string directory)
        {
            _baseDirectory = directory;
        }

        /// <summary>
        /// Returns false and changes nothing when the server answers with a failed status.
        /// </summary>
        public bool DownloadBlacklist(BlacklistSourceModel source)
        {
            using (var response = _httpClient.GetAsync(source.Value).GetAwaiter().GetResult())
            {
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }

                var tempDirectory = GetTemporaryDirectory(source);
                Directory.CreateDirectory(tempDirectory);
                File.WriteAllText(Path.Combine(tempDirectory, DownloadFileName), response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }

            ValidateAndMoveFile(GetTemporaryDirectory(source), GetFinalDirectory(source));
            UpdateLatestSyncDate(source);
            return true;
        }

        /// <summary>
        /// A line that is neither IPv4 nor IPv6 is kept as a "#" comment, which bulk imports skip,
        /// or dropped when commentNonIp is false. The temporary directory is removed afterwards.
        /// </summary>
        public void ValidateAndMoveFile(string tempDirectory, string finalDirectory, bool commentNonIp = true)
        {
            var ipv4 = new List<string>();
            var ipv6 = new List<string>();
            foreach (var line in Directory.GetFiles(tempDirectory).SelectMany(File.ReadAllLines).Select(line => line.Trim()))
            {
                if (IpHelper.ValidateIPv4(line))
                {
                    ipv4.Add(line);
                }
                else if (IpHelper.ValidateIPv6(line))
                {
                    ipv6.Add(line);
                }
                else if (commentNonIp)
                {
                    var comment = line.StartsWith("#") ? line : "# " + line;
                    ipv4.Add(comment);
                    ipv6.Add(comment);
                }
            }

            Directory.CreateDirectory(finalDirectory);
            File.WriteAllLines(Path.Combine(finalDirectory, IPv4FileName), ipv4);
            File.WriteAllLines(Path.Combine(finalDirectory, IPv6FileName), ipv6);
            Directory.Delete(tempDirectory, true);
        }

        public BlacklistSourceModel UpdateLatestSyncDate(BlacklistSourceModel source)
        {
            source.SetLatestSync(DateTimeHelper.UtcNow());
            new BlacklistSourcesRepository().UpdateLatestSync(source);
            return source;
        }

        public string GetTemporaryDirectory(BlacklistSourceModel source)
        {
            return Path.Combine(BaseDirectory, source.Id.ToString(), "temp");
        }

        public string GetFinalDirectory(BlacklistSourceModel source)
        {
            return Path.Combine(BaseDirectory, source.Id.ToString(), "final");
        }
    }
}

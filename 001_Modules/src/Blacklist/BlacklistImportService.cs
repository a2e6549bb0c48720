/*
 * Replaces the stored IPv4 or IPv6 rows of one blacklist source with the lines of a text file, and
 * returns the count that the repository's BulkCreate reports. File-based imports take a path
 * directly. Source-based imports first confirm the source exists, then read blacklist-ipv4.txt or
 * blacklist-ipv6.txt from the directory the downloader gives for that source. Every import
 * disables the source's current rows before bulk-creating the new ones. The collection methods run
 * the single-source import for each model.
 */
using Modules.Blacklist.Interfaces;
using Modules.Database;
using Modules.Sources;
using Modules.Sources.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Modules.Blacklist
{
    [ComVisible(true)]
    public class BlacklistImportService : IBlacklistImportService
    {
        private readonly IBlacklistDownloader _downloader;
        private readonly IBlacklistIPv4Repository _ipv4Repository;
        private readonly IBlacklistIPv6Repository _ipv6Repository;

        public BlacklistImportService(
            IBlacklistIPv4Repository ipv4Repository,
            IBlacklistIPv6Repository ipv6Repository,
            IBlacklistDownloader downloader
        )
        {
            _ipv4Repository = ipv4Repository;
            _ipv6Repository = ipv6Repository;
            _downloader = downloader;
        }

        public int ImportIpv4FromFile(string filePath, long blacklistSourceId)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("File not found", filePath);
            }
            // Disabling comes only after the file check passes, so a missing file leaves existing
            // rows untouched. If reading or BulkCreate then fails, nothing here re-enables the
            // disabled rows.
            _ipv4Repository.DisableByBlacklistSourceId(blacklistSourceId);

            // Lines go to BulkCreate exactly as read, including blank lines and surrounding
            // whitespace; nothing is trimmed or filtered here.
            var fileProcessedLines = File.ReadAllLines(filePath);

            return _ipv4Repository.BulkCreate(fileProcessedLines, blacklistSourceId);
        }

        public int ImportIpv6FromFile(string filePath, long blacklistSourceId)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("File not found", filePath);
            }

            _ipv6Repository.DisableByBlacklistSourceId(blacklistSourceId);

            var fileProcessedLines = File.ReadAllLines(filePath);

            return _ipv6Repository.BulkCreate(fileProcessedLines, blacklistSourceId);
        }

        public int ImportIpv4FromBlacklistSource(BlacklistSourceModel model)
        {
            EnsureBlacklistSourceExists(model);

            // The file name is fixed per address family, so the IPv4 and IPv6 imports of one
            // source read side by side from the same downloader directory.
            var path = Path.Combine(_downloader.GetFinalDirectory(model), "blacklist-ipv4.txt");

            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found", path);
            }

            _ipv4Repository.DisableByBlacklistSourceId(model.Id);

            var lines = File.ReadAllLines(path);

            return _ipv4Repository.BulkCreate(lines, model.Id);
        }

        public int ImportIpv6FromBlacklistSource(BlacklistSourceModel model)
        {
            EnsureBlacklistSourceExists(model);

            var path = Path.Combine(_downloader.GetFinalDirectory(model), "blacklist-ipv6.txt");

            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found", path);
            }

            _ipv6Repository.DisableByBlacklistSourceId(model.Id);

            var lines = File.ReadAllLines(path);

            return _ipv6Repository.BulkCreate(lines, model.Id);
        }

        /// <summary>
        /// ToList forces every import to run at once, in collection order. An exception from one
        /// source stops the rest, and sources already imported keep their new rows. Each element is
        /// a one-entry dictionary keyed by its model, so three sources give a list of three
        /// dictionaries.
        /// </summary>
        public List<Dictionary<BlacklistSourceModel, int>> ImportIPv4FromBlacklistSourceCollection(
            IEnumerable<BlacklistSourceModel> collection
        )
        {
            return collection.Select(model =>
            {
                return new Dictionary<BlacklistSourceModel, int>
                {
                    { model, ImportIpv4FromBlacklistSource(model) }
                };
            }).ToList();
        }

        public List<Dictionary<BlacklistSourceModel, int>> ImportIPv6FromBlacklistSourceCollection(
            IEnumerable<BlacklistSourceModel> collection
        )
        {
            return collection.Select(model =>
            {
                return new Dictionary<BlacklistSourceModel, int>
                {
                    { model, ImportIpv6FromBlacklistSource(model) }
                };
            }).ToList();
        }

        /// <summary>
        /// Looks the source up by Id alone; no other field of the model is compared with the stored
        /// record. A null result throws before any file is read or any row is disabled.
        /// </summary>
        private static void EnsureBlacklistSourceExists(BlacklistSourceModel model)
        {
            var blacklistSource = new BlacklistSourcesRepository().FindById(model.Id);

            if (blacklistSource == null)
            {
                throw new BlacklistSourcesModelException("Blacklist source not found");
            }
        }
    }
}

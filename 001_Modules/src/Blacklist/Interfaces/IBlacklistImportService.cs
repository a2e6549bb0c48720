/*
 * Declares imports of IPv4 and IPv6 entries, either from a file path plus a source id or from
 * source models, with each single import returning an int.
 */
using Modules.Sources;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Modules.Blacklist.Interfaces
{
    [ComVisible(true)]
    public interface IBlacklistImportService
    {
        int ImportIpv4FromFile(string filePath, long blacklistSourceId);
        int ImportIpv6FromFile(string filePath, long blacklistSourceId);
        int ImportIpv4FromBlacklistSource(BlacklistSourceModel model);
        int ImportIpv6FromBlacklistSource(BlacklistSourceModel model);
        /// <summary>
        /// The result is a list of dictionaries, each pairing a source model with an int, so a
        /// collection import reports per source rather than one total.
        /// </summary>
        List<Dictionary<BlacklistSourceModel, int>> ImportIPv4FromBlacklistSourceCollection(IEnumerable<BlacklistSourceModel> collection);
        List<Dictionary<BlacklistSourceModel, int>> ImportIPv6FromBlacklistSourceCollection(IEnumerable<BlacklistSourceModel> collection);
    }
}

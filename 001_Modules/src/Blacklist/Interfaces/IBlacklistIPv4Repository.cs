/*
 * Declares the storage contract for IPv4 blacklist entries, each tied to a source by a long id. It
 * covers create, read, update and delete of single models, bulk insert from address strings, and
 * disable, delete and count by source. Paged reads take a page number and a page size, and the
 * page-count methods take the same size so a caller can bound its paging loop. Matched-whitelist
 * lookups sit beside the plain counts.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

using Modules.Blacklist.IPv4;

namespace Modules.Blacklist.Interfaces
{
    /// <summary>
    /// ComVisible(true) exposes this interface to COM clients when the assembly is registered for
    /// COM.
    /// </summary>
    [ComVisible(true)]
    public interface IBlacklistIPv4Repository
    {
        /// <summary>
        /// Each dictionary maps a long key to a string-to-string map, and the signature does not
        /// fix what those keys hold.
        /// </summary>
        ObservableCollection<Dictionary<long, Dictionary<string, string>>> GetBlacklistSourcesStats();
        ObservableCollection<BlacklistIPv4Model> GetByBlacklistSourceId(int page, int limit, long blacklistSourceId);
        ObservableCollection<BlacklistIPv4Model> GetActiveByBlacklistSourceId(int page, int limit, long blacklistSourceId);
        ObservableCollection<BlacklistIPv4Model> GetActiveExcludesWhitelistByBlacklistSourceId(int page, int limit, long blacklistSourceId);
        BlacklistIPv4Model Create(BlacklistIPv4Model model);
        /// <summary>
        /// One source id applies to every string in the array, and the int result comes back
        /// instead of the created models.
        /// </summary>
        int BulkCreate(string[] ips, long blacklistSourceId);
        bool Delete(BlacklistIPv4Model model);
        int DeleteByBlacklistSourceId(long blacklistSourceId);
        BlacklistIPv4Model FindById(long id);
        BlacklistIPv4Model GetRecentUpdatedModel();
        BlacklistIPv4Model GetRecentUpdatedModelBySource(long sourceId);
        BlacklistIPv4Model GetAllRecentMatchedWhitelist();
        BlacklistIPv4Model GetRecentMatchedWhitelist(long sourceId);
        bool Update(BlacklistIPv4Model model);
        bool UpdateLatestSync(BlacklistIPv4Model model);
        int DisableByBlacklistSourceId(long blacklistSourceId);
        int Count(long blacklistSourceId);
        int CountActive(long blacklistSourceId);
        int CountAll();
        int CountAllActive();
        int GetTotalPages(int limit, long blacklistSourceId);
        int GetActiveTotalPages(int limit, long blacklistSourceId);
        int GetAllPages(int limit);
        int CountAllMatchedWhitelist();
        int CountMatchedWhitelist(long sourceId);
    }
}

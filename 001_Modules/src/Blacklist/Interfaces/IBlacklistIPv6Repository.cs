/*
 * Declares the storage contract for IPv6 blacklist entries and matches the IPv4 blacklist
 * repository member for member, with BlacklistIPv6Model in place of BlacklistIPv4Model and the
 * members in a different order. Entries are grouped by a long source id for bulk insert, disable,
 * delete and counts. The paged getters take a page and a limit, and GetTotalPages and
 * GetActiveTotalPages take the same limit so both sides of a paging loop agree.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

using Modules.Blacklist.IPv6;

namespace Modules.Blacklist.Interfaces
{
    /// <summary>
    /// ComVisible(true) exposes this interface to COM clients once the assembly is registered.
    /// </summary>
    [ComVisible(true)]
    public interface IBlacklistIPv6Repository
    {
        ObservableCollection<Dictionary<long, Dictionary<string, string>>> GetBlacklistSourcesStats();
        BlacklistIPv6Model Create(BlacklistIPv6Model model);
        /// <summary>
        /// Takes raw address strings, all filed under one source id, and returns an int rather than
        /// the created models.
        /// </summary>
        int BulkCreate(string[] ips, long blacklistSourceId);
        BlacklistIPv6Model FindById(long id);
        BlacklistIPv6Model GetRecentUpdatedModel();
        BlacklistIPv6Model GetRecentUpdatedModelBySource(long sourceId);
        BlacklistIPv6Model GetAllRecentMatchedWhitelist();
        BlacklistIPv6Model GetRecentMatchedWhitelist(long sourceId);
        bool Update(BlacklistIPv6Model model);
        bool UpdateLatestSync(BlacklistIPv6Model model);
        int DisableByBlacklistSourceId(long blacklistSourceId);
        bool Delete(BlacklistIPv6Model model);
        int DeleteByBlacklistSourceId(long blacklistSourceId);
        int Count(long blacklistSourceId);
        int CountActive(long blacklistSourceId);
        int CountAll();
        int CountAllActive();
        int GetTotalPages(int limit, long blacklistSourceId);
        int GetActiveTotalPages(int limit, long blacklistSourceId);
        int GetAllPages(int limit);
        int CountAllMatchedWhitelist();
        int CountMatchedWhitelist(long sourceId);
        /// <summary>
        /// Each of the three paged getters takes the page before the limit, the same order used by
        /// the IPv4 repository.
        /// </summary>
        ObservableCollection<BlacklistIPv6Model> GetByBlacklistSourceId(int page, int limit, long blacklistSourceId);
        ObservableCollection<BlacklistIPv6Model> GetActiveByBlacklistSourceId(int page, int limit, long blacklistSourceId);
        ObservableCollection<BlacklistIPv6Model> GetActiveExcludesWhitelistByBlacklistSourceId(int page, int limit, long blacklistSourceId);
    }
}

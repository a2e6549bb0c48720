/*
 * Declares storage for IPv6 whitelist entries and holds the same members as the IPv4 whitelist
 * repository, with WhitelistIPv6Model in place of WhitelistIPv4Model and the order shifted. The
 * one exception is UpdateLatestSyncById, which this interface lacks, so IPv6 sync timestamps can
 * only go through UpdateLatestSync with a model. Paging pairs GetTotalPagesBySourceId with the
 * paged getters using the same limit.
 */
using Modules.Whitelist.IPv6;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Modules.Whitelist.Interfaces
{
    [ComVisible(true)]
    public interface IWhitelistIPv6Repository
    {
        ObservableCollection<WhitelistIPv6Model> GetBySourceId(int page, int limit, long sourceId);
        ObservableCollection<WhitelistIPv6Model> GetActiveBySourceId(int page, int limit, long sourceId);
        ObservableCollection<Dictionary<long, Dictionary<string, string>>> GetWhitelistSourcesStats();
        WhitelistIPv6Model Create(WhitelistIPv6Model model);
        int BulkCreate(string[] ips, long sourceId);
        /// <summary>
        /// Shares the exact parameters and return type of BulkCreate.
        /// </summary>
        int UnsafeBulkCreate(string[] ips, long sourceId);
        WhitelistIPv6Model FindById(long id);
        WhitelistIPv6Model GetRecentUpdatedModel();
        WhitelistIPv6Model GetRecentUpdatedModelBySource(long sourceId);
        WhitelistIPv6Model GetRecentMatchedBlacklist(long sourceId);
        bool Update(WhitelistIPv6Model model);
        bool UpdateLatestSync(WhitelistIPv6Model model);
        bool Delete(WhitelistIPv6Model model);
        int DeleteBySourceId(long sourceId);
        int DisableBySourceId(long sourceId);
        int CountBySourceId(long sourceId);
        int CountActive(long sourceId);
        int CountAll();
        int CountAllActive();
        int GetTotalPagesBySourceId(int limit, long sourceId);
        int GetAllPages(int limit);
        int CountMatchedBlacklist(long sourceId);
    }
}

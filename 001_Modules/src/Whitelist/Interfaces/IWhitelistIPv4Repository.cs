/*
 * Declares storage for IPv4 whitelist entries grouped by a long source id. It covers single-model
 * create, read, update and delete, two bulk inserts from strings, disable and delete by source,
 * counts, paging, and matched-blacklist lookups. Unlike the blacklist repositories, it has no
 * active-only page count and no getter that excludes other lists.
 */
using Modules.Whitelist.IPv4;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Modules.Whitelist.Interfaces
{
    [ComVisible(true)]
    public interface IWhitelistIPv4Repository
    {
        ObservableCollection<Dictionary<long, Dictionary<string, string>>> GetWhitelistSourcesStats();
        ObservableCollection<WhitelistIPv4Model> GetBySourceId(int page, int limit, long sourceId);
        ObservableCollection<WhitelistIPv4Model> GetActiveBySourceId(int page, int limit, long sourceId);
        WhitelistIPv4Model Create(WhitelistIPv4Model model);
        int BulkCreate(string[] ips, long sourceId);
        /// <summary>
        /// UnsafeBulkCreate has exactly the signature of BulkCreate, so the signature alone does
        /// not tell a caller which one to use.
        /// </summary>
        int UnsafeBulkCreate(string[] ips, long sourceId);
        bool Delete(WhitelistIPv4Model model);
        int DeleteBySourceId(long sourceId);
        WhitelistIPv4Model FindById(long id);
        WhitelistIPv4Model GetRecentUpdatedModel();
        WhitelistIPv4Model GetRecentUpdatedModelBySource(long sourceId);
        WhitelistIPv4Model GetRecentMatchedBlacklist(long sourceId);
        bool Update(WhitelistIPv4Model model);
        bool UpdateLatestSync(WhitelistIPv4Model model);
        int DisableBySourceId(long sourceId);
        /// <summary>
        /// Returns void here, while the whitelist sources repository declares a method of the same
        /// name that returns bool.
        /// </summary>
        void UpdateLatestSyncById(long sourceId);
        int CountBySourceId(long sourceId);
        int CountActive(long sourceId);
        int CountAll();
        int CountAllActive();
        int GetTotalPagesBySourceId(int limit, long sourceId);
        int GetAllPages(int limit);
        int CountMatchedBlacklist(long sourceId);
    }
}

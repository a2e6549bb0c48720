/*
 * Declares storage for whitelist source models. It has every member of the blacklist sources
 * repository with WhitelistSourceModel swapped in, plus UpdateLatestSyncById. Filtered reads are
 * capped by a limit and return lists, while GetAll and GetPaginate return observable collections.
 * GetTotalPages takes the same limit as GetPaginate so paging stays consistent.
 */
using Modules.Whitelist.Sources;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Modules.Whitelist.Interfaces
{
    [ComVisible(true)]
    public interface IWhitelistSourcesRepository
    {
        WhitelistSourceModel Create(WhitelistSourceModel model);
        WhitelistSourceModel FindById(long id);
        int Count();
        bool Update(WhitelistSourceModel model);
        bool UpdateLatestSync(WhitelistSourceModel model);
        bool Delete(long id);
        ObservableCollection<WhitelistSourceModel> GetAll(int limit);
        List<WhitelistSourceModel> GetActive(int limit);
        List<WhitelistSourceModel> GetInactive(int limit);
        List<WhitelistSourceModel> GetByType(int limit, string type);
        WhitelistSourceModel GetLatestSyncModel();
        long GetLatestSyncedId();
        int GetTotalPages(int limit);
        /// <summary>
        /// With no arguments this asks for page 1 of 10 items, the same defaults as the blacklist
        /// sources repository.
        /// </summary>
        ObservableCollection<WhitelistSourceModel> GetPaginate(int page = 1, int limit = 10);
        /// <summary>
        /// Takes only an id, unlike UpdateLatestSync, which needs the whole model, and reports
        /// success as bool.
        /// </summary>
        bool UpdateLatestSyncById(long sourceId);
    }
}

/*
 * Declares storage for blacklist source models: create, find, update and delete by id, counts, and
 * reads of all, active, inactive or type-filtered sources, each capped by a limit. It also covers
 * lookup of the latest synced model or id, and paging. GetAll and GetPaginate return observable
 * collections, while the filtered reads return plain lists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Modules.Sources.Interfaces
{
    [ComVisible(true)]
    public interface IBlacklistSourcesRepository
    {
        BlacklistSourceModel Create(BlacklistSourceModel model);
        BlacklistSourceModel FindById(long id);
        int Count();
        bool Update(BlacklistSourceModel model);
        bool UpdateLatestSync(BlacklistSourceModel model);
        bool Delete(long id);
        ObservableCollection<BlacklistSourceModel> GetAll(int limit);
        List<BlacklistSourceModel> GetActive(int limit);
        List<BlacklistSourceModel> GetInactive(int limit);
        List<BlacklistSourceModel> GetByType(int limit, string type);
        BlacklistSourceModel GetLatestSyncModel();
        long GetLatestSyncedId();
        int GetTotalPages(int limit);
        /// <summary>
        /// The defaults mean a call with no arguments asks for page 1 with 10 items. Those defaults
        /// are bound where the caller compiles against this interface.
        /// </summary>
        ObservableCollection<BlacklistSourceModel> GetPaginate(int page = 1, int limit = 10);
    }
}

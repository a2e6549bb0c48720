/*
 * Stores, changes and queries IPv4 blacklist entries in the SQLite file named by
 * BlacklistIPv4Configuration.FilePath, mainly in the blacklist_ipv4 table. The whitelist_ipv4 and
 * blacklist_sources tables are used for filtering and joining. Each database call opens its own
 * connection through CreateAndOpenConnection, which checks the file and table first, and closes it
 * when its using block ends. Source ids are validated by looking them up in
 * BlacklistSourcesRepository, so writes and several queries require the source to exist. Rows
 * become models through CreateModelFromReader. The paging methods turn page and limit into
 * LIMIT/OFFSET, and the page-count methods apply ceiling division to the count queries.
 */
using Config;
using Modules.Blacklist.Interfaces;
using Modules.Helpers;
using Modules.Sources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Modules.Blacklist.IPv4;

[ComVisible(true)]
public class BlacklistIPv4Repository : IBlacklistIPv4Repository
{
    /// <summary>
    /// The file path is put in place of {0}, and Version=3 selects the SQLite 3 file format.
    /// </summary>
    private const string DataSource = "Data Source={0};Version=3;";

    /// <summary>
    /// Sets only address, source and enabled. Create reads the new id back afterwards from the
    /// connection's last rowid.
    /// </summary>
    private const string QueryCreate = @"
        INSERT INTO blacklist_ipv4 (ip_address, blacklist_source_id, enabled) 
        VALUES (@ip_address, @blacklist_source_id, @enabled);
    ";

    /// <summary>
    /// The table name is inserted with string.Format rather than bound as a parameter.
    /// CreateAndOpenConnection only formats it with the constant "blacklist_ipv4".
    /// </summary>
    private const string SelectNameFromTable = @"
        SELECT name 
        FROM sqlite_master 
        WHERE type='table' AND name='{0}';
    ";

    /// <summary>
    /// Returns one element per source that has rows, and each element is a one-key dictionary from
    /// source id to its "total" and "latest_sync". Because of the inner join, rows whose source id
    /// is missing from blacklist_sources are not counted. Groups are ordered by the source's
    /// latest_sync, newest first.
    /// </summary>
    public ObservableCollection<Dictionary<long, Dictionary<string, string>>> GetBlacklistSourcesStats()
    {
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (
                SQLiteCommand command = new SQLiteCommand(
                    "SELECT b.blacklist_source_id, COUNT(*) as total, s.latest_sync FROM blacklist_ipv4 b JOIN blacklist_sources s ON b.blacklist_source_id = s.id GROUP BY b.blacklist_source_id ORDER BY s.latest_sync DESC",
                    connection
                )
            )
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    ObservableCollection<Dictionary<long, Dictionary<string, string>>> list = new ObservableCollection<Dictionary<long, Dictionary<string, string>>>();
                    BlacklistSourcesRepository blacklistSourcesRepository = new BlacklistSourcesRepository();

                    while (reader.Read())
                    {
                        long sourceId = long.Parse(reader["blacklist_source_id"].ToString());
                        int total = int.Parse(reader["total"].ToString());
                        // The sync value is read from this lookup rather than from the query's
                        // column. If the lookup finds nothing, the group is dropped from the
                        // result.
                        BlacklistSourceModel sourceModel = blacklistSourcesRepository.FindById(sourceId);
                        if (sourceModel != null)
                        {
                            list.Add(
                                new Dictionary<long, Dictionary<string, string>>
                                {
                                    [sourceModel.Id] = new Dictionary<string, string>
                                    {
                                        ["total"] = total.ToString(),
                                        ["latest_sync"] = sourceModel.LatestSync,
                                    }
                                }
                            );
                        }
                    }

                    return list;
                }
            }
        }
    }

    /// <summary>
    /// Pages start at 1 and the offset is (page - 1) * limit. For example, page 3 with limit 50
    /// skips 100 rows and returns rows 101 to 150. No sort is given, so rows come in the order
    /// SQLite returns them.
    /// </summary>
    public ObservableCollection<BlacklistIPv4Model> GetByBlacklistSourceId(
        int page,
        int limit,
        long blacklistSourceId
    )
    {
        if (page < 1)
        {
            throw new BlacklistIPv4Exception("Invalid page.");
        }
        if (limit < 1)
        {
            throw new BlacklistIPv4Exception("Invalid limit.");
        }
        // Only the range of the source id is checked here. An id that passes but has no source
        // simply gives an empty page.
        if (blacklistSourceId < 1)
        {
            throw new BlacklistIPv4Exception("Invalid blacklist source ID.");
        }
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM blacklist_ipv4 WHERE blacklist_source_id = @blacklist_source_id LIMIT @limit OFFSET @offset", connection))
            {
                command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
                command.Parameters.AddWithValue("@limit", limit);
                command.Parameters.AddWithValue("@offset", (page - 1) * limit);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    ObservableCollection<BlacklistIPv4Model> list = new ObservableCollection<BlacklistIPv4Model>();
                    while (reader.Read())
                    {
                        list.Add(CreateModelFromReader(reader));
                    }

                    return list;
                }
            }
        }
    }

    /// <summary>
    /// Same paging as GetByBlacklistSourceId, but rows whose enabled flag was cleared, such as by
    /// DisableByBlacklistSourceId, are left out.
    /// </summary>
    public ObservableCollection<BlacklistIPv4Model> GetActiveByBlacklistSourceId(
        int page,
        int limit,
        long blacklistSourceId
    )
    {
        if (page < 1)
        {
            throw new BlacklistIPv4Exception("Invalid page.");
        }
        if (limit < 1)
        {
            throw new BlacklistIPv4Exception("Invalid limit.");
        }
        if (blacklistSourceId < 1)
        {
            throw new BlacklistIPv4Exception("Invalid blacklist source ID.");
        }
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM blacklist_ipv4 WHERE blacklist_source_id = @blacklist_source_id AND enabled = 1 LIMIT @limit OFFSET @offset", connection))
            {
                command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
                command.Parameters.AddWithValue("@limit", limit);
                command.Parameters.AddWithValue("@offset", (page - 1) * limit);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    ObservableCollection<BlacklistIPv4Model> list = new ObservableCollection<BlacklistIPv4Model>();
                    while (reader.Read())
                    {
                        list.Add(CreateModelFromReader(reader));
                    }

                    return list;
                }
            }
        }
    }

    /// <summary>
    /// An address is left out if the same text appears in any whitelist row, whatever source that
    /// row belongs to. The match is on exact stored text.
    /// </summary>
    public ObservableCollection<BlacklistIPv4Model> GetActiveExcludesWhitelistByBlacklistSourceId(
        int page,
        int limit,
        long blacklistSourceId
    )
    {
        if (page < 1)
        {
            throw new BlacklistIPv4Exception("Invalid page.");
        }
        if (limit < 1)
        {
            throw new BlacklistIPv4Exception("Invalid limit.");
        }
        if (blacklistSourceId < 1)
        {
            throw new BlacklistIPv4Exception("Invalid blacklist source ID.");
        }
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (
                SQLiteCommand command = new SQLiteCommand(
                    "SELECT * FROM blacklist_ipv4 WHERE blacklist_source_id = @blacklist_source_id AND enabled = 1 AND ip_address NOT IN (SELECT ip_address FROM whitelist_ipv4) LIMIT @limit OFFSET @offset",
                    connection
                )
            )
            {
                command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
                command.Parameters.AddWithValue("@limit", limit);
                command.Parameters.AddWithValue("@offset", (page - 1) * limit);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    ObservableCollection<BlacklistIPv4Model> list = new ObservableCollection<BlacklistIPv4Model>();
                    while (reader.Read())
                    {
                        list.Add(CreateModelFromReader(reader));
                    }

                    return list;
                }
            }
        }
    }

    /// <summary>
    /// Validates the model, including that its source exists, then inserts it. On success the same
    /// instance is returned with its new Id set. The model's LatestSync and timestamps are neither
    /// written nor refreshed. Any database error is rethrown as BlacklistIPv4Exception without the
    /// original message.
    /// </summary>
    public BlacklistIPv4Model Create(BlacklistIPv4Model model)
    {
        if (model == null)
        {
            throw new BlacklistIPv4Exception("Model is null");
        }
        ValidateModel(model);
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (SQLiteCommand command = new SQLiteCommand(QueryCreate, connection))
            {

                command.Parameters.AddWithValue("@ip_address", model.IpAddress);
                command.Parameters.AddWithValue("@blacklist_source_id", model.BlacklistSourceId);
                command.Parameters.AddWithValue("@enabled", model.Enabled);
                try
                {
                    command.ExecuteNonQuery();
                    // Read on the same connection right after the insert, so it is this insert's
                    // rowid.
                    model.SetCreatedId(connection.LastInsertRowId);
                }
                catch (Exception)
                {
                    throw new BlacklistIPv4Exception("Failed to create model.");
                }
                return model;
            }
        }
    }

    /// <summary>
    /// Checks in order that the source exists, that every entry is valid, and that the source has a
    /// parsable latest_sync. Only then does it write, so any failed check throws before anything is
    /// stored. Latest_sync is normalized to "yyyy-MM-dd HH:mm:ss" and stamped on every stored row.
    /// An empty array still goes through these checks and then returns 0.
    /// </summary>
    public int BulkCreate(
        string[] ips,
        long blacklistSourceId
    )
    {
        int savedCount = 0;

        if (!ValidateBlacklistSourceId(blacklistSourceId))
        {
            throw new BlacklistIPv4Exception("Invalid blacklist source ID.");
        }

        // The list is walked a second time only when at least one entry fails, to build the
        // message. Entries are checked untrimmed.
        if (ips.Any(ip => !ValidateIPv4Address(ip)))
        {
            var invalidIps = ips.Where(ip => !ValidateIPv4Address(ip)).ToList();
            throw new BlacklistIPv4Exception("Invalid IP address." + string.Join(", ", invalidIps));
        }

        var blacklistSourcesRepository = new BlacklistSourcesRepository();
        // A missing source gives null through ?., which leads to the "Invalid latest sync."
        // exception below.
        var latestSync = blacklistSourcesRepository.FindById(blacklistSourceId)?.LatestSync;

        if (latestSync != null && latestSync.Length > 0)
        {
            try
            {
                // DateTime.Parse reads the text using the current culture. The fixed output format
                // is the same one TryParseDateString produces.
                latestSync = DateTime.Parse(latestSync).ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception ex)
            {
                throw new BlacklistIPv4Exception("Failed to parse latest sync. " + ex.Message + " latestSync: " + latestSync);
            }
        }
        else
        {
            throw new BlacklistIPv4Exception("Invalid latest sync.");
        }

        try
        {
            // Any failure from here on is wrapped in BlacklistIPv4Exception with the original
            // message, including a missing file or table. Disposing the transaction before Commit
            // rolls back the rows inserted so far, so a failed batch stores nothing.
            using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
            {
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    using (SQLiteCommand command = new SQLiteCommand(connection))
                    {
                        // SQLite's REPLACE deletes any existing row that conflicts with the new
                        // one on a unique constraint, then inserts the new row. Where the table's
                        // constraints cause such a conflict, the stored row is re-enabled with the
                        // new sync value.
                        command.CommandText =
                            @"
                REPLACE into blacklist_ipv4 (ip_address, blacklist_source_id, enabled, latest_sync)
                values (@ip_address, @blacklist_source_id, 1, @latest_sync)
            ";
                        command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
                        command.Parameters.AddWithValue("@latest_sync", latestSync);
                        // One parameter object is reused for every address and only its Value
                        // changes. The source id and sync value are bound once for the whole
                        // batch.
                        SQLiteParameter parameter = command.CreateParameter();
                        parameter.ParameterName = "@ip_address";
                        command.Parameters.Add(parameter);
                        foreach (var ip in ips)
                        {
                            // Lines starting with "#" are comments in a feed; they pass validation
                            // above but are never stored or counted in savedCount. Untrimmed
                            // input is checked for "#", trimmed input is stored.
                            if (!ip.StartsWith("#"))
                            {
                                parameter.Value = ip.Trim();
                                command.ExecuteNonQuery();
                                // Counts executed statements, so repeated addresses and rows that
                                // replaced existing ones are each counted. The result is not the
                                // number of new rows.
                                savedCount++;
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            throw new BlacklistIPv4Exception("Failed to bulk insert. " + ex.Message);
        }
        return savedCount;
    }

    /// <summary>
    /// A model whose id is not stored throws. A database error during the delete returns false
    /// instead of throwing.
    /// </summary>
    public bool Delete(BlacklistIPv4Model model)
    {
        if (model == null)
        {
            throw new BlacklistIPv4Exception("Model is null");
        }
        ValidateModelIsExists(model);
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (SQLiteCommand command = new SQLiteCommand("DELETE FROM blacklist_ipv4 WHERE id = @id", connection))
            {
                command.Parameters.AddWithValue("@id", model.Id);
                try
                {
                    return command.ExecuteNonQuery() > 0;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Returns the number of rows deleted; a database error throws.
    /// </summary>
    public int DeleteByBlacklistSourceId(long blacklistSourceId)
    {
        if (!ValidateBlacklistSourceId(blacklistSourceId))
        {
            throw new BlacklistIPv4Exception("Invalid blacklist source ID.");
        }
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (SQLiteCommand command = new SQLiteCommand("DELETE FROM blacklist_ipv4 WHERE blacklist_source_id = @blacklist_source_id", connection))
            {
                command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    throw new BlacklistIPv4Exception("Failed to delete by blacklist source ID.");
                }
            }
        }
    }

    /// <summary>
    /// Returns null when no row has this id. The id itself is not checked.
    /// </summary>
    public BlacklistIPv4Model FindById(long id)
    {
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM blacklist_ipv4 WHERE id = @id", connection))
            {
                command.Parameters.AddWithValue("@id", id);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }

                    return CreateModelFromReader(reader);
                }
            }
        }
    }

    /// <summary>
    /// Only the whitelist side is filtered by source, so the blacklist row found can belong to any
    /// source. Returns the most recently updated match, or null when there is none.
    /// </summary>
    public BlacklistIPv4Model GetRecentMatchedWhitelist(long sourceId)
    {
        if (!ValidateBlacklistSourceId(sourceId))
        {
            throw new BlacklistIPv4Exception("Invalid blacklist source ID.");
        }
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (
                SQLiteCommand command = new SQLiteCommand(
                    @"
            SELECT * 
            FROM blacklist_ipv4 
            WHERE ip_address IN (SELECT ip_address FROM whitelist_ipv4 WHERE blacklist_source_id = @source_id)
            ORDER BY updated_at DESC LIMIT 1
        ",
                    connection
                )
            )
            {
                command.Parameters.AddWithValue("@source_id", sourceId);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    return CreateModelFromReader(reader);
                }
            }
        }
    }

    /// <summary>
    /// Returns null only when the table has no rows.
    /// </summary>
    public BlacklistIPv4Model GetRecentUpdatedModel()
    {
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (
                SQLiteCommand command = new SQLiteCommand(
                    "SELECT * FROM blacklist_ipv4 ORDER BY updated_at DESC LIMIT 1",
                    connection
                )
            )
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    return CreateModelFromReader(reader);
                }
            }
        }
    }

    /// <summary>
    /// The source id is not validated, so an unknown source returns null instead of throwing.
    /// </summary>
    public BlacklistIPv4Model GetRecentUpdatedModelBySource(long sourceId)
    {
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (
                SQLiteCommand command = new SQLiteCommand(
                    "SELECT * FROM blacklist_ipv4 WHERE blacklist_source_id = @source_id ORDER BY updated_at DESC LIMIT 1",
                    connection
                )
            )
            {
                command.Parameters.AddWithValue("@source_id", sourceId);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    return CreateModelFromReader(reader);
                }
            }
        }
    }

    /// <summary>
    /// Like GetRecentMatchedWhitelist, but matches whitelist entries of every source.
    /// </summary>
    public BlacklistIPv4Model GetAllRecentMatchedWhitelist()
    {
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (
                SQLiteCommand command = new SQLiteCommand(
                    @"
            SELECT * 
            FROM blacklist_ipv4 
            WHERE ip_address IN (SELECT ip_address FROM whitelist_ipv4)
            ORDER BY updated_at DESC LIMIT 1
        ",
                    connection
                )
            )
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    return CreateModelFromReader(reader);
                }
            }
        }
    }

    /// <summary>
    /// The existence check runs first, so a missing row is reported before any field errors. Only
    /// address, source and enabled are written. A database error returns false.
    /// </summary>
    public bool Update(BlacklistIPv4Model model)
    {
        if (model == null)
        {
            throw new BlacklistIPv4Exception("Model is null");
        }
        ValidateModelIsExists(model);
        ValidateModel(model);
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (SQLiteCommand command = new SQLiteCommand("UPDATE blacklist_ipv4 SET ip_address = @ip_address, blacklist_source_id = @blacklist_source_id, enabled = @enabled WHERE id = @id", connection))
            {
                command.Parameters.AddWithValue("@ip_address", model.IpAddress);
                command.Parameters.AddWithValue("@blacklist_source_id", model.BlacklistSourceId);
                command.Parameters.AddWithValue("@enabled", model.Enabled);
                command.Parameters.AddWithValue("@id", model.Id);
                try
                {
                    return command.ExecuteNonQuery() > 0;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Writes the LatestSync the model was built with, since nothing else sets it. There is no
    /// existence check, so an unknown id affects no rows and returns false.
    /// </summary>
    public bool UpdateLatestSync(BlacklistIPv4Model model)
    {
        if (model == null)
        {
            throw new BlacklistIPv4Exception("Model is null");
        }
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (SQLiteCommand command = new SQLiteCommand("UPDATE blacklist_ipv4 SET latest_sync = @latest_sync WHERE id = @id", connection))
            {
                command.Parameters.AddWithValue("@latest_sync", model.LatestSync);
                command.Parameters.AddWithValue("@id", model.Id);
                try
                {
                    return command.ExecuteNonQuery() > 0;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Rows are kept and only their enabled flag is cleared; returns the number of rows changed, and
    /// a database error throws.
    /// </summary>
    public int DisableByBlacklistSourceId(long blacklistSourceId)
    {
        // The source must exist in blacklist_sources, so disabling rows of a source that was
        // already removed throws here.
        if (!ValidateBlacklistSourceId(blacklistSourceId))
        {
            throw new BlacklistIPv4Exception("Invalid blacklist source ID.");
        }
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (SQLiteCommand command = new SQLiteCommand("UPDATE blacklist_ipv4 SET enabled = 0 WHERE blacklist_source_id = @blacklist_source_id", connection))
            {
                command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    throw new BlacklistIPv4Exception("Failed to disable by blacklist source ID.");
                }
            }
        }
    }

    /// <summary>
    /// Runs without validation, so an unknown source counts 0.
    /// </summary>
    public int Count(long blacklistSourceId)
    {
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM blacklist_ipv4 where blacklist_source_id = @blacklist_source_id", connection))
            {
                command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }

    public int CountActive(long blacklistSourceId)
    {
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM blacklist_ipv4 where blacklist_source_id = @blacklist_source_id AND enabled = 1", connection))
            {
                command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }

    public int CountAll()
    {
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM blacklist_ipv4 ", connection))
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }

    public int CountAllActive()
    {
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM blacklist_ipv4 WHERE enabled = 1", connection))
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }

    /// <summary>
    /// Ceiling division. With limit 50, 101 rows give 2 + 1 = 3 pages, 100 rows give 2, and 0 rows
    /// give 0. A limit of 0 throws DivideByZeroException.
    /// </summary>
    public int GetTotalPages(int limit, long blacklistSourceId)
    {
        var totalCount = Count(blacklistSourceId);

        return (totalCount / limit) + ((totalCount % limit > 0) ? 1 : 0);
    }

    /// <summary>
    /// Same ceiling division over enabled rows only, matching the pages of
    /// GetActiveByBlacklistSourceId.
    /// </summary>
    public int GetActiveTotalPages(int limit, long blacklistSourceId)
    {
        var totalCount = CountActive(blacklistSourceId);

        return (totalCount / limit) + ((totalCount % limit > 0) ? 1 : 0);
    }

    /// <summary>
    /// Same ceiling division over every row of every source.
    /// </summary>
    public int GetAllPages(int limit)
    {
        var totalCount = CountAll();

        return (totalCount / limit) + ((totalCount % limit > 0) ? 1 : 0);
    }

    /// <summary>
    /// IN counts each blacklist row once, even when several whitelist rows hold the same address.
    /// </summary>
    public int CountAllMatchedWhitelist()
    {
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (
                SQLiteCommand command = new SQLiteCommand(
                    @"
            SELECT COUNT(*) 
            FROM blacklist_ipv4 
            WHERE ip_address IN (SELECT ip_address FROM whitelist_ipv4)
        ",
                    connection
                )
            )
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }

    /// <summary>
    /// The source filter applies to the whitelist rows. Blacklist rows from any source that match
    /// them are counted.
    /// </summary>
    public int CountMatchedWhitelist(long sourceId)
    {
        if (!ValidateBlacklistSourceId(sourceId))
        {
            throw new BlacklistIPv4Exception("Invalid blacklist source ID.");
        }
        using (SQLiteConnection connection = CreateAndOpenConnection(BlacklistIPv4Configuration.FilePath))
        {
            using (
                SQLiteCommand command = new SQLiteCommand(
                    @"
            SELECT COUNT(*) 
            FROM blacklist_ipv4 
            WHERE ip_address IN (SELECT ip_address FROM whitelist_ipv4 WHERE blacklist_source_id = @source_id)
        ",
                    connection
                )
            )
            {
                command.Parameters.AddWithValue("@source_id", sourceId);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }

    /// <summary>
    /// Costs one extra connection and lookup by id before the real statement.
    /// </summary>
    private void ValidateModelIsExists(BlacklistIPv4Model model)
    {
        if (FindById(model.Id) == null)
        {
            throw new BlacklistIPv4Exception("Model does not exist.");
        }
    }

    /// <summary>
    /// Null or empty text is returned unchanged. Other text is normalized to "yyyy-MM-dd HH:mm:ss",
    /// and unparsable text throws with the value in the message.
    /// </summary>
    private static string TryParseDateString(string dateString)
    {
        if (dateString != null && dateString.Length > 0)
        {
            try
            {
                dateString = DateTime.Parse(dateString).ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception e)
            {
                throw new BlacklistIPv4Exception("Failed to parse latest sync. " + e.Message + " latestSync: " + dateString);
            }
        }

        return dateString;
    }

    /// <summary>
    /// Each column is read as text and parsed again. The enabled column must read back as text that
    /// bool.Parse accepts, or the row fails to load.
    /// </summary>
    private static BlacklistIPv4Model CreateModelFromReader(IDataRecord reader)
    {
        return new BlacklistIPv4Model(
            long.Parse(reader["id"].ToString()),
            reader["ip_address"].ToString(),
            long.Parse(reader["blacklist_source_id"].ToString()),
            bool.Parse(reader["enabled"].ToString()),
            reader["latest_sync"].ToString(),
            reader["created_at"].ToString(),
            reader["updated_at"].ToString()
        );
    }

    /// <summary>
    /// Our model validation.
    /// We also need to check if the source id  we were
    /// given does exist in our blacklist sources table.
    /// </summary>
    private static bool ValidateModel(
        BlacklistIPv4Model model
    )
    {
        if (model == null)
        {
            throw new BlacklistIPv4Exception("Model cannot be null.");
        }
        // Uses the same check as BulkCreate, so a "#"-prefixed string also passes as an address.
        // The method never returns false: it returns true or throws.
        if (!ValidateIPv4Address(model.IpAddress))
        {
            throw new BlacklistIPv4Exception("Invalid IP address.");
        }
        if (!ValidateBlacklistSourceId(model.BlacklistSourceId))
        {
            throw new BlacklistIPv4Exception("Invalid blacklist source ID.");
        }
        return true;
    }

    /// <summary>
    /// Accepts anything IpHelper.ValidateIPv4 accepts, and any string starting with "#", which
    /// BulkCreate treats as a comment line.
    /// </summary>
    private static bool ValidateIPv4Address(string ipAddress)
    {
        return IpHelper.ValidateIPv4(ipAddress) || ipAddress.StartsWith("#");
    }

    /// <summary>
    /// Builds a new sources repository and does one lookup on each call. The result is true only
    /// when a source row is found.
    /// </summary>
    private static bool ValidateBlacklistSourceId(long blacklistSourceId)
    {
        var source = new BlacklistSourcesRepository();
        return source.FindById(blacklistSourceId) != null;
    }

    /// <summary>
    /// The file is checked first because opening a missing path with this connection string would
    /// create a new empty database. The caller owns the returned open connection and must dispose
    /// it. Only blacklist_ipv4 is checked, so queries that use whitelist_ipv4 or blacklist_sources
    /// fail later if those tables are missing.
    /// </summary>
    private static SQLiteConnection CreateAndOpenConnection(string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new BlacklistIPv4Exception("File does not exist.");
        }
        SQLiteConnection connection = new SQLiteConnection(string.Format(DataSource, filePath));
        connection.Open();

        using (
            SQLiteCommand command = new SQLiteCommand(
                string.Format(
                    SelectNameFromTable,
                    "blacklist_ipv4"
                ),
                connection
            )
        )
        {
            try
            {
                // No row means no such table; that and a failing query both dispose the
                // connection and report a missing table.
                if (command.ExecuteScalar() == null)
                {
                    throw new BlacklistIPv4Exception("Table does not exist.");
                }
            }
            catch (Exception)
            {
                // Disposed here because on failure the connection never reaches a caller that
                // could close it.
                connection.Dispose();
                throw new BlacklistIPv4Exception("Table does not exist.");
            }
            return connection;
        }
    }
}

/*
 * Stores and queries whitelisted IPv4 rows in a SQLite file whose path comes from
 * Config.WhitelistIPv4Configuration.FilePath. Every public method gets its own connection from
 * CreateAndOpenConnection, which first confirms that the file and the whitelist_ipv4 table exist.
 * The method then runs one parameterized statement, maps any rows with CreateModelFromReader, and
 * disposes the connection in using blocks, so calls share no connection state. Writes are checked
 * first: IP text through IpHelper, source IDs by a lookup in WhitelistSourcesRepository, and
 * record existence through FindById. Reads page with LIMIT/OFFSET, and the page-count helpers
 * divide the matching counts by the same limit.
 */
using Modules.Whitelist.Sources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Modules.Whitelist.IPv4
{
    /**
         * A repo for managing the whitelist IPv4 tables.
         */
        [ComVisible(true)]
        public class WhitelistIPv4Repository : Interfaces.IWhitelistIPv4Repository
        {
            /// <summary>
            /// Connection string template: string.Format puts the database file path into {0}, and
            /// Version=3 is the System.Data.SQLite setting for the SQLite 3 format.
            /// </summary>
            private const string DataSource = "Data Source={0};Version=3;";
            /// <summary>
            /// Insert statement used by Create. It supplies only ip_address, the source id and
            /// enabled, so id and the other columns take whatever the table gives them. The new id
            /// is read back afterwards through LastInsertRowId.
            /// </summary>
            private const string QueryCreate = @"
        INSERT INTO whitelist_ipv4 (ip_address, whitelist_source_id, enabled) 
        VALUES (@ip_address, @whitelist_source_id, @enabled);
    ";

            /// <summary>
            /// Table-existence probe filled in with string.Format rather than a parameter, with the
            /// name placed inside quotes. CreateAndOpenConnection only ever passes it the fixed
            /// name "whitelist_ipv4".
            /// </summary>
            private const string SelectNameFromTable = @"
        SELECT name 
        FROM sqlite_master 
        WHERE type='table' AND name='{0}';
    ";

            /**
         * Find all whitelist by source id
         * @param int page
         * @param int limit
         * @param long whitelistSourceId
         * @return ObservableCollection<WhitelistIPv4Model>
         */
            public ObservableCollection<WhitelistIPv4Model> GetBySourceId(int page, int limit, long whitelistSourceId)
            {
                // Page numbers start at 1. All three checks run before a connection is opened, so
                // bad arguments never touch the file. The source ID is only range-checked here,
                // not looked up, so an unknown positive ID yields an empty collection.
                if (page < 1)
                {
                    throw new WhitelistIPv4Exception("Invalid page.");
                }

                if (limit < 1)
                {
                    throw new WhitelistIPv4Exception("Invalid limit.");
                }

                if (whitelistSourceId < 1)
                {
                    throw new WhitelistIPv4Exception("Invalid whitelist source ID.");
                }

                // The connection is disposed when this block exits, including on the return from
                // inside the reader block.
                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command =
                           new SQLiteCommand("SELECT * FROM whitelist_ipv4 WHERE whitelist_source_id = @whitelist_source_id LIMIT @limit OFFSET @offset",
                               connection))
                    {
                        command.Parameters.AddWithValue("@whitelist_source_id", whitelistSourceId);
                        command.Parameters.AddWithValue("@limit", limit);
                        // Turns the 1-based page into a row offset. For example, page 3 with limit
                        // 50 gives (3 - 1) * 50 = 100, so rows 101 to 150 of the filtered set come
                        // back.
                        command.Parameters.AddWithValue("@offset", (page - 1) * limit);
                        using (var reader = command.ExecuteReader())
                        {
                            // A page past the end yields an empty collection, never null.
                            var models = new ObservableCollection<WhitelistIPv4Model>();
                            while (reader.Read())
                            {
                                // Each row is mapped while the reader is still open. The reader,
                                // command and connection all close once the return leaves the
                                // using blocks.
                                models.Add(CreateModelFromReader(reader));
                            }

                            return models;
                        }
                    }
                }
            }

            /**
         * Get all whitelist active by source id
         * @param int page
         * @param int limit
         * @param long sourceId
         * @return ObservableCollection<WhitelistIPv4Model>
         */
            public ObservableCollection<WhitelistIPv4Model> GetActiveBySourceId(int page, int limit, long sourceId)
            {
                // Same argument rules as GetBySourceId, plus the enabled = 1 filter, so pages here
                // count enabled rows only. Page totals from GetTotalPagesBySourceId include
                // disabled rows and can therefore exceed the pages this method fills. CountActive
                // gives the matching row count.
                if (page < 1)
                {
                    throw new WhitelistIPv4Exception("Invalid page.");
                }

                if (limit < 1)
                {
                    throw new WhitelistIPv4Exception("Invalid limit.");
                }

                if (sourceId < 1)
                {
                    throw new WhitelistIPv4Exception("Invalid whitelist source ID.");
                }

                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command =
                           new SQLiteCommand(
                               "SELECT * FROM whitelist_ipv4 WHERE whitelist_source_id = @whitelist_source_id AND enabled = 1 LIMIT @limit OFFSET @offset",
                               connection))
                    {
                        command.Parameters.AddWithValue("@whitelist_source_id", sourceId);
                        command.Parameters.AddWithValue("@limit", limit);
                        // Same offset arithmetic as GetBySourceId: page 1 always starts at offset
                        // 0.
                        command.Parameters.AddWithValue("@offset", (page - 1) * limit);
                        using (var reader = command.ExecuteReader())
                        {
                            var models = new ObservableCollection<WhitelistIPv4Model>();
                            while (reader.Read())
                            {
                                models.Add(CreateModelFromReader(reader));
                            }

                            return models;
                        }
                    }
                }
            }

            /**
         * Get all whitelist sources stats. Eg: Total IPs per source and latest sync.
         * @return ObservableCollection<Dictionary<long, Dictionary<string, string>>>
         */
            public ObservableCollection<Dictionary<long, Dictionary<string, string>>> GetWhitelistSourcesStats()
            {
                // Builds one single-entry dictionary per source that has whitelist rows. Each is
                // keyed by source ID and holds "total" and "latest_sync" as strings.
                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    // GROUP BY with COUNT(*) gives the number of whitelist rows per source. The
                    // JOIN drops rows whose source has no whitelist_sources entry, and a source
                    // with no whitelist rows forms no group, so neither kind appears. Results come
                    // newest sync first.
                    using (var command = new SQLiteCommand(
                               "SELECT b.whitelist_source_id, COUNT(*) as total, s.latest_sync FROM whitelist_ipv4 b JOIN whitelist_sources s ON b.whitelist_source_id = s.id GROUP BY b.whitelist_source_id ORDER BY s.latest_sync DESC",
                               connection))
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            var models = new ObservableCollection<Dictionary<long, Dictionary<string, string>>>();
                            // Each grouped row triggers one FindById call on this second
                            // repository, to load the source again.
                            var repository = new WhitelistSourcesRepository();

                            while (reader.Read())
                            {
                                // Values are read as text and parsed. The s.latest_sync column
                                // from the query only drives the ordering; the value stored in the
                                // result comes from the re-loaded source.
                                long id = long.Parse(reader["whitelist_source_id"].ToString());
                                int total = int.Parse(reader["total"].ToString());

                                var source = repository.FindById(id);

                                // A source that FindById no longer finds is skipped, so the result
                                // can hold fewer entries than the query returned rows.
                                if (source == null)
                                {
                                    continue;
                                }

                                // Example: source 4 with 120 rows adds one element, { 4: {
                                // "total": "120", "latest_sync": that source's LatestSync } }.
                                models.Add(new Dictionary<long, Dictionary<string, string>>()
                                {
                                    {
                                        source.Id, new Dictionary<string, string>()
                                        {
                                            { "total", total.ToString() },
                                            { "latest_sync", source.LatestSync }
                                        }
                                    }
                                });
                            }


                            return models;
                        }
                    }
                }
            }

            /**
         * Find a whitelist IPv4 model by its ID
         * @param long id
         * @return WhitelistIPv4Model
         */
            public WhitelistIPv4Model FindById(long id)
            {
                // Looks up by id and returns null when no row matches rather than throwing.
                // ValidateModelIsExists relies on that null.
                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command = new SQLiteCommand("SELECT * FROM whitelist_ipv4 WHERE id = @id", connection))
                    {
                        command.Parameters.AddWithValue("@id", id);
                        using (var reader = command.ExecuteReader())
                        {
                            // Read() moves to the first row, and false means no match. At most one
                            // row is mapped.
                            return !reader.Read() ? null : CreateModelFromReader(reader);
                        }
                    }
                }
            }

            /**
         * Get the last updated whitelist IPv4 model
         * @return WhitelistIPv4Model
         */
            public WhitelistIPv4Model GetRecentUpdatedModel()
            {
                // Returns the row with the greatest updated_at across every source, or null on an
                // empty table.
                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command =
                           new SQLiteCommand("SELECT * FROM whitelist_ipv4 ORDER BY updated_at DESC LIMIT 1",
                               connection))
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            return !reader.Read() ? null : CreateModelFromReader(reader);
                        }
                    }
                }
            }

            /**
         * Get the last updated whitelist IPv4 model by source id
         * @param long sourceId
         * @return WhitelistIPv4Model
         */
            public WhitelistIPv4Model GetRecentUpdatedModelBySource(long sourceId)
            {
                // Same as GetRecentUpdatedModel but limited to one source. The ID is not
                // validated, so both an unknown source and a source without rows give null.
                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command =
                           new SQLiteCommand(
                               "SELECT * FROM whitelist_ipv4 WHERE whitelist_source_id = @whitelist_source_id ORDER BY updated_at DESC LIMIT 1",
                               connection))
                    {
                        command.Parameters.AddWithValue("@whitelist_source_id", sourceId);
                        using (var reader = command.ExecuteReader())
                        {
                            return !reader.Read() ? null : CreateModelFromReader(reader);
                        }
                    }
                }
            }

            /**
         * Get RecentMatchedBlacklist whitelist IPv4 model by source id
         * @param long sourceId
         * @return WhitelistIPv4Model
         */
            public WhitelistIPv4Model GetRecentMatchedBlacklist(long sourceId)
            {
                // Returns the most recently updated enabled row of the source whose ip_address
                // also appears as an enabled row in blacklist_ipv4. The subquery runs on the same
                // connection, so that table is read from the same database file. Matching is exact
                // text equality on ip_address, and the result is null when there is no overlap.
                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command =
                           new SQLiteCommand(
                               "SELECT * FROM whitelist_ipv4 WHERE whitelist_source_id = @whitelist_source_id AND enabled = 1 AND ip_address IN (SELECT ip_address FROM blacklist_ipv4 WHERE enabled = 1) ORDER BY updated_at DESC LIMIT 1",
                               connection))
                    {
                        command.Parameters.AddWithValue("@whitelist_source_id", sourceId);
                        using (var reader = command.ExecuteReader())
                        {
                            return !reader.Read() ? null : CreateModelFromReader(reader);
                        }
                    }
                }
            }

            /**
         * Delete an existing whitelist IPv4 record
         * @param WhitelistIPv4Model model
         * @return bool
         */
            public bool Delete(WhitelistIPv4Model model)
            {
                // Null is rejected with an exception, and a missing row is rejected next by
                // ValidateModelIsExists, which also throws. The false results further down come
                // only from the DELETE itself.
                if (model == null)
                {
                    throw new WhitelistIPv4Exception("Model is null");
                }

                // This check runs on its own connection before the delete. If the row is gone by
                // the time the DELETE executes, zero rows are affected and the method returns
                // false.
                ValidateModelIsExists(model);

                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command = new SQLiteCommand("DELETE FROM whitelist_ipv4 WHERE id = @id", connection))
                    {
                        command.Parameters.AddWithValue("@id", model.Id);
                        try
                        {
                            // Zero affected rows means nothing was deleted. Any SQLite error also
                            // becomes false, so the result alone does not tell a failure apart
                            // from a missing row.
                            if (command.ExecuteNonQuery() == 0)
                            {
                                return false;
                            }
                        }
                        catch (Exception)
                        {
                            return false;
                        }

                        return true;
                    }
                }
            }

            /**
         * Delete all whitelist IPv4 records associated with a source ID
         * @param long whitelistSourceId
         * @return int
         */
            public int DeleteBySourceId(long whitelistSourceId)
            {
                // The source must exist in the sources table, not just be positive. An unknown ID
                // throws before the whitelist file is opened.
                if (!ValidateWhitelistSourceId(whitelistSourceId))
                {
                    throw new WhitelistIPv4Exception("Invalid whitelist source ID.");
                }


                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command =
                           new SQLiteCommand(
                               "DELETE FROM whitelist_ipv4 WHERE whitelist_source_id = @whitelist_source_id",
                               connection))
                    {
                        command.Parameters.AddWithValue("@whitelist_source_id", whitelistSourceId);
                        try
                        {
                            // Returns the number of deleted rows, which is 0 when the source
                            // exists but has no whitelist rows. Errors are rethrown as
                            // WhitelistIPv4Exception without the underlying message.
                            return command.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            throw new WhitelistIPv4Exception("Failed to delete by source ID.");
                        }
                    }
                }
            }

            /**
         * Update existing whitelist IPv4 record
         * @param WhitelistIPv4Model model
         * @return bool
         */
            public bool Update(WhitelistIPv4Model model)
            {
                // Existence is checked by id first and content second. A missing row therefore
                // reports "Model does not exist." even when its IP is also invalid.
                if (model == null)
                {
                    throw new WhitelistIPv4Exception("Model is null");
                }

                ValidateModelIsExists(model);
                ValidateModel(model);

                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command =
                           new SQLiteCommand(
                               "UPDATE whitelist_ipv4 SET ip_address = @ip_address, whitelist_source_id = @whitelist_source_id, enabled = @enabled WHERE id = @id",
                               connection))
                    {
                        // Every editable column is overwritten from the model, so a caller
                        // changing one field should start from a loaded model to keep the others.
                        // This statement leaves latest_sync, created_at and updated_at as they
                        // are.
                        command.Parameters.AddWithValue("@ip_address", model.IpAddress);
                        command.Parameters.AddWithValue("@whitelist_source_id", model.WhitelistSourceId);
                        command.Parameters.AddWithValue("@enabled", model.Enabled);
                        command.Parameters.AddWithValue("@id", model.Id);

                        try
                        {
                            // Same result rules as Delete: zero affected rows and any exception
                            // both give false.
                            if (command.ExecuteNonQuery() == 0)
                            {
                                return false;
                            }
                        }
                        catch (Exception)
                        {
                            return false;
                        }

                        return true;
                    }
                }
            }

            /**
         * Update latest sync for a whitelist IPv4 model
         * @param WhitelistIPv4Model model
         * @return bool
         */
            public bool UpdateLatestSync(WhitelistIPv4Model model)
            {
                // Unlike Update, no existence or content check runs here. A model whose id matches
                // no row changes nothing, and the method returns false.
                if (model == null)
                {
                    throw new WhitelistIPv4Exception("Model is null");
                }

                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command =
                           new SQLiteCommand("UPDATE whitelist_ipv4 SET latest_sync = @latest_sync WHERE id = @id",
                               connection))
                    {
                        // LatestSync is written as whatever text the model holds; no format is
                        // enforced.
                        command.Parameters.AddWithValue("@latest_sync", model.LatestSync);
                        command.Parameters.AddWithValue("@id", model.Id);

                        try
                        {
                            if (command.ExecuteNonQuery() == 0)
                            {
                                return false;
                            }
                        }
                        catch (Exception)
                        {
                            return false;
                        }

                        return true;
                    }
                }
            }

            /**
         * Disable all whitelist IPv4 records associated with a source ID
         * @param long sourceId
         * @return int
         */
            public int DisableBySourceId(long sourceId)
            {
                // The source is looked up before the update. Rows are kept and only flagged, so
                // the active queries and counts leave them out while GetBySourceId and
                // CountBySourceId still include them.
                if (!ValidateWhitelistSourceId(sourceId))
                {
                    throw new WhitelistIPv4Exception("Invalid whitelist source ID.");
                }

                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command =
                           new SQLiteCommand(
                               "UPDATE whitelist_ipv4 SET enabled = 0 WHERE whitelist_source_id = @whitelist_source_id",
                               connection))
                    {
                        command.Parameters.AddWithValue("@whitelist_source_id", sourceId);
                        try
                        {
                            // Returns how many rows matched the source, including rows that were
                            // already disabled, because the WHERE clause does not filter on
                            // enabled.
                            return command.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            throw new WhitelistIPv4Exception("Failed to disable by source ID.");
                        }
                    }
                }
            }

            /**
         * Update latest sync by source id
         * @param long sourceId
         * @return void
         * @throws WhitelistIPv4Exception
         */
            public void UpdateLatestSyncById(long sourceId)
            {
                // Stamps every row of the source with SQLite's datetime('now'), which is UTC text
                // in the 'YYYY-MM-DD HH:MM:SS' form. UnsafeBulkCreate writes the same kind of
                // value on insert.
                if (!ValidateWhitelistSourceId(sourceId))
                {
                    throw new WhitelistIPv4Exception("Invalid whitelist source ID.");
                }

                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command =
                           new SQLiteCommand(
                               "UPDATE whitelist_ipv4 SET latest_sync = datetime('now') WHERE whitelist_source_id = @whitelist_source_id",
                               connection))
                    {
                        command.Parameters.AddWithValue("@whitelist_source_id", sourceId);
                        try
                        {
                            // The affected-row count is discarded, so a source with no rows
                            // completes without error.
                            command.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            throw new WhitelistIPv4Exception("Failed to update latest sync.");
                        }
                    }
                }
            }

            /**
         * Get total pages of whitelist by source id
         * @param int limit
         * @param long whitelistSourceId
         * @return int
         */
            public int GetTotalPagesBySourceId(int limit, long whitelistSourceId)
            {
                // Ceiling division. For example, 101 rows with limit 50 gives 101 / 50 = 2, plus 1
                // for the remainder of 1, so 3 pages; 100 rows give exactly 2, and 0 rows give 0.
                // A limit of 0 raises DivideByZeroException, since no range check runs here.
                var total = CountBySourceId(whitelistSourceId);
                return total / limit + (total % limit > 0 ? 1 : 0);
            }

            /**
         * Get total pages of whitelist
         * @param int limit
         * @return int
         */
            public int GetAllPages(int limit)
            {
                // Same ceiling division over every row in the table, enabled or not. For example,
                // 250 rows with limit 100 give 2 + 1 = 3 pages.
                var total = CountAll();
                return total / limit + (total % limit > 0 ? 1 : 0);
            }

            /**
         * Count all whitelist by source id
         * @param long whitelistSourceId
         * @return int
         */
            public int CountBySourceId(long whitelistSourceId)
            {
                // Counts enabled and disabled rows alike. An unknown source ID simply gives 0.
                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command = new SQLiteCommand(
                               "SELECT COUNT(*) FROM whitelist_ipv4 where whitelist_source_id = @whitelist_source_id",
                               connection))
                    {
                        command.Parameters.AddWithValue("@whitelist_source_id", whitelistSourceId);
                        // SQLite returns COUNT(*) as a 64-bit integer. Convert.ToInt32 narrows it
                        // and throws OverflowException above int.MaxValue.
                        return Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }

            /**
         * Count all active whitelist by source id
         * @param long sourceId
         * @return int
         */
            public int CountActive(long sourceId)
            {
                // Counts exactly the rows GetActiveBySourceId pages through.
                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command = new SQLiteCommand(
                               "SELECT COUNT(*) FROM whitelist_ipv4 WHERE whitelist_source_id = @whitelist_source_id AND enabled = 1",
                               connection))
                    {
                        command.Parameters.AddWithValue("@whitelist_source_id", sourceId);
                        return Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }

            /**
         * Count all whitelist
         * @return int
         */
            public int CountAll()
            {
                // Whole-table count with no filter; GetAllPages divides this by its limit.
                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command = new SQLiteCommand(
                               "SELECT COUNT(*) FROM whitelist_ipv4 ",
                               connection))
                    {
                        return Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }

            /**
         * Count all whitelist active
         * @return int
         */
            public int CountAllActive()
            {
                // Counts enabled rows across every source.
                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command = new SQLiteCommand(
                               "SELECT COUNT(*) FROM whitelist_ipv4 WHERE enabled = 1",
                               connection))
                    {
                        return Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }

            /**
         * Count all whitelist that are matched to the blacklist table. One of the main purpose of the whitelist is to
         * whitelist IPs that are blacklisted.
         * @param long sourceId
         * @return int
         */
            public int CountMatchedBlacklist(long sourceId)
            {
                // Uses the same filter as GetRecentMatchedBlacklist, so a zero here means that
                // method returns null for the same source. A row counts only when both the
                // whitelist row and the blacklist row are enabled.
                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command = new SQLiteCommand(
                               "SELECT COUNT(*) FROM whitelist_ipv4 WHERE whitelist_source_id = @whitelist_source_id AND enabled = 1 AND ip_address IN (SELECT ip_address FROM blacklist_ipv4 WHERE enabled = 1)",
                               connection))
                    {
                        command.Parameters.AddWithValue("@whitelist_source_id", sourceId);
                        return Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }


            /**
         * Create a new whitelist model
         * @param WhitelistIPv4Model model
         * @return WhitelistIPv4Model
         */
            public WhitelistIPv4Model Create(WhitelistIPv4Model model)
            {
                // Only the content is validated; no id is needed beforehand, because it is read
                // back after the insert.
                if (model == null)
                {
                    throw new WhitelistIPv4Exception("Model is null");
                }

                // ValidateModel throws on a bad IP or an unknown source, so nothing is written
                // when it fails. Text starting with "#" passes this check as an IP.
                ValidateModel(model);

                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                {
                    using (var command = new SQLiteCommand(QueryCreate, connection))
                    {
                        command.Parameters.AddWithValue("@ip_address", model.IpAddress);
                        command.Parameters.AddWithValue("@whitelist_source_id", model.WhitelistSourceId);
                        command.Parameters.AddWithValue("@enabled", model.Enabled);
                        try
                        {
                            command.ExecuteNonQuery();
                            // LastInsertRowId is tied to this connection, so it is read here,
                            // right after the insert. It is stored on the same model instance that
                            // is returned, so the caller's object gains its id. A failure in
                            // either the insert or SetCreatedId surfaces as the same exception.
                            model.SetCreatedId(connection.LastInsertRowId);
                        }
                        catch (Exception)
                        {
                            throw new WhitelistIPv4Exception("Failed to create model.");
                        }

                        return model;
                    }
                }
            }

            /**
         * Bulk create an array of IPv4 addresses associated with a source ID
         * @param string[] ips
         * @param long whitelistSourceId
         * @return int
         * @throws WhitelistIPv4Exception
         */
            public int BulkCreate(string[] ips, long whitelistSourceId)
            {
                if (!ValidateWhitelistSourceId(whitelistSourceId))
                {
                    throw new WhitelistIPv4Exception("Invalid whitelist source ID.");
                }

                // Every entry is checked before any insert, so one bad address rejects the whole
                // batch and nothing is written. Entries starting with "#" pass this check and are
                // skipped later by UnsafeBulkCreate.
                var invalidIps = ips.Where(ip => !ValidateIPv4Address(ip)).ToList();

                if (invalidIps.Any())
                {
                    // The invalid entries are appended straight after the period, joined by ", ",
                    // giving for example "Invalid IP address.1.2.3, foo".
                    throw new WhitelistIPv4Exception("Invalid IP address." + string.Join(", ", invalidIps));
                }

                // UnsafeBulkCreate runs no IP checks of its own. The value returned is the number
                // of entries it wrote, excluding comment entries.
                return UnsafeBulkCreate(ips, whitelistSourceId);
            }

            /**
         * Bulk create an array of IPv4 addresses associated with a source ID. No validation on IP addresses.
         * @param string[] ips
         * @param long whitelistSourceId
         * @return int
         */
            public int UnsafeBulkCreate(string[] ips, long whitelistSourceId)
            {
                // Counts only the insert statements executed, so comment entries are not included.
                // The count is returned only after the whole transaction commits.
                int total = 0;
                try
                {
                    using (var connection = CreateAndOpenConnection(Config.WhitelistIPv4Configuration.FilePath))
                    {
                        // All inserts share one transaction. If an exception escapes before
                        // Commit, disposing the uncommitted transaction rolls back every row
                        // written so far.
                        using (var transaction = connection.BeginTransaction())
                        {
                            using (var command = new SQLiteCommand(connection))
                            {
                                // REPLACE removes any existing row that conflicts with a unique
                                // constraint before inserting, so re-importing an address can
                                // replace its earlier row rather than fail. Every row written gets
                                // enabled forced to 1 and latest_sync set to the current UTC time.
                                command.CommandText = @"
                REPLACE into whitelist_ipv4 (ip_address, whitelist_source_id, enabled, latest_sync)
                values (@ip_address, @whitelist_source_id, 1, datetime('now'))
            ";
                                // The source ID is bound once for the whole batch; only the IP
                                // value changes on each pass.
                                command.Parameters.AddWithValue("@whitelist_source_id", whitelistSourceId);
                                // Add parameter for IP address which will be updated in the loop
                                var ipParam = command.CreateParameter();
                                // Reusing one parameter object lets the same command run once per
                                // address without rebuilding its parameter list.
                                ipParam.ParameterName = "@ip_address";
                                command.Parameters.Add(ipParam);

                                // Insert each IP address as a new row
                                foreach (var ip in ips)
                                {
                                    // Entries starting with "#" count as comment lines and are
                                    // neither inserted nor counted. The test looks at the
                                    // untrimmed text, so "  # note" is not treated as a comment
                                    // and is inserted after trimming.
                                    if (ip.StartsWith("#"))
                                    {
                                        continue;
                                    }

                                    ipParam.Value = ip.Trim();
                                    command.ExecuteNonQuery();
                                    total++;
                                }

                                // Commit is reached only after every entry succeeded.
                                transaction.Commit();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a missing file or table reported by
                    // CreateAndOpenConnection, is rewrapped with the original message appended, so
                    // callers see a single exception type.
                    throw new WhitelistIPv4Exception("Failed to bulk insert. " + e.Message);
                }

                return total;
            }

            /**
         * Verify that a model exists
         * @param WhitelistIPv4Model model
         * @throws WhitelistIPv4Exception
         */
            private void ValidateModelIsExists(WhitelistIPv4Model model)
            {
                // Relies on FindById returning null when there is no match. Each call opens a
                // separate connection and runs its own query.
                if (FindById(model.Id) == null)
                {
                    throw new WhitelistIPv4Exception("Model does not exist.");
                }
            }

            /**
         * Validate model
         * @param WhitelistIPv4Model model
         * @return bool
         * @throws WhitelistIPv4Exception
         */
            private static bool ValidateModel(WhitelistIPv4Model model)
            {
                // Repeats the null check of the public callers, so the method is covered if called
                // directly. It either returns true or throws, never returning false, so callers
                // ignore the result.
                if (model == null)
                {
                    throw new WhitelistIPv4Exception("Model cannot be null.");
                }

                if (!ValidateIPv4Address(model.IpAddress))
                {
                    throw new WhitelistIPv4Exception("Invalid IP address.");
                }

                // This is a database lookup in the sources table, so a positive but unknown ID
                // fails validation.
                if (!ValidateWhitelistSourceId(model.WhitelistSourceId))
                {
                    throw new WhitelistIPv4Exception("Invalid whitelist source ID.");
                }


                return true;
            }

            /**
         * Validate IP address
         * @param string ipAddress
         * @return bool
         */
            public static bool ValidateIPv4Address(string ipAddress)
            {
                // Text starting with "#" is accepted even when it is not an address. That lets
                // comment lines in a list pass BulkCreate, and they are filtered out at insert
                // time. Through ValidateModel, Create and Update accept such text too. The helper
                // runs first and receives the raw value.
                return Helpers.IpHelper.ValidateIPv4(ipAddress) || ipAddress.StartsWith("#");
            }

            /**
         * Verify that the source ID is valid
         * @param long whitelistSourceId
         * @return bool
         */
            public static bool ValidateWhitelistSourceId(long whitelistSourceId)
            {
                // A new sources repository is created on every call. The ID counts as valid when
                // FindById returns a non-null source.
                var repository = new WhitelistSourcesRepository();
                return repository.FindById(whitelistSourceId) != null;
            }

            /**
         * Create a WhitelistIPv4Model from a reader
         * @param IDataRecord reader
         * @return WhitelistIPv4Model
         */
            private static WhitelistIPv4Model CreateModelFromReader(IDataRecord reader)
            {
                // Every column is read by name and converted through its text form. A NULL id or
                // whitelist_source_id would fail long.Parse, and enabled must come back as "True"
                // or "False" for bool.Parse. NULL text columns become empty strings, because
                // DBNull.ToString() returns an empty string.
                return new WhitelistIPv4Model(
                    long.Parse(reader["id"].ToString()),
                    reader["ip_address"].ToString(),
                    long.Parse(reader["whitelist_source_id"].ToString()),
                    bool.Parse(reader["enabled"].ToString()),
                    reader["latest_sync"].ToString(),
                    reader["created_at"].ToString(),
                    reader["updated_at"].ToString()
                );
            }

            /// <summary>
            /// Returns an open connection that the caller owns and must dispose; every public
            /// method wraps it in a using block.
            /// </summary>
            private static SQLiteConnection CreateAndOpenConnection(string filePath)
            {
                // Checked before opening, because System.Data.SQLite by default creates an empty
                // database file when the path is missing instead of failing.
                if (!File.Exists(filePath))
                {
                    throw new WhitelistIPv4Exception("File does not exist.");
                }

                var connection = new SQLiteConnection(string.Format(DataSource, filePath));
                connection.Open();

                // Queries sqlite_master for the table name. ExecuteScalar returns the first column
                // of the first row, or null when no row matches.
                using (var testCommand =
                       new SQLiteCommand(string.Format(SelectNameFromTable, "whitelist_ipv4"), connection))
                {
                    try
                    {
                        // No row means no such table; that and an exception thrown by SQLite
                        // both dispose the connection in the catch.
                        if (testCommand.ExecuteScalar() == null)
                        {
                            throw new WhitelistIPv4Exception("Table does not exist.");
                        }
                    }
                    catch (Exception)
                    {
                        // On both failure paths the connection is disposed before throwing, so a
                        // failed probe leaves no open handle. The message is the same for a
                        // missing table and for any SQLite error.
                        connection.Dispose();
                        throw new WhitelistIPv4Exception("Table does not exist.");
                    }

                    // Reached only when the table exists. The using block disposes only the test
                    // command, not the connection being returned.
                    return connection;
                }
            }
        }
}

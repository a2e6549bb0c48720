/*
 * Stores, reads and counts IPv6 whitelist rows in a SQLite file whose path comes from the IPv6
 * whitelist configuration. Each query runs on a fresh connection from CreateAndOpenConnection,
 * which refuses to go on unless both the file and the whitelist_ipv6 table already exist. Writes
 * check addresses through IpHelper and check source IDs by looking them up in
 * WhitelistSourcesRepository. CreateModelFromReader turns rows into models. Some queries also read
 * the whitelist_sources and blacklist_ipv6 tables, so those must live in the same file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Modules.Helpers;
using Modules.Whitelist.Sources;

namespace Modules.Whitelist.IPv6
{
    public class WhitelistIPv6Repository : Interfaces.IWhitelistIPv6Repository
    {
        /// <summary>
        /// CreateAndOpenConnection fills {0} with the configured file path.
        /// </summary>
        const string DataSource = "Data Source={0};Version=3;";

        /// <summary>
        /// Only the address, source and enabled flag are supplied; the other columns are left to
        /// the table definition.
        /// </summary>
        const string QueryCreate = @"
        INSERT INTO whitelist_ipv6 (ip_address, whitelist_source_id, enabled) 
        VALUES (@ip_address, @whitelist_source_id, @enabled);
    ";

        /// <summary>
        /// The table name is put in with string.Format, not bound as a parameter.
        /// </summary>
        const string SelectNameFromTable = @"
        SELECT name 
        FROM sqlite_master 
        WHERE type='table' AND name='{0}';
    ";

        /// <summary>
        /// Retrieves all WhitelistIPv6 model records with pagination
        /// </summary>
        /// <returns>
        /// ObservableCollection of WhitelistIPv6Model
        /// Example:
        /// [
        ///     {
        ///         "id": 1,
        ///         "ip_address": "192.168.1.1",
        ///         "whitelist_source_id": 1,
        ///         "enabled": true
        ///     },
        ///     {
        ///         "id": 2,
        ///         "ip_address": "192.168.1.2",
        ///         "whitelist_source_id": 1,
        ///         "enabled": false
        ///     }
        /// ]
        /// </returns>
        public ObservableCollection<WhitelistIPv6Model> GetBySourceId(int page, int limit, long whitelistSourceId)
        {
            // Only positivity is checked here. Unlike the write methods, the source ID is not
            // looked up, so an unknown source just yields an empty page.
            if (page < 1)
            {
                throw new WhitelistIPv6Exception("Invalid page.");
            }

            if (limit < 1)
            {
                throw new WhitelistIPv6Exception("Invalid limit.");
            }

            if (whitelistSourceId < 1)
            {
                throw new WhitelistIPv6Exception("Invalid whitelist source ID.");
            }

            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                // No ORDER BY is given, so SQLite's own row order decides which rows land on each
                // page.
                using (var command = new SQLiteCommand("SELECT * FROM whitelist_ipv6 WHERE whitelist_source_id = @whitelist_source_id LIMIT @limit OFFSET @offset", connection))
                {
                    command.Parameters.AddWithValue("@whitelist_source_id", whitelistSourceId);
                    command.Parameters.AddWithValue("@limit", limit);
                    // Pages start at 1. For example, page 3 with limit 10 gives offset 20, so the
                    // first 20 matching rows are skipped.
                    command.Parameters.AddWithValue("@offset", (page - 1) * limit);

                    using (var reader = command.ExecuteReader())
                    {
                        // When the page lies past the last row, an empty collection is returned,
                        // not null.
                        var models = new ObservableCollection<WhitelistIPv6Model>();
                        while (reader.Read())
                        {
                            models.Add(CreateModelFromReader(reader));
                        }

                        return models;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same checks and paging as GetBySourceId but keeps only rows with enabled = 1.
        /// </summary>
        public ObservableCollection<WhitelistIPv6Model> GetActiveBySourceId(int page, int limit, long sourceId)
        {
            if (page < 1)
            {
                throw new WhitelistIPv6Exception("Invalid page.");
            }

            if (limit < 1)
            {
                throw new WhitelistIPv6Exception("Invalid limit.");
            }

            if (sourceId < 1)
            {
                throw new WhitelistIPv6Exception("Invalid whitelist source ID.");
            }

            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                using (var command = new SQLiteCommand("SELECT * FROM whitelist_ipv6 WHERE whitelist_source_id = @whitelist_source_id AND enabled = 1 LIMIT @limit OFFSET @offset", connection))
                {
                    command.Parameters.AddWithValue("@whitelist_source_id", sourceId);
                    command.Parameters.AddWithValue("@limit", limit);
                    command.Parameters.AddWithValue("@offset", (page - 1) * limit);

                    using (var reader = command.ExecuteReader())
                    {
                        var models = new ObservableCollection<WhitelistIPv6Model>();
                        while (reader.Read())
                        {
                            models.Add(CreateModelFromReader(reader));
                        }

                        return models;
                    }
                }
            }
        }

        public ObservableCollection<Dictionary<long, Dictionary<string, string>>> GetWhitelistSourcesStats()
        {
            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                // Joins each whitelist row to its source in whitelist_sources and yields one row
                // per source with its row count. Sources with no whitelist rows do not appear
                // because of the inner join. Rows come newest latest_sync first.
                using (var command = new SQLiteCommand("SELECT b.whitelist_source_id, COUNT(*) as total, s.latest_sync FROM whitelist_ipv6 b JOIN whitelist_sources s ON b.whitelist_source_id = s.id GROUP BY b.whitelist_source_id ORDER BY s.latest_sync DESC", connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        var lists = new ObservableCollection<Dictionary<long, Dictionary<string, string>>>();
                        var repository = new WhitelistSourcesRepository();
                        while (reader.Read())
                        {
                            // Values are read through ToString and then parsed, so the grouped ID
                            // and the count must come back as numeric text.
                            var sourceId = long.Parse(reader["whitelist_source_id"].ToString());
                            var total = int.Parse(reader["total"].ToString());
                            // Each grouped row triggers a separate lookup through
                            // WhitelistSourcesRepository. A source it cannot find is left out of
                            // the result, and latest_sync is taken from that model rather than
                            // from the query's column.
                            var source = repository.FindById(sourceId);
                            if (source != null)
                            {
                                // Each entry is a one-key dictionary. For example, source 3 with
                                // 120 rows becomes { 3: { "total": "120", "latest_sync": <the
                                // source's value> } }.
                                lists.Add(new Dictionary<long, Dictionary<string, string>>
                                {
                                    {
                                        source.Id, new Dictionary<string, string>
                                        {
                                            { "total", total.ToString() },
                                            { "latest_sync", source.LatestSync },
                                        }
                                    }
                                });
                            }
                        }

                        // An empty collection is returned when the whitelist table has no rows.
                        return lists;
                    }
                }
            }
        }

        /// <summary>
        /// Counts every row of a source, enabled or not. An unknown source gives 0 rather than an
        /// error.
        /// </summary>
        public int CountBySourceId(long whitelistSourceId)
        {
            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                using (var command = new SQLiteCommand("SELECT COUNT(*) FROM whitelist_ipv6 where whitelist_source_id = @whitelist_source_id", connection))
                {
                    command.Parameters.AddWithValue("@whitelist_source_id", whitelistSourceId);
                    // COUNT(*) comes back as a 64-bit value, and Convert.ToInt32 throws
                    // OverflowException above int.MaxValue.
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }
        /// <summary>
        /// Works like CountBySourceId but counts only rows with enabled = 1.
        /// </summary>
        public int CountActive(long sourceId)
        {
            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                using (var command = new SQLiteCommand("SELECT COUNT(*) FROM whitelist_ipv6 WHERE whitelist_source_id = @whitelist_source_id AND enabled = 1", connection))
                {
                    command.Parameters.AddWithValue("@whitelist_source_id", sourceId);
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Counts all rows across every source, disabled ones included.
        /// </summary>
        public int CountAll()
        {
            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                using (var command = new SQLiteCommand("SELECT COUNT(*) FROM whitelist_ipv6 ", connection))
                {
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        public int CountAllActive()
        {
            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                using (var command = new SQLiteCommand("SELECT COUNT(*) FROM whitelist_ipv6 WHERE enabled = 1", connection))
                {
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Ceiling division of the source's row count. For example, 25 rows with limit 10 gives 2 +
        /// 1 = 3 pages, 20 rows gives exactly 2, and 0 rows gives 0. The limit must be positive,
        /// because 0 throws DivideByZeroException.
        /// </summary>
        public int GetTotalPagesBySourceId(int limit, long whitelistSourceId)
        {
            int total = CountBySourceId(whitelistSourceId);
            return total / limit + (total % limit > 0 ? 1 : 0);
        }

        /// <summary>
        /// Uses the same ceiling division over CountAll, so the page count includes disabled rows.
        /// </summary>
        public int GetAllPages(int limit)
        {
            int total = CountAll();
            return total / limit + (total % limit > 0 ? 1 : 0);
        }

        /// <summary>
        /// Counts enabled rows of a source whose ip_address also appears among enabled rows of
        /// blacklist_ipv6. The match is on the stored text, so two different spellings of the same
        /// IPv6 address are not treated as equal.
        /// </summary>
        public int CountMatchedBlacklist(long sourceId)
        {
            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                using (var command = new SQLiteCommand("SELECT COUNT(*) FROM whitelist_ipv6 WHERE whitelist_source_id = @whitelist_source_id AND enabled = 1 AND ip_address IN (SELECT ip_address FROM blacklist_ipv6 WHERE enabled = 1)", connection))
                {
                    command.Parameters.AddWithValue("@whitelist_source_id", sourceId);
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Finds a WhitelistIPv6 model record by its ID
        /// </summary>
        /// <param name="id">The ID of the WhitelistIPv6 model record to find</param>
        /// <returns>
        /// WhitelistIPv6Model record if found, otherwise null
        /// Example:
        /// {
        ///     "id": 1,
        ///     "ip_address": "192.168.1.1",
        ///     "whitelist_source_id": 1,
        ///     "enabled": true
        /// }
        /// </returns>
        public WhitelistIPv6Model? FindById(long id)
        {
            // Returns null when no row has this id, and ValidateModelIsExists depends on that
            // null.
            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                using (var command = new SQLiteCommand("SELECT * FROM whitelist_ipv6 WHERE id = @id", connection))
                {
                    command.Parameters.AddWithValue("@id", id);
                    using (var reader = command.ExecuteReader())
                    {
                        return reader.Read() ? CreateModelFromReader(reader) : null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets last updated WhitelistIPv6 model record
        /// </summary>
        /// <returns>
        /// WhitelistIPv6Model record if found, otherwise null
        /// Example:
        /// {
        ///     "id": 1,
        ///     "ip_address": "192.168.1.1",
        ///     "whitelist_source_id": 1,
        ///     "enabled": true
        /// }
        /// </returns>
        public WhitelistIPv6Model? GetRecentUpdatedModel()
        {
            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                // Picks the one row with the greatest updated_at value across all sources. An
                // empty table gives null.
                using (var command = new SQLiteCommand("SELECT * FROM whitelist_ipv6 ORDER BY updated_at DESC LIMIT 1", connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        return reader.Read() ? CreateModelFromReader(reader) : null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets last updated WhitelistIPv6 model record by whitelist source ID
        /// </summary>
        /// <param name="sourceId">The whitelist source ID</param>
        /// <returns>
        /// WhitelistIPv6Model record if found, otherwise null
        /// Example:
        /// {
        ///     "id": 1,
        ///     "ip_address": "192.168.1.1",
        ///     "whitelist_source_id": 1,
        ///     "enabled": true
        /// }
        /// </returns>
        public WhitelistIPv6Model? GetRecentUpdatedModelBySource(long sourceId)
        {
            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                // Works like GetRecentUpdatedModel but is limited to one source.
                using (var command = new SQLiteCommand("SELECT * FROM whitelist_ipv6 WHERE whitelist_source_id = @whitelist_source_id ORDER BY updated_at DESC LIMIT 1", connection))
                {
                    command.Parameters.AddWithValue("@whitelist_source_id", sourceId);
                    using (var reader = command.ExecuteReader())
                    {
                        return reader.Read() ? CreateModelFromReader(reader) : null;
                    }
                }
            }
        }

        public WhitelistIPv6Model? GetRecentMatchedBlacklist(long sourceId)
        {
            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                // Returns the most recently updated row among those CountMatchedBlacklist would
                // count, or null when there are none.
                using (var command = new SQLiteCommand("SELECT * FROM whitelist_ipv6 WHERE whitelist_source_id = @whitelist_source_id AND enabled = 1 AND ip_address IN (SELECT ip_address FROM blacklist_ipv6 WHERE enabled = 1) ORDER BY updated_at DESC LIMIT 1", connection))
                {
                    command.Parameters.AddWithValue("@whitelist_source_id", sourceId);
                    using (var reader = command.ExecuteReader())
                    {
                        return reader.Read() ? CreateModelFromReader(reader) : null;
                    }
                }
            }
        }


        /// <summary>
        /// Creates a new WhitelistIPv6 model record
        /// </summary>
        /// <param name="model">The WhitelistIPv6 model record to create</param>
        /// <returns>
        /// The created WhitelistIPv6 model record with the generated ID
        /// Example:
        /// {
        ///     "id": 1,
        ///     "ip_address": "192.168.1.1",
        ///     "whitelist_source_id": 1,
        ///     "enabled": true
        /// }
        /// </returns>
        public WhitelistIPv6Model? Create(WhitelistIPv6Model model)
        {
            // ValidateModel throws on an address that is not valid or on an unknown source; it
            // does not return false.
            if (model == null)
            {
                throw new WhitelistIPv6Exception("Model is null");
            }

            ValidateModel(model);

            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                using (var command = new SQLiteCommand(QueryCreate, connection))
                {
                    command.Parameters.AddWithValue("@ip_address", model.IpAddress);
                    command.Parameters.AddWithValue("@whitelist_source_id", model.WhitelistSourceId);
                    command.Parameters.AddWithValue("@enabled", model.Enabled);

                    try
                    {
                        // LastInsertRowId is read on the same connection right after the insert,
                        // so it is the id SQLite gave this row. The same model instance is updated
                        // and returned.
                        command.ExecuteNonQuery();
                        // set the created id
                        model.SetCreatedId(connection.LastInsertRowId);
                    }
                    catch (Exception)
                    {
                        // Any database failure here, such as a constraint violation, surfaces as
                        // this one fixed message.
                        throw new WhitelistIPv6Exception("Failed to create model.");
                    }

                    return model;
                }
            }
        }

        /// <summary>
        /// Creates multiple WhitelistIPv6 model records
        /// </summary>
        /// <param name="ips">The IP addresses to create WhitelistIPv6 model records for</param>
        /// <param name="whitelistSourceId">The whitelist source ID to use for the WhitelistIPv6 model records</param>
        public int BulkCreate(string[] ips, long whitelistSourceId)
        {
            // The source ID must name an existing source, which is checked by a lookup through
            // WhitelistSourcesRepository.
            if (!ValidateWhitelistSourceId(whitelistSourceId))
            {
                throw new WhitelistIPv6Exception("Invalid whitelist source ID.");
            }

            // ValidateIPv6Address returns true or throws, so the first address that is not valid
            // stops this check with an exception naming that address. Lines starting with # pass.
            if (ips.Any(ip => !ValidateIPv6Address(ip)))
            {
                var invalidIps = ips.Where(ip => !ValidateIPv6Address(ip)).ToList();
                throw new WhitelistIPv6Exception("Invalid IP address." + string.Join(", ", invalidIps));
            }
            // The insert itself runs only after every address has passed.
            return UnsafeBulkCreate(ips, whitelistSourceId);
        }

        /// <summary>
        /// 非安全的批量创建白名单IPv6模型记录
        /// 注意：此方法假设所有IP地址已经验证过其有效性。
        /// </summary>
        /// <param name="ips">要创建的IP地址数组。每个IP地址都将单独插入到数据库中。</param>
        /// <param name="whitelistSourceId">白名单源ID，用于标识IP地址的来源。</param>
        /// <returns>返回成功插入的记录数量。如果发生错误，则抛出WhitelistIPv6Exception异常。</returns>
        public int UnsafeBulkCreate(string[] ips, long whitelistSourceId)
        {
            int count = 0;
            try
            {
                using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
                {
                    // All inserts share one transaction. If any statement throws, the transaction
                    // is disposed without Commit and rolled back, so none of the rows are kept.
                    using (var transaction = connection.BeginTransaction())
                    {
                        using (var command = new SQLiteCommand(connection))
                        {
                            // REPLACE is SQLite's INSERT OR REPLACE. When the new row conflicts
                            // with a unique or primary key, the old row is deleted and the new one
                            // is inserted with enabled = 1 and latest_sync set to the current UTC
                            // time.
                            command.CommandText = @"
                REPLACE into whitelist_ipv6 (ip_address, whitelist_source_id, enabled, latest_sync)
                values (@ip_address, @whitelist_source_id, 1, datetime('now'))
            ";
                            command.Parameters.AddWithValue("@whitelist_source_id", whitelistSourceId);
                            // One command and one parameter object are reused for every address.
                            // The source ID is bound once, and only the address value changes on
                            // each pass.
                            var ipAddressParam = command.CreateParameter();
                            ipAddressParam.ParameterName = "@ip_address";
                            command.Parameters.Add(ipAddressParam);
                            foreach (var ip in ips)
                            {
                                // Lines starting with # are skipped and not counted. The test runs
                                // on the untrimmed text, so a line with spaces before # is
                                // inserted as its trimmed text.
                                if (!ip.StartsWith("#"))
                                {
                                    ipAddressParam.Value = ip.Trim();
                                    command.ExecuteNonQuery();
                                    // count is the number of statements run, so an address that
                                    // replaced an existing row still counts once. For example,
                                    // three lines where the first starts with # give 2.
                                    count++;
                                }
                            }
                            // Commit happens only after the whole loop, so other connections never
                            // see a partial list.
                            transaction.Commit();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing file or table reported by
                // CreateAndOpenConnection, is rewrapped with the underlying message appended.
                throw new WhitelistIPv6Exception("Failed to bulk insert. " + e.Message);
            }
            return count;
        }


        /// <summary>
        /// Deletes a WhitelistIPv6 model record
        /// </summary>
        /// <param name="model">The WhitelistIPv6 model record to delete</param>
        /// <returns>
        /// true if the deletion was successful, otherwise false
        /// Example:
        /// true or false
        /// </returns>
        public bool Delete(WhitelistIPv6Model? model)
        {
            // Existence is checked with a separate FindById query before deleting, so an unknown
            // id throws rather than returning false.
            if (model == null)
            {
                throw new WhitelistIPv6Exception("Model is null");
            }

            ValidateModelIsExists(model);

            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                using (var command = new SQLiteCommand("DELETE FROM whitelist_ipv6 WHERE id = @id", connection))
                {
                    command.Parameters.AddWithValue("@id", model.Id);
                    try
                    {
                        // Zero rows affected or a database error both give false. true means the
                        // row with this id was removed.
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

        /// <summary>
        /// Deletes WhitelistIPv6 model records by whitelist source ID
        /// </summary>
        /// <param name="whitelistSourceId">The whitelist source ID</param>
        /// <returns>
        /// int the number of records deleted
        /// </returns>
        public int DeleteBySourceId(long whitelistSourceId)
        {
            // Unlike Delete, a database failure here throws instead of returning false.
            if (!ValidateWhitelistSourceId(whitelistSourceId))
            {
                throw new WhitelistIPv6Exception("Invalid whitelist source ID.");
            }

            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                // Removes every row of the source, whatever its enabled state.
                using (var command = new SQLiteCommand("DELETE FROM whitelist_ipv6 WHERE whitelist_source_id = @whitelist_source_id", connection))
                {
                    command.Parameters.AddWithValue("@whitelist_source_id", whitelistSourceId);
                    try
                    {
                        // Returns the number of rows removed; a database error throws.
                        return command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        throw new WhitelistIPv6Exception("Failed to delete by source ID.");
                    }
                }
            }
        }

        /// <summary>
        /// Updates a WhitelistIPv6 model record
        /// </summary>
        /// <param name="model">The WhitelistIPv6 model record to update</param>
        /// <returns>true if the update was successful, otherwise false</returns>
        public bool Update(WhitelistIPv6Model model)
        {
            if (model == null)
            {
                throw new WhitelistIPv6Exception("Model is null");
            }

            // Existence is checked before content. A model with an unknown id therefore fails with
            // "Model does not exist." even when its address is also not valid.
            ValidateModelIsExists(model);
            ValidateModel(model);

            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                // This statement writes only the address, source and enabled flag. It does not set
                // updated_at, which GetRecentUpdatedModel orders by, or latest_sync.
                using (var command = new SQLiteCommand("UPDATE whitelist_ipv6 SET ip_address = @ip_address, whitelist_source_id = @whitelist_source_id, enabled = @enabled WHERE id = @id", connection))
                {
                    command.Parameters.AddWithValue("@ip_address", model.IpAddress);
                    command.Parameters.AddWithValue("@whitelist_source_id", model.WhitelistSourceId);
                    command.Parameters.AddWithValue("@enabled", model.Enabled);
                    command.Parameters.AddWithValue("@id", model.Id);
                    try
                    {
                        // Returns false on zero rows affected or on any database error, such as a
                        // constraint violation from the new address.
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

        /// <summary>
        /// Updates the latest sync time of a WhitelistIPv6 model record
        /// </summary>
        /// <param name="model">The WhitelistIPv6 model record to update</param>
        public bool UpdateLatestSync(WhitelistIPv6Model model)
        {
            // No existence or content check is done, and an id with no row gives false. LatestSync
            // can only be set through a model constructor, so this writes back the value the model
            // was built with.
            if (model == null)
            {
                throw new WhitelistIPv6Exception("Model is null");
            }

            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                using (var command = new SQLiteCommand("UPDATE whitelist_ipv6 SET latest_sync = @latest_sync WHERE id = @id", connection))
                {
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

        /// <summary>
        /// Disabled WhitelistIPv6 model records by whitelist source ID
        /// </summary>
        /// <param name="sourceId">The whitelist source ID</param>
        public int DisableBySourceId(long sourceId)
        {
            // Sets enabled = 0 on every row of the source and returns how many rows were affected,
            // 0 when it had none. The rows stay in the table, so they still count in
            // CountBySourceId and CountAll but drop out of the Active queries.
            if (!ValidateWhitelistSourceId(sourceId))
            {
                throw new WhitelistIPv6Exception("Invalid whitelist source ID.");
            }

            using (var connection = CreateAndOpenConnection(Config.WhitelistIPv6Configuration.FilePath))
            {
                using (var command = new SQLiteCommand("UPDATE whitelist_ipv6 SET enabled = 0 WHERE whitelist_source_id = @whitelist_source_id", connection))
                {
                    command.Parameters.AddWithValue("@whitelist_source_id", sourceId);
                    try
                    {
                        return command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        throw new WhitelistIPv6Exception("Failed to disable by source ID.");
                    }
                }
            }
        }


        /// <summary>
        /// Validates if a WhitelistIPv6 model record exists
        /// </summary>
        /// <param name="model">The WhitelistIPv6 model record to validate</param>
        private void ValidateModelIsExists(WhitelistIPv6Model model)
        {
            // Runs its own FindById query, so each caller opens an extra connection before its
            // main statement.
            if (FindById(model.Id) == null)
            {
                throw new WhitelistIPv6Exception("Model does not exist.");
            }
        }

        /// <summary>
        /// Validates a WhitelistIPv6 model record
        /// </summary>
        /// <param name="model">The WhitelistIPv6 model record to validate</param>
        /// <returns>true if the model is valid, otherwise false</returns>
        private static bool ValidateModel(WhitelistIPv6Model? model)
        {
            // Returns true or throws, never false.
            if (model == null)
            {
                throw new WhitelistIPv6Exception("Model cannot be null.");
            }

            if (!ValidateIPv6Address(model.IpAddress))
            {
                throw new WhitelistIPv6Exception("Invalid IP address.");
            }

            if (!ValidateWhitelistSourceId(model.WhitelistSourceId))
            {
                throw new WhitelistIPv6Exception("Invalid whitelist source ID.");
            }

            return true;
        }

        /// <summary>
        /// Accepts anything IpHelper.ValidateIPv6 accepts, plus any text starting with #, which
        /// UnsafeBulkCreate later skips. Any other input throws with the address quoted in the
        /// message.
        /// </summary>
        public static bool ValidateIPv6Address(string ipAddress)
        {
            if (IpHelper.ValidateIPv6(ipAddress) || ipAddress.StartsWith("#"))
            {
                return true;
            }
            else
            {
                throw new WhitelistIPv6Exception("Invalid IPv6 address. `" + ipAddress + "`");
            }
        }

        /// <summary>
        /// Validates if a whitelist source ID exists
        /// </summary>
        /// <param name="whitelistSourceId">The whitelist source ID to validate</param>
        /// <returns>true if the whitelist source ID exists, otherwise false</returns>
        public static bool ValidateWhitelistSourceId(long whitelistSourceId)
        {
            // A new sources repository is created on each call. The ID counts as valid only when
            // FindById finds a row, so any ID without a matching source fails.
            var sourcesRepository = new WhitelistSourcesRepository();
            return sourcesRepository.FindById(whitelistSourceId) != null;
        }

        /// <summary>
        /// Creates a WhitelistIPv6 model from a SQLiteDataReader
        /// </summary>
        /// <param name="reader">The SQLiteDataReader to create the model from</param>
        private static WhitelistIPv6Model CreateModelFromReader(IDataRecord reader)
        {
            // Every column is read through ToString, so a NULL column becomes an empty string
            // rather than null. enabled must read back as a Boolean, because bool.Parse accepts
            // only true or false text and throws on 1 or 0.
            return new WhitelistIPv6Model(
                id: Int64.Parse(reader["id"].ToString()),
                ipAddress: reader["ip_address"].ToString(),
                whitelistSourceId: Int64.Parse(reader["whitelist_source_id"].ToString()),
                enabled: bool.Parse(reader["enabled"].ToString()),
                latestSync: reader["latest_sync"].ToString(),
                createdAt: reader["created_at"].ToString(),
                updatedAt: reader["updated_at"].ToString()
            );
        }

        /// <summary>
        /// Creates and opens a connection to the database
        /// </summary>
        /// <param name="filePath">The path to the database file</param>
        /// <returns>The SQLiteConnection object</returns>
        private static SQLiteConnection CreateAndOpenConnection(string filePath)
        {
            // Checked before opening because opening a connection to a missing path creates a new
            // empty database file, which CreateDbFileIfNotExist in the IPv4 migration depends on.
            if (!File.Exists(filePath))
            {
                throw new WhitelistIPv6Exception("File does not exist.");
            }

            var connection = new SQLiteConnection(
                string.Format(DataSource, filePath)
            );

            connection.Open();

            // Every connection is checked for the whitelist_ipv6 table, so callers get "Table does
            // not exist." instead of a SQL error when the table has not been created.
            using (var command = new SQLiteCommand(
                string.Format(SelectNameFromTable, "whitelist_ipv6"),
                connection
            ))
            {
                try
                {
                    // A missing table returns no row rather than throwing, so no row is reported
                    // here, and the catch disposes the connection.
                    if (command.ExecuteScalar() == null)
                    {
                        throw new WhitelistIPv6Exception("Table does not exist.");
                    }
                }
                catch (Exception)
                {
                    connection.Dispose();
                    throw new WhitelistIPv6Exception("Table does not exist.");
                }

                // The caller owns the returned open connection and disposes it through its using
                // block.
                return connection;
            }
        }
    }
}

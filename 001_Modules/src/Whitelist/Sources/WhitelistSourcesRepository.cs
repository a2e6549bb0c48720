/*
 * Reads and writes rows of the whitelist_sources table in the SQLite file at
 * Config.WhitelistSourcesConfiguration.FilePath, turning each row into a WhitelistSourceModel.
 * Each public method opens its own connection through CreateAndOpenConnection, which refuses a
 * missing file or table, so WhitelistSourcesMigration.MigrateTable must first have run on that
 * path. Create passes the model through WhitelistSourcesValidator before inserting it and then
 * writes the new row id back into the model. Update and the other writes pick their row by id.
 * Every read builds its models through CreateModelFromReader, and GetTotalPages and GetPaginate
 * use the same limit to page through the table.
 */
using Modules.Whitelist.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;

namespace Modules.Whitelist.Sources
{
    /// <summary>
    /// WhitelistSources repository class.
    /// </summary>
    [ComVisible(true)]
    public class WhitelistSourcesRepository : IWhitelistSourcesRepository
    {
        /// <summary>
        /// Connection string
        /// </summary>
        private const string DataSource = "Data Source={0};Version=3;";
        /// <summary>
        /// {0} takes the table name, and the values go through named parameters. id, latest_sync,
        /// created_at and updated_at are left out, so SQLite assigns the id, fills both timestamps
        /// from their defaults, and leaves latest_sync NULL.
        /// </summary>
        private const string QueryCreate = "\r\n        INSERT INTO {0} \r\n        (source_name, source_value, description, whitelist_group, source_type, tags, enabled)\r\n        VALUES (@name, @value, @description, @group , @type, @tags, @enabled);\r\n    ";
        /// <summary>
        /// Returns a row only when the named table exists; CreateAndOpenConnection runs it on every
        /// open.
        /// </summary>
        private const string SelectNameFromTable = "\r\n        SELECT name \r\n        FROM sqlite_master \r\n        WHERE type='table' AND name='{0}';\r\n    ";

        /// <summary>
        /// Create whitelist source method.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        /// <exception cref="T:Modules.Whitelist.Sources.WhitelistSourcesException"></exception>
        public WhitelistSourceModel Create(WhitelistSourceModel model)
        {
            // A null model is refused here, before any validation or connection.
            if (model == null)
            {
                throw new WhitelistSourcesException(WhitelistSourcesException.ModelIsInvalid);
            }
            // Throws on the first invalid field, so nothing is inserted for an invalid model.
            WhitelistSourcesValidator.ValidateBeforeCreate(model);
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.WhitelistSourcesConfiguration.FilePath))
            {
                using (SQLiteCommand command = new SQLiteCommand(string.Format(QueryCreate, "whitelist_sources"), connection))
                {
                    command.Parameters.AddWithValue("@name", model.Name);
                    command.Parameters.AddWithValue("@value", model.Value);
                    command.Parameters.AddWithValue("@description", model.Description);
                    command.Parameters.AddWithValue("@group", model.WhitelistGroup);
                    command.Parameters.AddWithValue("@type", model.SourceType);
                    command.Parameters.AddWithValue("@tags", model.Tags);
                    command.Parameters.AddWithValue("@enabled", model.Enabled);
                    // ExecuteNonQuery returns the number of rows changed, which is 1 for a
                    // successful insert. A duplicate source_name breaks the UNIQUE constraint, and
                    // SQLite then throws a SQLiteException rather than returning 0.
                    if (command.ExecuteNonQuery() <= 0)
                    {
                        return null;
                    }
                    // LastInsertRowId belongs to this connection, so it has to be read before the
                    // using block disposes the connection. Because id is INTEGER PRIMARY KEY, the
                    // rowid is the new id. Only Id changes on the returned model; CreatedAt,
                    // UpdatedAt and LatestSync keep the values it arrived with.
                    model.SetCreatedId(connection.LastInsertRowId);
                    return model;
                }
            }
        }

        /// <summary>
        /// Find whitelist source by id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public WhitelistSourceModel FindById(long id)
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.WhitelistSourcesConfiguration.FilePath))
            {
                using (SQLiteCommand command = new SQLiteCommand(string.Format("SELECT * FROM {0} WHERE id = {1};", "whitelist_sources", id), connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // Because id is the primary key, at most one row matches; the result is
                        // null when none does.
                        return !reader.Read() ? null : CreateModelFromReader(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Count all whitelist sources method.
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.WhitelistSourcesConfiguration.FilePath))
            {
                using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM whitelist_sources;", connection))
                {
                    // COUNT(*) comes back as a 64-bit integer; ToString followed by int.Parse
                    // throws OverflowException above int.MaxValue rows.
                    return int.Parse(command.ExecuteScalar().ToString());
                }
            }
        }

        /// <summary>
        /// Update whitelist source by id.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        /// <exception cref="T:Modules.Whitelist.Sources.WhitelistSourcesException"></exception>
        public bool Update(WhitelistSourceModel model)
        {
            if (model == null)
            {
                throw new WhitelistSourcesException(WhitelistSourcesException.ModelIsInvalid);
            }
            // Unlike Create, no validator runs here; the only change to the data is that null
            // fields are written as empty strings.
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.WhitelistSourcesConfiguration.FilePath))
            {
                // The row is chosen by model.Id, so a model that was never saved (Id 0) or has
                // been deleted matches nothing and the method returns false. updated_at and
                // latest_sync are not in this statement and keep their stored values.
                using (SQLiteCommand command = new SQLiteCommand("UPDATE whitelist_sources SET source_name = @name, source_value = @value, description = @description, whitelist_group = @group, source_type = @type, tags = @tags, enabled = @enabled " + string.Format("WHERE id = {0};", model.Id), connection))
                {
                    command.Parameters.AddWithValue("@name", model.Name ?? string.Empty);
                    command.Parameters.AddWithValue("@value", model.Value ?? string.Empty);
                    command.Parameters.AddWithValue("@description", model.Description ?? string.Empty);
                    command.Parameters.AddWithValue("@group", model.WhitelistGroup ?? string.Empty);
                    command.Parameters.AddWithValue("@type", model.SourceType ?? string.Empty);
                    command.Parameters.AddWithValue("@tags", model.Tags ?? string.Empty);
                    command.Parameters.AddWithValue("@enabled", model.Enabled);
                    return command.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Update whitelist source latest_sync by id.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        /// <exception cref="T:Modules.Whitelist.Sources.WhitelistSourcesException"></exception>
        public bool UpdateLatestSync(WhitelistSourceModel model)
        {
            if (model == null)
            {
                throw new WhitelistSourcesException(WhitelistSourcesException.ModelIsInvalid);
            }
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.WhitelistSourcesConfiguration.FilePath))
            {
                using (SQLiteCommand command = new SQLiteCommand("UPDATE whitelist_sources SET latest_sync = @latestSync " + string.Format("WHERE id = {0};", model.Id), connection))
                {
                    // A null LatestSync is written as an empty string, not as NULL. In
                    // GetLatestSyncModel's descending order, such a row sorts below every real
                    // timestamp but above rows that are still NULL.
                    command.Parameters.AddWithValue("@latestSync", model.LatestSync ?? string.Empty);
                    return command.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Delete whitelist source by id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(long id)
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.WhitelistSourcesConfiguration.FilePath))
            {
                using (SQLiteCommand command = new SQLiteCommand(string.Format("DELETE FROM {0} WHERE id = {1};", "whitelist_sources", id), connection))
                {
                    // True only when a row with that id existed and was removed.
                    return command.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Get all whitelist sources.
        /// </summary>
        /// <param name="limit"></param>
        /// <returns></returns>
        public ObservableCollection<WhitelistSourceModel> GetAll(int limit)
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.WhitelistSourcesConfiguration.FilePath))
            {
                // limit goes straight into LIMIT, and SQLite treats a negative limit as no limit,
                // so GetAll(-1) returns every row.
                using (SQLiteCommand command = new SQLiteCommand(string.Format("SELECT * FROM {0} LIMIT {1};", "whitelist_sources", limit), connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        ObservableCollection<WhitelistSourceModel> collection = new ObservableCollection<WhitelistSourceModel>();
                        while (reader.Read())
                        {
                            collection.Add(CreateModelFromReader(reader));
                        }
                        return collection;
                    }
                }
            }
        }

        /// <summary>
        /// Get all active whitelist sources.
        /// </summary>
        /// <param name="limit"></param>
        /// <returns></returns>
        public List<WhitelistSourceModel> GetActive(int limit)
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.WhitelistSourcesConfiguration.FilePath))
            {
                // Filtering happens in SQLite, so limit caps the rows that remain after the
                // enabled test.
                using (SQLiteCommand command = new SQLiteCommand(string.Format("SELECT * FROM {0} WHERE enabled = true LIMIT {1};", "whitelist_sources", limit), connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        List<WhitelistSourceModel> list = new List<WhitelistSourceModel>();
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
        /// Get all inactive whitelist sources.
        /// </summary>
        /// <param name="limit"></param>
        /// <returns></returns>
        public List<WhitelistSourceModel> GetInactive(int limit)
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.WhitelistSourcesConfiguration.FilePath))
            {
                // The opposite of GetActive; a row whose enabled is NULL matches neither query,
                // because comparing NULL with anything gives NULL.
                using (SQLiteCommand command = new SQLiteCommand(string.Format("SELECT * FROM {0} WHERE enabled = false LIMIT {1};", "whitelist_sources", limit), connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        List<WhitelistSourceModel> list = new List<WhitelistSourceModel>();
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
        /// Get all whitelist sources by type.
        /// </summary>
        /// <param name="limit"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<WhitelistSourceModel> GetByType(int limit, string type)
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.WhitelistSourcesConfiguration.FilePath))
            {
                using (SQLiteCommand command = new SQLiteCommand(string.Format("SELECT * FROM {0} WHERE source_type = @type LIMIT {1};", "whitelist_sources", limit), connection))
                {
                    // type is bound as a parameter; null becomes an empty string, which matches
                    // only rows whose source_type is empty.
                    command.Parameters.AddWithValue("@type", type ?? string.Empty);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        List<WhitelistSourceModel> list = new List<WhitelistSourceModel>();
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
        /// Get whitelist source model by latest sync date timestamp.
        /// </summary>
        /// <returns></returns>
        public WhitelistSourceModel GetLatestSyncModel()
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.WhitelistSourcesConfiguration.FilePath))
            {
                // Values written by CURRENT_TIMESTAMP look like 'YYYY-MM-DD HH:MM:SS', so sorting
                // them as text also sorts them by time, and DESC puts the latest sync first.
                // SQLite ranks NULL below all text, so rows that were never synced come last, and
                // an empty table returns null.
                using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM whitelist_sources ORDER BY latest_sync DESC LIMIT 1;", connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        return reader.Read() ? CreateModelFromReader(reader) : null;
                    }
                }
            }
        }

        /// <summary>
        /// Get latest synced id by date sync timestamp.
        /// </summary>
        /// <returns></returns>
        public long GetLatestSyncedId()
        {
            WhitelistSourceModel whitelistSourceModel = this.GetLatestSyncModel();
            // 0 is returned only when the table has no rows.
            return (whitelistSourceModel != null ? whitelistSourceModel.Id : 0L);
        }

        /// <summary>
        /// Get total pages count.
        /// </summary>
        /// <param name="limit"></param>
        /// <returns></returns>
        public int GetTotalPages(int limit)
        {
            int total = this.Count();
            // Ceiling division: 25 rows with limit 10 give 2 + 1 = 3 pages, 20 rows give 2, and an
            // empty table gives 0. A limit of 0 throws DivideByZeroException.
            return total / limit + ((total % limit > 0) ? 1 : 0);
        }

        /// <summary>
        /// Get sources by page number.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public ObservableCollection<WhitelistSourceModel> GetPaginate(int page = 1, int limit = 10)
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.WhitelistSourcesConfiguration.FilePath))
            {
                // The offset is (page - 1) * limit, computed as a long so that large page numbers
                // cannot overflow int. For example, page 3 with limit 10 gives OFFSET 20, and page
                // 0 or below is read as page 1. There is no ORDER BY, so rows come in whatever
                // order SQLite returns them.
                using (SQLiteCommand command = new SQLiteCommand(string.Format("SELECT * FROM {0} LIMIT {1} OFFSET {2};", "whitelist_sources", limit, Math.Max(page - 1, 0) * (long)limit), connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        ObservableCollection<WhitelistSourceModel> collection = new ObservableCollection<WhitelistSourceModel>();
                        while (reader.Read())
                        {
                            collection.Add(CreateModelFromReader(reader));
                        }
                        return collection;
                    }
                }
            }
        }

        /// <summary>
        /// Update CurrentTimestamp by source id
        /// </summary>
        /// <param name="sourceId"></param>
        /// <returns></returns>
        public bool UpdateLatestSyncById(long sourceId)
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.WhitelistSourcesConfiguration.FilePath))
            {
                // Sets both columns to SQLite's CURRENT_TIMESTAMP, the current UTC time as text,
                // which GetLatestSyncModel then sorts on. Returns false when no row has sourceId.
                using (SQLiteCommand command = new SQLiteCommand("UPDATE whitelist_sources SET updated_at = CURRENT_TIMESTAMP, latest_sync = CURRENT_TIMESTAMP " + string.Format("WHERE id = {0};", sourceId), connection))
                {
                    return command.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Create and open connection method.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        /// <exception cref="T:Modules.Whitelist.Sources.WhitelistSourcesException"></exception>
        private static SQLiteConnection CreateAndOpenConnection(string filePath)
        {
            // Unlike the migration, this never creates the file; a missing file throws
            // FileDoesNotExist with the path.
            if (!File.Exists(filePath))
            {
                throw new WhitelistSourcesException(WhitelistSourcesException.FileDoesNotExist, filePath);
            }
            SQLiteConnection connection = new SQLiteConnection(string.Format(DataSource, filePath));
            connection.Open();
            // The table check runs on every open, so each repository call costs one extra query.
            using (SQLiteCommand command = new SQLiteCommand(string.Format(SelectNameFromTable, "whitelist_sources"), connection))
            {
                try
                {
                    // A SELECT on sqlite_master succeeds whether or not the table exists, so no
                    // row is what tells of a missing table.
                    if (command.ExecuteScalar() == null)
                    {
                        // The catch below also catches this throw, so callers receive a
                        // TableDoesNotExist whose inner exception is this one. SQLite errors from
                        // the query are wrapped the same way.
                        throw new WhitelistSourcesException(WhitelistSourcesException.TableDoesNotExist, filePath, "whitelist_sources", typeof(WhitelistSourcesRepository).ToString());
                    }
                }
                catch (Exception exception)
                {
                    // The opened connection is disposed before the exception leaves.
                    connection.Dispose();
                    throw new WhitelistSourcesException(WhitelistSourcesException.TableDoesNotExist, filePath, "whitelist_sources", typeof(WhitelistSourcesRepository).ToString(), exception);
                }
                // Returned open; the caller owns the connection and disposes it through using.
                return connection;
            }
        }

        /// <summary>
        /// CreateModelFromReader method.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private static WhitelistSourceModel CreateModelFromReader(IDataRecord reader)
        {
            // Columns are read by name, so the column order of SELECT * does not matter. A NULL
            // column arrives as DBNull, whose ToString is empty, so a row that was never synced
            // gets LatestSync "". long.Parse and bool.Parse throw FormatException on text they
            // cannot read, and bool.Parse accepts only True or False in any letter case.
            return new WhitelistSourceModel(
                long.Parse(reader["id"].ToString()), 
                reader["source_name"].ToString(), 
                reader["source_value"].ToString(), 
                reader["description"].ToString(), 
                reader["whitelist_group"].ToString(), 
                reader["source_type"].ToString(), 
                reader["tags"].ToString(), 
                bool.Parse(reader["enabled"].ToString()), 
                reader["latest_sync"].ToString(), 
                reader["created_at"].ToString(), 
                reader["updated_at"].ToString());
        }
    }
}

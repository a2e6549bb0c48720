/*
 * Reads and writes rows of blacklist_sources in the shared database file. Every call opens a new
 * connection and throws BlacklistSourcesModelException when the file is missing, so the migration
 * must have run first. Writes go through Execute, which reports whether any row changed. Reads go
 * through Query, which maps each row with CreateModelFromReader. All values are bound as
 * parameters.
 */
using Modules.Sources.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;

namespace Modules.Sources
{
    /// <summary>
    /// BlacklistSources repository class, over the blacklist_sources table of the shared database.
    /// </summary>
    [ComVisible(true)]
    public class BlacklistSourcesRepository : IBlacklistSourcesRepository
    {
        private const string DataSource = "Data Source={0};Version=3;";
        private const string QueryCreate = @"
        INSERT INTO blacklist_sources (source_name, source_value, description, source_type, enabled)
        VALUES (@name, @value, @description, @type, @enabled);
    ";

        /// <summary>
        /// A null model throws. A duplicate source_name breaks the UNIQUE constraint and throws
        /// from SQLite. On success the same instance is returned with its new Id.
        /// </summary>
        public BlacklistSourceModel Create(BlacklistSourceModel model)
        {
            if (model == null)
            {
                throw new BlacklistSourcesModelException(BlacklistSourcesModelException.ModelIsInvalid);
            }
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.SettingsConfiguration.FilePath))
            {
                using (SQLiteCommand command = new SQLiteCommand(QueryCreate, connection))
                {
                    command.Parameters.AddWithValue("@name", model.Name);
                    command.Parameters.AddWithValue("@value", model.Value);
                    command.Parameters.AddWithValue("@description", model.Description);
                    command.Parameters.AddWithValue("@type", model.SourceType);
                    command.Parameters.AddWithValue("@enabled", model.Enabled);
                    if (command.ExecuteNonQuery() <= 0)
                    {
                        // Null is returned only when the insert reports no affected rows.
                        return null;
                    }
                    // LastInsertRowId belongs to this connection, so it must be read before the
                    // connection is disposed.
                    model.SetCreatedId(connection.LastInsertRowId);
                    return model;
                }
            }
        }

        /// <summary>
        /// Returns null when no row has the id.
        /// </summary>
        public BlacklistSourceModel FindById(long id)
        {
            List<BlacklistSourceModel> list = Query("SELECT * FROM blacklist_sources WHERE id = @id;", ("@id", id));
            return list.Count > 0 ? list[0] : null;
        }

        public int Count()
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.SettingsConfiguration.FilePath))
            {
                using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM blacklist_sources;", connection))
                {
                    // COUNT(*) comes back as a 64-bit value and is narrowed to int.
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        public bool Update(BlacklistSourceModel model)
        {
            if (model == null)
            {
                throw new BlacklistSourcesModelException(BlacklistSourcesModelException.ModelIsInvalid);
            }
            // Null text fields are stored as empty strings, and latest_sync is left untouched. An
            // unsaved model has Id 0, matches no row, and gets false.
            return Execute(
                "UPDATE blacklist_sources SET source_name = @name, source_value = @value, description = @description, source_type = @type, enabled = @enabled WHERE id = @id;",
                ("@name", model.Name ?? string.Empty),
                ("@value", model.Value ?? string.Empty),
                ("@description", model.Description ?? string.Empty),
                ("@type", model.SourceType ?? string.Empty),
                ("@enabled", model.Enabled),
                ("@id", model.Id));
        }

        public bool UpdateLatestSync(BlacklistSourceModel model)
        {
            if (model == null)
            {
                throw new BlacklistSourcesModelException(BlacklistSourcesModelException.ModelIsInvalid);
            }
            // A null LatestSync is written as an empty string; GetLatestSyncModel ignores both
            // NULL and empty values.
            return Execute(
                "UPDATE blacklist_sources SET latest_sync = @latestSync WHERE id = @id;",
                ("@latestSync", model.LatestSync ?? string.Empty),
                ("@id", model.Id));
        }

        public bool Delete(long id)
        {
            return Execute("DELETE FROM blacklist_sources WHERE id = @id;", ("@id", id));
        }

        public ObservableCollection<BlacklistSourceModel> GetAll(int limit)
        {
            // A negative limit means no upper bound in SQLite, so GetAll(-1) returns every row.
            return new ObservableCollection<BlacklistSourceModel>(Query("SELECT * FROM blacklist_sources LIMIT @limit;", ("@limit", limit)));
        }

        public List<BlacklistSourceModel> GetActive(int limit)
        {
            return Query("SELECT * FROM blacklist_sources WHERE enabled = 1 LIMIT @limit;", ("@limit", limit));
        }

        public List<BlacklistSourceModel> GetInactive(int limit)
        {
            return Query("SELECT * FROM blacklist_sources WHERE enabled = 0 LIMIT @limit;", ("@limit", limit));
        }

        public List<BlacklistSourceModel> GetByType(int limit, string type)
        {
            return Query("SELECT * FROM blacklist_sources WHERE source_type = @type LIMIT @limit;", ("@type", type ?? string.Empty), ("@limit", limit));
        }

        /// <summary>
        /// The source synced most recently; null when no source has been synced.
        /// </summary>
        public BlacklistSourceModel GetLatestSyncModel()
        {
            // ORDER BY compares the stored text, so the newest source comes first only when the
            // sync format sorts like time.
            List<BlacklistSourceModel> list = Query("SELECT * FROM blacklist_sources WHERE latest_sync IS NOT NULL AND latest_sync <> '' ORDER BY latest_sync DESC LIMIT 1;");
            return list.Count > 0 ? list[0] : null;
        }

        public long GetLatestSyncedId()
        {
            // Returns 0 when no source has a sync date.
            return GetLatestSyncModel()?.Id ?? 0L;
        }

        public int GetTotalPages(int limit)
        {
            int total = Count();
            // Rounds up. For example, 25 rows with limit 10 give 2 + 1 = 3 pages, and 20 rows give
            // 2. A limit of 0 throws DivideByZeroException.
            return total / limit + ((total % limit > 0) ? 1 : 0);
        }

        public ObservableCollection<BlacklistSourceModel> GetPaginate(int page = 1, int limit = 10)
        {
            // Pages are 1-based, and any page below 1 is treated as page 1. Page 3 with limit 10
            // gives offset 20. The offset is computed as long so large values do not overflow int.
            return new ObservableCollection<BlacklistSourceModel>(
                Query("SELECT * FROM blacklist_sources LIMIT @limit OFFSET @offset;", ("@limit", limit), ("@offset", Math.Max(page - 1, 0) * (long)limit)));
        }

        /// <summary>
        /// Returns true when at least one row was changed; an id that matches nothing gives false.
        /// </summary>
        private static bool Execute(string query, params (string Name, object Value)[] parameters)
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.SettingsConfiguration.FilePath))
            {
                using (SQLiteCommand command = new SQLiteCommand(query, connection))
                {
                    foreach (var parameter in parameters)
                    {
                        command.Parameters.AddWithValue(parameter.Name, parameter.Value);
                    }
                    return command.ExecuteNonQuery() > 0;
                }
            }
        }

        private static List<BlacklistSourceModel> Query(string query, params (string Name, object Value)[] parameters)
        {
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.SettingsConfiguration.FilePath))
            {
                using (SQLiteCommand command = new SQLiteCommand(query, connection))
                {
                    foreach (var parameter in parameters)
                    {
                        command.Parameters.AddWithValue(parameter.Name, parameter.Value);
                    }
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        List<BlacklistSourceModel> list = new List<BlacklistSourceModel>();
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
        /// Opens the shared database; a missing file throws instead of being created.
        /// </summary>
        private static SQLiteConnection CreateAndOpenConnection(string filePath)
        {
            // Unlike the migration, this never creates the file.
            if (!File.Exists(filePath))
            {
                throw new BlacklistSourcesModelException(BlacklistSourcesModelException.FileDoesNotExist, filePath);
            }
            SQLiteConnection connection = new SQLiteConnection(string.Format(DataSource, filePath));
            connection.Open();
            return connection;
        }

        /// <summary>
        /// NULL columns read back as empty strings through DBNull.ToString, so a never-synced
        /// source has LatestSync "". The enabled column must read back as text that bool.Parse
        /// accepts, such as True or False.
        /// </summary>
        private static BlacklistSourceModel CreateModelFromReader(IDataRecord reader)
        {
            return new BlacklistSourceModel(
                long.Parse(reader["id"].ToString()),
                reader["source_name"].ToString(),
                reader["source_value"].ToString(),
                reader["description"].ToString(),
                reader["source_type"].ToString(),
                bool.Parse(reader["enabled"].ToString()),
                reader["latest_sync"].ToString(),
                reader["created_at"].ToString(),
                reader["updated_at"].ToString());
        }
    }
}

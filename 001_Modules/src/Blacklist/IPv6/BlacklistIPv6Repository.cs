using System.Collections.Generic;
using System.Data;
using System;
using System.Linq;
using Modules.Blacklist.Interfaces;
using System.Collections.ObjectModel;
using Modules.Sources;
using Modules.Helpers;
using System.Data.SQLite;
using System.IO;

namespace Modules.Blacklist.IPv6
{

    /// <summary>
    /// Blacklist IPv6 Repository
    /// </summary>
    public class BlacklistIPv6Repository: IBlacklistIPv6Repository
    {
        /// <summary>
        /// Data source sqlite 3.
        /// </summary>
        private const string DataSource = "Data Source={0};Version=3;";
        /// <summary>
        /// Single-row insert for Create; it leaves latest_sync unset, unlike the bulk path.
        /// </summary>
        private const string QueryCreate = @"
        INSERT INTO blacklist_ipv6 (ip_address, blacklist_source_id, enabled) 
        VALUES (@ip_address, @blacklist_source_id, @enabled);
    ";

        /// <summary>
        /// Placeholder {0} is filled with the table name by string.Format; the name goes into the
        /// SQL text itself, not into a parameter.
        /// </summary>
        private const string SelectNameFromTable = @"
        SELECT name 
        FROM sqlite_master 
        WHERE type='table' AND name='{0}';
    ";

        /// <summary>
        /// Retrieves a collection of blacklist sources and their associated statistics.
        /// </summary>
        /// <returns>
        /// An <see cref="ObservableCollection{Dictionary{long, Dictionary{string, string}}}"/> containing blacklist source statistics. 
        /// Each item in the collection is a dictionary where:
        /// - The key is the blacklist source ID <see cref="System.Int64"/>.
        /// - The value is another dictionary containing statistics for that blacklist source, such as:
        ///   - The total number of entries in that blacklist source, identified by "total".<see cref="System.String"/>
        ///   - The latest synchronization timestamp, identified by "latest_sync".<see cref="System.String"/>
        /// </returns>
        public ObservableCollection<Dictionary<long, Dictionary<string, string>>> GetBlacklistSourcesStats()
        {
            // Read database
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand(@"SELECT b.blacklist_source_id, COUNT(*) as total, s.latest_sync FROM blacklist_ipv6 b JOIN blacklist_sources s ON b.blacklist_source_id = s.id GROUP BY b.blacklist_source_id ORDER BY s.latest_sync DESC", connection);
            using SQLiteDataReader reader = command.ExecuteReader();
            // Each source becomes its own one-entry dictionary keyed by source ID, so the list
            // keeps the query's order of newest latest_sync first.
            ObservableCollection<Dictionary<long, Dictionary<string, string>>> observableCollection = new ObservableCollection<Dictionary<long, Dictionary<string, string>>>();
            // One sources repository serves every row instead of being created per row.
            var blacklistSourcesRepository = new BlacklistSourcesRepository();
            while (reader.Read())
            {
                // The ID is read through ToString and parsed, so any column value that does not
                // print as an integer throws FormatException.
                long blacklistSourceId = long.Parse(reader["blacklist_source_id"].ToString());
                // Each row looks up the source again, and the "latest_sync" reported below comes
                // from this lookup rather than from the joined column.
                var blacklistSource = blacklistSourcesRepository.FindById(blacklistSourceId);

                // in case blacklist source was deleted but the blacklist still exist
                if (blacklistSource != null)
                {
                    // COUNT(*) of one group is parsed as int, so a group above int.MaxValue rows
                    // would throw.
                    int total = int.Parse(reader["total"].ToString());

                    // The value is always built with exactly the "total" and "latest_sync" keys,
                    // which callers can index directly.
                    observableCollection.Add(new Dictionary<long, Dictionary<string, string>>()
                    {
                        {

                            blacklistSource.Id, new Dictionary<string, string>()
                            {
                                { "total", total.ToString() },
                                { "latest_sync", blacklistSource.LatestSync }
                            }
                        }
                    });
                }
            }
            // When the table is empty or every source is missing, the collection comes back empty,
            // never null.
            return observableCollection;
        }

        /// <summary>
        /// Create a new IPv6 address.
        /// </summary>
        /// <returns>Return the created model</returns>
        /// <param name="model">BlacklistIPv6 Model.</param>
        public BlacklistIPv6Model Create(BlacklistIPv6Model model)
        {
            // Null is rejected here with its own message before ValidateModel runs.
            if (model == null)
            {
                throw new BlacklistIPv6Exception("Model is null");
            }

            // The address and the source ID are checked before any connection is opened, so
            // invalid input never reaches the database.
            ValidateModel(model);
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand(QueryCreate, connection);
            // All values go in as parameters, so the address text is never spliced into the SQL.
            command.Parameters.AddWithValue("@ip_address", model.IpAddress);
            command.Parameters.AddWithValue("@blacklist_source_id", model.BlacklistSourceId);
            command.Parameters.AddWithValue("@enabled", model.Enabled);
            try
            {
                // Any failure during the insert, such as a constraint violation, is reported only
                // as a generic BlacklistIPv6Exception and the cause is dropped.
                command.ExecuteNonQuery();
                // LastInsertRowId belongs to this connection, so it must be read on the same
                // connection right after the insert.
                model.SetCreatedId(connection.LastInsertRowId);
            }
            catch (Exception)
            {
                throw new BlacklistIPv6Exception("Failed to create model.");
            }

            // The same instance is returned, now holding the new row ID.
            return model;
        }

        /// <summary>
        /// Creates a bulk of blacklist entries and associates them with a given blacklist source. 
        /// The method validates each IP address and blacklist source ID before performing the insertion, 
        /// ensuring that the data is consistent with the expected format and the relationship between 
        /// the IPs and their blacklist source is correct.
        /// </summary>
        /// <param name="ips">
        /// An array of strings where each string represents an IPv6 address in the format of a valid IPv6 address. 
        /// The method checks that each IP address adheres to the standard IPv6 format.
        /// </param>
        /// <param name="blacklistSourceId">
        /// The ID of the blacklist source that will be associated with the provided list of IP addresses. 
        /// It must be a valid blacklist source ID that exists in the database. The method checks that the 
        /// source ID is valid before performing the insertions.
        /// </param>
        /// <returns>
        /// The total number of IP addresses that have been successfully inserted into the database. 
        /// Comment lines starting with '#' are skipped and not counted.
        /// </returns>
        public int BulkCreate(string[] ips, long blacklistSourceId)
        {
            // Counts only the lines actually sent to the database; comment lines are excluded.
            int total = 0;
            // The source must exist before anything is parsed or written.
            if (!ValidateBlacklistSourceId(blacklistSourceId))
            {
                throw new BlacklistIPv6Exception("Invalid blacklist source ID.");
            }

            // The whole array is checked before the first write, so one bad address rejects the
            // batch and nothing is inserted.
            if (ips.Any(ip => !ValidateIPv6Address(ip)))
            {
                // The array is scanned a second time only to list every offending entry in the
                // message.
                var invalidIps = ips.Where(ip => !ValidateIPv6Address(ip)).ToList();
                // No separator follows "Invalid IP address.", so the first bad entry is joined
                // straight onto it.
                throw new BlacklistIPv6Exception("Invalid IP address." + string.Join(", ", invalidIps));
            }

            // The source is fetched again here to read its latest sync time.
            var blacklistSourcesRepository = new BlacklistSourcesRepository();
            var blacklistSourceModel = blacklistSourcesRepository.FindById(blacklistSourceId);
            // The null-conditional leaves latestSync null if the source has vanished since
            // validation, which then fails the check below.
            string latestSync = blacklistSourceModel?.LatestSync;

            // A missing or empty sync time on the source aborts the bulk insert before any
            // connection is opened.
            if (latestSync != null && latestSync.Length > 0)
            {
                try
                {
                    // DateTime.Parse uses the current culture, so the stored text must be readable
                    // in that culture.
                    var parsedLatestSync = DateTime.Parse(latestSync);
                    // Every row gets the same sync text in a fixed year-month-day
                    // hours:minutes:seconds form, so rows from one run share one comparable value.
                    latestSync = parsedLatestSync.ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch (Exception ex)
                {
                    // The parser's message and the raw value are both kept to show what could not
                    // be read.
                    throw new BlacklistIPv6Exception("Failed to parse latest sync. " + ex.Message + " latestSync: " + latestSync);
                }
            }
            else
            {
                // Any null or zero-length sync text ends up here.
                throw new BlacklistIPv6Exception("Invalid latest sync.");
            }

            // Connection, transaction and command are all disposed when this block exits; if
            // Commit was not reached, the transaction is rolled back on disposal.
            try
            {
                using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
                using SQLiteTransaction transaction = connection.BeginTransaction();
                using SQLiteCommand command = new SQLiteCommand(connection);

                // REPLACE works like INSERT, but on a uniqueness conflict SQLite deletes the old
                // row and inserts a new one, so a repeated address gets a new row ID and the new
                // source and sync time.
                command.CommandText = @"
                REPLACE into blacklist_ipv6 (ip_address, blacklist_source_id, enabled, latest_sync)
                values (@ip_address, @blacklist_source_id, 1, @latest_sync)
            ";

                // Source ID and sync time are the same for every row, so they are bound once
                // outside the loop.
                command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
                command.Parameters.AddWithValue("@latest_sync", latestSync);

                // Only the address parameter changes per row; reusing one command avoids
                // rebuilding it for every entry.
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@ip_address";
                command.Parameters.Add(parameter);

                // All rows run inside one transaction, which makes a large batch much faster and
                // lets it roll back as a unit on failure.
                foreach (string ip in ips)
                {
                    // Comment lines passed validation only because of their leading '#'; here they
                    // are skipped. The check runs before trimming, so a line with spaces before
                    // '#' is not skipped here.
                    if (!ip.StartsWith("#"))
                    {
                        // The trimmed value is stored, although the untrimmed text was the one
                        // validated.
                        parameter.Value = ip.Trim();
                        // Each REPLACE is counted, even when it overwrote an existing row instead
                        // of adding one.
                        command.ExecuteNonQuery();
                        total++;
                    }
                }

                // Rows become visible to other connections only after this commit.
                transaction.Commit();
            }
            catch (Exception ex)
            {
                // Any failure inside the transaction, including a failed commit, is wrapped here
                // with the original message appended.
                throw new BlacklistIPv6Exception("Failed to bulk insert. " + ex.Message);
            }

            // Example: five lines of which two start with '#' return 3.
            return total;
        }

        /// <summary>
        /// Find by Id.
        /// </summary>
        /// <param name="id">Model Id</param>
        /// <returns>Return model</returns>
        public BlacklistIPv6Model FindById(long id)
        {
            // Every lookup opens and closes its own connection.
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath))
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM blacklist_ipv6 WHERE id = @id", connection))
            {
                command.Parameters.AddWithValue("@id", id);
                using SQLiteDataReader reader = command.ExecuteReader();
                // Null means no row has this ID; only the first row is read.
                return !reader.Read() ? null : CreateModelFromReader(reader);
            }
        }

        /// <summary>
        /// Gets the most recently updated BlacklistIPv6Model from the database.
        /// </summary>
        /// <returns>
        /// A <see cref="BlacklistIPv6Model"/> representing the most recently updated entry in the database,
        /// or <c>null</c> if no records are found.
        /// </returns>
        /// <remarks>
        /// This method queries the database for the most recently updated entry in the "blacklist_ipv6" table,
        /// and creates a BlacklistIPv6Model object from the data retrieved from the database.
        /// If no records are found, it returns null.
        /// </remarks>
        public BlacklistIPv6Model GetRecentUpdatedModel()
        {
            // Read database
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand("SELECT * FROM blacklist_ipv6 ORDER BY updated_at DESC LIMIT 1", connection);
            using SQLiteDataReader reader = command.ExecuteReader();
            // Null when the table is empty; ties on updated_at return whichever row SQLite yields
            // first.
            return !reader.Read() ? null : CreateModelFromReader(reader);
        }

        /// <summary>
        /// Gets the most recently updated BlacklistIPv6Model from the database for a particular blacklist source.
        /// </summary>
        /// <param name="sourceId">The ID of the blacklist source.</param>
        /// <returns>
        /// A <see cref="BlacklistIPv6Model"/> representing the most recently updated entry in the database for the given blacklist source,
        /// or <c>null</c> if no records are found.
        /// </returns>
        /// <remarks>
        /// This method queries the database for the most recently updated entry in the "blacklist_ipv6" table
        /// that belongs to the specified blacklist source, and creates a BlacklistIPv6Model object from the data retrieved from the database.
        /// If no records are found, it returns null.
        /// </remarks>
        public BlacklistIPv6Model GetRecentUpdatedModelBySource(long sourceId)
        {
            // The source must exist; otherwise an exception is thrown rather than null returned.
            if (!ValidateBlacklistSourceId(sourceId))
            {
                throw new BlacklistIPv6Exception("Invalid blacklist source ID.");
            }
            // Read database
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand("SELECT * FROM blacklist_ipv6 WHERE blacklist_source_id = @source_id ORDER BY updated_at DESC LIMIT 1", connection);
            // The ID is bound as a parameter and never formatted into the SQL text.
            command.Parameters.AddWithValue("@source_id", sourceId);
            using SQLiteDataReader reader = command.ExecuteReader();
            // Null when the source exists but has no rows.
            return !reader.Read() ? null : CreateModelFromReader(reader);
        }

        /// <summary>
        /// Gets the most recently updated BlacklistIPv6Model from the database that matches any whitelisted IP address.
        /// </summary>
        /// <returns>
        /// A <see cref="BlacklistIPv6Model"/> representing the most recently updated entry in the blacklist that is also present in the whitelist,
        /// or <c>null</c> if no matches are found.
        /// </returns>
        /// <remarks>
        /// This method queries the database for the most recently updated entry in the "blacklist_ipv6" table
        /// where the IP address is also present in the "whitelist_ipv6" table,
        /// and creates a BlacklistIPv6Model object from the data retrieved from the database.
        /// If no records are found, it returns null.
        /// </remarks>
        public BlacklistIPv6Model GetAllRecentMatchedWhitelist()
        {
            // Read database
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand(@"
            SELECT * 
            FROM blacklist_ipv6 
            WHERE ip_address IN (SELECT ip_address FROM whitelist_ipv6)
            ORDER BY updated_at DESC LIMIT 1
        ", connection);
            using SQLiteDataReader reader = command.ExecuteReader();
            // Any blacklist row whose address appears anywhere in whitelist_ipv6 counts as a
            // match.
            return !reader.Read() ? null : CreateModelFromReader(reader);
        }

        /// <summary>
        /// Gets the most recently updated BlacklistIPv6Model from the database that matches any whitelisted IP address, 
        /// scoped by a specific blacklist source.
        /// </summary>
        /// <param name="sourceId">
        /// The ID of the blacklist source, used to filter the results to only those that belong to the specified source.
        /// </param>
        /// <returns>
        /// A <see cref="BlacklistIPv6Model"/> representing the most recently updated entry in the blacklist from the specified source 
        /// that is also present in the whitelist, or <c>null</c> if no matches are found.
        /// </returns>
        /// <remarks>
        /// This method queries the database for the most recently updated entry in the "blacklist_ipv6" table
        /// where the IP address is present in both the blacklist from the specified source and the "whitelist_ipv6" table.
        /// If no records are found, it returns null.
        /// </remarks>
        public BlacklistIPv6Model GetRecentMatchedWhitelist(long sourceId)
        {
            // An unknown source throws, so null always means "no match" and never "no source".
            if (!ValidateBlacklistSourceId(sourceId))
            {
                throw new BlacklistIPv6Exception("Invalid blacklist source ID.");
            }

            // Read database
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand(@"
            SELECT * 
            FROM blacklist_ipv6 
            WHERE ip_address IN (SELECT ip_address FROM whitelist_ipv6 WHERE blacklist_source_id = @source_id)
            ORDER BY updated_at DESC LIMIT 1
        ", connection);
            // This ID filters the whitelist_ipv6 subquery, so whitelist_ipv6 must have a
            // blacklist_source_id column; the outer blacklist rows are not filtered by source.
            command.Parameters.AddWithValue("@source_id", sourceId);
            using SQLiteDataReader reader = command.ExecuteReader();
            // Only the most recently updated match is returned, never the full set.
            return !reader.Read() ? null : CreateModelFromReader(reader);
        }

        /// <summary>
        /// Counts the entries of the given blacklist source.
        /// </summary>
        /// <param name="blacklistSourceId">Blacklist Source Id.</param>
        /// <returns>Return total</returns>
        public int Count(long blacklistSourceId)
        {
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM blacklist_ipv6 where blacklist_source_id = @blacklist_source_id", connection);
            // An unknown source ID is not checked here and simply yields 0.
            command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
            // SQLite returns COUNT(*) as a 64-bit value, and Convert.ToInt32 throws
            // OverflowException above int.MaxValue.
            return Convert.ToInt32(command.ExecuteScalar());
        }

        /// <summary>
        /// Count only enabled.
        /// </summary>
        /// <returns>Return total</returns>
        public int CountActive(long blacklistSourceId)
        {
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM blacklist_ipv6 where blacklist_source_id = @blacklist_source_id AND enabled = 1", connection);
            // Only rows with enabled stored as 1 are counted.
            command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
            // Same 64-bit to int narrowing as Count.
            return Convert.ToInt32(command.ExecuteScalar());
        }

        /// <summary>
        /// Return everything.
        /// </summary>
        /// <returns>Return total</returns>
        public int CountAll()
        {
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM blacklist_ipv6 ", connection);
            // Counts every row of every source, enabled or not.
            return Convert.ToInt32(command.ExecuteScalar());
        }

        /// <summary>
        /// Return everything only enabled.
        /// </summary>
        /// <returns>Return total</returns>
        public int CountAllActive()
        {
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM blacklist_ipv6 WHERE enabled = 1", connection);
            // Rows from all sources with enabled = 1.
            return Convert.ToInt32(command.ExecuteScalar());
        }

        /// <summary>
        /// Retrieves the total number of pages based on the count of elements in the source and a specified limit.
        /// </summary>
        /// <param name="limit">
        /// The maximum number of items per page. This value determines how many pages are calculated based on the total count of items in the source.
        /// </param>
        /// <returns>
        /// The total number of pages. This is calculated by dividing the total count of items by the limit, 
        /// and adding one extra page if there are remaining items that don't fit into the last full page.
        /// </returns>
        /// <remarks>
        /// This method computes the number of pages required to display all items, based on the given limit. If there are any remaining items 
        /// beyond the capacity of the last page, an additional page is added.
        /// </remarks>
        public int GetTotalPages(int limit, long blacklistSourceId)
        {
            // The count is taken on its own connection, so rows added between this call and the
            // page fetch can shift the page total.
            var countAll = Count(blacklistSourceId);
            // Ceiling division: 25 rows with a limit of 10 give 2 + 1 = 3 pages, 20 rows give 2,
            // and 0 rows give 0. A limit of 0 throws DivideByZeroException.
            return (countAll / limit) + (countAll % limit > 0 ? 1 : 0);
        }

        /// <summary>
        /// Retrieves the total number of pages of active items based on the count of active elements in the source and a specified limit.
        /// </summary>
        /// <param name="limit">
        /// The maximum number of items per page. This value determines how many pages are calculated based on the total count of active items in the source.
        /// </param>
        /// <returns>
        /// The total number of pages. This is calculated by dividing the total count of active items by the limit, 
        /// and adding one extra page if there are remaining active items that don't fit into the last full page.
        /// </returns>
        /// <remarks>
        /// This method computes the number of pages required to display all active items, based on the given limit. If there are any remaining active items 
        /// beyond the capacity of the last page, an additional page is added.
        /// </remarks>
        public int GetActiveTotalPages(int limit, long blacklistSourceId)
        {
            // Uses the enabled-only count, so the result matches GetActiveByBlacklistSourceId, not
            // GetByBlacklistSourceId.
            var countAll = CountActive(blacklistSourceId);
            // Same ceiling rule: 7 active rows with a limit of 3 give 2 + 1 = 3 pages.
            return (countAll / limit) + (countAll % limit > 0 ? 1 : 0);
        }

        /// <summary>
        /// Retrieves the total number of pages of all items in the table based on a specified limit.
        /// </summary>
        /// <param name="limit">
        /// The maximum number of items per page. This value determines how many pages are calculated based on the total count of items in the table.
        /// </param>
        /// <returns>
        /// The total number of pages. This is calculated by dividing the total count of items by the limit, 
        /// and adding one extra page if there are remaining items that don't fit into the last full page.
        /// </returns>
        /// <remarks>
        /// This method computes the number of pages required to display all items, based on the given limit. If there are any remaining items 
        /// beyond the capacity of the last page, an additional page is added.
        /// </remarks>
        public int GetAllPages(int limit)
        {
            // Counts the whole table, with no source filter.
            var countAll = CountAll();
            // Same ceiling rule: 100 rows with a limit of 50 give exactly 2 pages.
            return (countAll / limit) + (countAll % limit > 0 ? 1 : 0);
        }

        /// <summary>
        /// Counts the number of blacklist entries that match entries in the whitelist.
        /// </summary>
        /// <returns>
        /// The number of entries in the "blacklist_ipv6" table that have an IP address also present in the "whitelist_ipv6" table.
        /// </returns>
        /// <remarks>
        /// This method executes a SQL query to count how many entries in the "blacklist_ipv6" table have IP addresses that are also found in the "whitelist_ipv6" table.
        /// </remarks>
        public int CountAllMatchedWhitelist()
        {
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand(@"
            SELECT COUNT(*) 
            FROM blacklist_ipv6 
            WHERE ip_address IN (SELECT ip_address FROM whitelist_ipv6)
        ", connection);
            // Matches across all sources, on exact text equality of ip_address.
            return Convert.ToInt32(command.ExecuteScalar());
        }

        /// <summary>
        /// Counts the number of blacklist entries from a specific blacklist source that match entries in the whitelist.
        /// </summary>
        /// <param name="sourceId">
        /// The ID of the blacklist source, used to filter the blacklist entries that should be checked.
        /// </param>
        /// <returns>
        /// The number of entries in the "blacklist_ipv6" table that come from the specified blacklist source and have IP addresses also present in the "whitelist_ipv6" table.
        /// </returns>
        /// <remarks>
        /// This method executes a SQL query that counts the number of entries in the "blacklist_ipv6" table from the specified source, 
        /// which also match IP addresses found in the "whitelist_ipv6" table for the same blacklist source.
        /// </remarks>
        public int CountMatchedWhitelist(long sourceId)
        {
            // An unknown source throws instead of returning 0.
            if (!ValidateBlacklistSourceId(sourceId))
            {
                throw new BlacklistIPv6Exception("Invalid blacklist source ID.");
            }

            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand(@"
            SELECT COUNT(*) 
            FROM blacklist_ipv6 
            WHERE ip_address IN (SELECT ip_address FROM whitelist_ipv6 WHERE blacklist_source_id = @source_id)
        ", connection);
            // As in GetRecentMatchedWhitelist, the source filters only the whitelist side of the
            // match.
            command.Parameters.AddWithValue("@source_id", sourceId);
            // Narrowed to int, as in the other counts.
            return Convert.ToInt32(command.ExecuteScalar());
        }

        /// <summary>
        /// Gets a block of BlacklistIpv6Model based on pagination and filter.
        /// </summary>
        /// <param name="page">Page.</param>
        /// <param name="limit">Limit per page.</param>
        /// <returns>Return observable collection with the result</returns>
        public ObservableCollection<BlacklistIPv6Model> GetByBlacklistSourceId(int page, int limit, long blacklistSourceId)
        {
            // Pages are 1-based; page 1 maps to offset 0.
            if (page < 1)
            {
                throw new BlacklistIPv6Exception("Invalid page.");
            }

            // A limit below 1 is rejected, so the offset arithmetic never multiplies by zero or a
            // negative.
            if (limit < 1)
            {
                throw new BlacklistIPv6Exception("Invalid limit.");
            }

            // Only the range is checked here; unlike other methods, the source's existence is not
            // looked up.
            if (blacklistSourceId < 1)
            {
                throw new BlacklistIPv6Exception("Invalid blacklist source ID.");
            }
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand("SELECT * FROM blacklist_ipv6 WHERE blacklist_source_id = @blacklist_source_id LIMIT @limit OFFSET @offset", connection);
            // No ORDER BY is used, so the page contents follow SQLite's scan order, and that order
            // can change as rows are replaced.
            command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
            // Limit and offset are bound as parameters, never concatenated into the SQL.
            command.Parameters.AddWithValue("@limit", limit);
            // Page 3 with a limit of 10 gives offset 20; page * limit can overflow int for very
            // large pages.
            command.Parameters.AddWithValue("@offset", (page - 1) * limit);
            using SQLiteDataReader reader = command.ExecuteReader();
            // Pages past the end come back as an empty collection.
            ObservableCollection<BlacklistIPv6Model> observableCollection = new ObservableCollection<BlacklistIPv6Model>();
            while (reader.Read())
            {
                // Rows are materialized while the reader is open; the connection closes when the
                // method returns.
                observableCollection.Add(CreateModelFromReader(reader));
            }

            // At most limit items are returned.
            return observableCollection;
        }

        /// <summary>
        /// Gets a block of enabled BlacklistIpv6Model based on pagination and filter.
        /// </summary>
        /// <param name="page">Page.</param>
        /// <param name="limit">Limit per page.</param>
        /// <returns>Return observable collection with the result</returns>
        public ObservableCollection<BlacklistIPv6Model> GetActiveByBlacklistSourceId(int page, int limit, long blacklistSourceId)
        {
            // Same 1-based page rule as GetByBlacklistSourceId.
            if (page < 1)
            {
                throw new BlacklistIPv6Exception("Invalid page.");
            }

            // The limit must be at least 1.
            if (limit < 1)
            {
                throw new BlacklistIPv6Exception("Invalid limit.");
            }

            // Only the range is checked; a missing source just yields an empty page.
            if (blacklistSourceId < 1)
            {
                throw new BlacklistIPv6Exception("Invalid blacklist source ID.");
            }
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand("SELECT * FROM blacklist_ipv6 WHERE blacklist_source_id = @blacklist_source_id AND enabled = 1 LIMIT @limit OFFSET @offset", connection);
            // Enabled filtering is done in SQL, so page sizes stay exact.
            command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
            // Pair this with GetActiveTotalPages for consistent paging.
            command.Parameters.AddWithValue("@limit", limit);
            // Page 2 with a limit of 25 gives offset 25.
            command.Parameters.AddWithValue("@offset", (page - 1) * limit);
            using SQLiteDataReader reader = command.ExecuteReader();
            // Empty when no enabled rows fall in range.
            ObservableCollection<BlacklistIPv6Model> observableCollection = new ObservableCollection<BlacklistIPv6Model>();
            // Each row is mapped through CreateModelFromReader.
            while (reader.Read())
            {
                // Rows keep SQLite's unordered scan order, since no ORDER BY is given.
                observableCollection.Add(CreateModelFromReader(reader));
            }

            // The caller receives a new collection each time.
            return observableCollection;
        }

        /// <summary>
        /// Gets a block of enabled BlacklistIpv6Model excluding those that are whitelisted, based on pagination and filter.
        /// </summary>
        /// <param name="page">Page.</param>
        /// <param name="limit">Limit per page.</param>
        /// <param name="blacklistSourceId">Blacklist Source Id.</param>
        /// <returns>Return observable collection with the result</returns>
        public ObservableCollection<BlacklistIPv6Model> GetActiveExcludesWhitelistByBlacklistSourceId(int page, int limit, long blacklistSourceId)
        {
            // Same 1-based page rule.
            if (page < 1)
            {
                throw new BlacklistIPv6Exception("Invalid page.");
            }

            // The limit must be at least 1.
            if (limit < 1)
            {
                throw new BlacklistIPv6Exception("Invalid limit.");
            }

            // Only the range is checked; the source's existence is not looked up.
            if (blacklistSourceId < 1)
            {
                throw new BlacklistIPv6Exception("Invalid blacklist source ID.");
            }
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand("SELECT * FROM blacklist_ipv6 WHERE blacklist_source_id = @blacklist_source_id AND enabled = 1 AND ip_address NOT IN (SELECT ip_address FROM whitelist_ipv6) LIMIT @limit OFFSET @offset", connection);
            // The NOT IN subquery checks the whole whitelist, not just this source; any whitelist
            // row with a NULL ip_address makes NOT IN match nothing.
            command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
            // The whitelist filter runs before LIMIT, so pages stay full.
            command.Parameters.AddWithValue("@limit", limit);
            // Page 4 with a limit of 5 gives offset 15.
            command.Parameters.AddWithValue("@offset", (page - 1) * limit);
            using SQLiteDataReader reader = command.ExecuteReader();
            // There is no matching page-count method for this filter; the active counts include
            // whitelisted rows.
            ObservableCollection<BlacklistIPv6Model> observableCollection = new ObservableCollection<BlacklistIPv6Model>();
            // Reads until the page is exhausted.
            while (reader.Read())
            {
                // Same mapping as the other page methods.
                observableCollection.Add(CreateModelFromReader(reader));
            }

            // Empty if every active row is whitelisted.
            return observableCollection;
        }

        /// <summary>
        /// Updates the specified model.
        /// </summary>
        /// <param name="model">Model.</param>
        /// <returns>Returns `true` if the specified model was successfully updated, `false` otherwise.</returns>
        public bool Update(BlacklistIPv6Model model)
        {
            // Null is rejected before the existence lookup would dereference it.
            if (model == null)
            {
                throw new BlacklistIPv6Exception("Model is null");
            }

            // Existence is checked first, on its own connection, so an unknown ID throws instead
            // of returning false.
            ValidateModelIsExists(model);
            // The new values must be valid too; the source ID may point to a different source than
            // before.
            ValidateModel(model);
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath))
            using (SQLiteCommand command = new SQLiteCommand("UPDATE blacklist_ipv6 SET ip_address = @ip_address, blacklist_source_id = @blacklist_source_id, enabled = @enabled WHERE id = @id", connection))
            {
                // latest_sync is not touched here; UpdateLatestSync handles it.
                command.Parameters.AddWithValue("@ip_address", model.IpAddress);
                // Moving a row between sources is allowed if the target source exists.
                command.Parameters.AddWithValue("@blacklist_source_id", model.BlacklistSourceId);
                // Enabled is written as the model's bool value.
                command.Parameters.AddWithValue("@enabled", model.Enabled);
                // Only the row with this ID is changed.
                command.Parameters.AddWithValue("@id", model.Id);
                // Here an execution error becomes false, whereas Create throws.
                try
                {
                    // False also covers the case where the row was deleted after the existence
                    // check.
                    return command.ExecuteNonQuery() > 0;
                }
                catch (Exception)
                {
                    // The exception details are discarded.
                    return false;
                }
            }
        }

        /// <summary>
        /// Updates the latest_sync field of the specified model in the database to the model's latest sync value.
        /// </summary>
        /// <param name="model">The BlacklistIPv6Model object representing the model to be updated.</param>
        /// <returns>True if the model was successfully updated; otherwise, false.</returns>
        public bool UpdateLatestSync(BlacklistIPv6Model model)
        {
            // No existence or field validation happens here; a missing ID simply returns false.
            if (model == null)
            {
                throw new BlacklistIPv6Exception("Model is null");
            }

            // This writes only latest_sync, leaving every other column as it is.
            using (SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath))
            using (SQLiteCommand command = new SQLiteCommand("UPDATE blacklist_ipv6 SET latest_sync = @latest_sync WHERE id = @id", connection))
            {
                // The model's text is stored as given, without the normalization BulkCreate
                // applies.
                command.Parameters.AddWithValue("@latest_sync", model.LatestSync);
                // Keyed by ID alone.
                command.Parameters.AddWithValue("@id", model.Id);
                // Failures return false rather than throwing.
                try
                {
                    // True only if a row with this ID existed.
                    return command.ExecuteNonQuery() > 0;
                }
                catch (Exception)
                {
                    // The underlying error is dropped.
                    return false;
                }
            }
        }

        /// <summary>
        /// Disables multiple database rows based on a given blacklist source ID.
        /// </summary>
        /// <param name="blacklistSourceId">The ID of the blacklist source to disable.</param>
        /// <returns>
        /// The number of rows disabled; a failed update throws.
        /// </returns>
        public int DisableByBlacklistSourceId(long blacklistSourceId)
        {
            // An unknown source throws; a valid source with no rows returns 0.
            if (!ValidateBlacklistSourceId(blacklistSourceId))
            {
                throw new BlacklistIPv6Exception("Invalid blacklist source ID.");
            }

            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand("UPDATE blacklist_ipv6 SET enabled = 0 WHERE blacklist_source_id = @blacklist_source_id", connection);
            // Rows are disabled, not deleted, so counts that ignore enabled still include them.
            command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
            // A database error throws, so it cannot be taken for "no rows".
            try
            {
                // Returns the number of rows matched, including rows that were already disabled.
                return command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw new BlacklistIPv6Exception("Failed to disable by blacklist source ID.");
            }
        }

        /// <summary>
        /// Delete.
        /// </summary>
        /// <param name="model">Model.</param>
        /// <returns>Returns `true` If the model was successfully deleted, `false` otherwise.</returns>
        public bool Delete(BlacklistIPv6Model model)
        {
            // Null is rejected before the existence check.
            if (model == null)
            {
                throw new BlacklistIPv6Exception("Model is null");
            }

            // An unknown ID throws here instead of returning false.
            ValidateModelIsExists(model);
            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand("DELETE FROM blacklist_ipv6 WHERE id = @id", connection);
            // Deletes by ID only.
            command.Parameters.AddWithValue("@id", model.Id);
            // An execution error is turned into false.
            try
            {
                // False if the row disappeared after the existence check.
                return command.ExecuteNonQuery() > 0;
            }
            catch (Exception)
            {
                // The exception is discarded.
                return false;
            }
        }

        /// <summary>
        /// Deletes multiple database rows based on a given blacklist source ID.
        /// </summary>
        /// <param name="blacklistSourceId">The ID of the blacklist source to delete.</param>
        /// <returns>
        /// The number of rows deleted; a failed deletion throws.
        /// </returns>
        public int DeleteByBlacklistSourceId(long blacklistSourceId)
        {
            // The source must still exist to delete its rows; rows left behind by a removed source
            // cannot be cleared through this method.
            if (!ValidateBlacklistSourceId(blacklistSourceId))
            {
                throw new BlacklistIPv6Exception("Invalid blacklist source ID.");
            }

            using SQLiteConnection connection = CreateAndOpenConnection(Config.BlacklistIPv6Configuration.FilePath);
            using SQLiteCommand command = new SQLiteCommand("DELETE FROM blacklist_ipv6 WHERE blacklist_source_id = @blacklist_source_id", connection);
            // Removes every row of the source, enabled or not.
            command.Parameters.AddWithValue("@blacklist_source_id", blacklistSourceId);
            // Errors throw.
            try
            {
                // The number of rows actually deleted.
                return command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw new BlacklistIPv6Exception("Failed to delete by blacklist source ID.");
            }
        }

        /// <summary>
        /// Validate if model exists.
        /// </summary>
        /// <param name="model">Model.</param>
        private void ValidateModelIsExists(BlacklistIPv6Model model)
        {
            // Costs a separate connection and query on each call.
            if (FindById(model.Id) == null)
            {
                // Thrown by Update and Delete before they touch the row.
                throw new BlacklistIPv6Exception("Model does not exist.");
            }
        }

        /// <summary>
        /// Generates a new model based on the data provided by an IDataRecord instance.
        /// </summary>
        /// <param name="reader">IDataRecord to extract the data from</param>
        /// <returns>Return the newly generated model.</returns>
        private static BlacklistIPv6Model CreateModelFromReader(IDataRecord reader)
        {

            // Every column goes through ToString and Parse, so a NULL id or blacklist_source_id
            // throws, and enabled must print as "True" or "False" for bool.Parse; a NULL
            // latest_sync becomes an empty string.
            return new BlacklistIPv6Model(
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
        /// Validates a BlacklistIPv6Model object by checking its properties against various criteria.
        /// </summary>
        /// <param name="model">
        /// The model to validate — must not be null and must have valid properties for 
        /// IP address and blacklist source ID.
        /// </param>
        /// <returns>
        /// <c>true</c> if the model is valid; otherwise an exception is thrown.
        /// </returns>
        private static bool ValidateModel(BlacklistIPv6Model model)
        {
            // Kept for callers other than Create and Update, which check for null themselves.
            if (model == null)
            {
                throw new BlacklistIPv6Exception("Model cannot be null.");
            }

            // Comment text starting with '#' passes this check as well.
            if (!ValidateIPv6Address(model.IpAddress))
            {
                throw new BlacklistIPv6Exception("Invalid IP address.");
            }

            // Requires a database round trip to the sources store.
            if (!ValidateBlacklistSourceId(model.BlacklistSourceId))
            {
                throw new BlacklistIPv6Exception("Invalid blacklist source ID.");
            }
            // Never returns false; every failure throws.
            return true;
        }

        /// <summary>
        /// Checks whether a given string is a valid IPv6 address.
        /// </summary>
        /// <param name="ipAddress">
        /// A string containing an IPv6 address to be validated.
        /// </param>
        /// <returns>
        /// <c>true</c> if the string is a valid IPv6 address or a comment line; otherwise, <c>false</c>.
        /// </returns>
        private static bool ValidateIPv6Address(string ipAddress)
        {
            // needs to skip comments
            return IpHelper.ValidateIPv6(ipAddress) || ipAddress.StartsWith("#");
        }

        /// <summary>
        /// Validates whether a blacklist source ID exists in the database.
        /// </summary>
        /// <param name="blacklistSourceId">
        /// The ID of the blacklist source to validate.
        /// </param>
        /// <returns>
        /// <c>true</c> if the blacklist source with the given ID exists; otherwise, <c>false</c>.
        /// </returns>
        private static bool ValidateBlacklistSourceId(long blacklistSourceId)
        {
            // A new sources repository is created on every call, so each validation opens its own
            // connection there.
            var blacklistSourcesRepository = new BlacklistSourcesRepository();
            // Existence is the only rule; positive or negative IDs are not range-checked.
            return blacklistSourcesRepository.FindById(blacklistSourceId) != null;
        }

        /// <summary>
        /// Establishing database connection.
        /// </summary>
        /// <param name="filePath">Database file path.</param>
        /// <returns>Return the connection instance.</returns>
        private static SQLiteConnection CreateAndOpenConnection(string filePath)
        {
            // The file is never created here; migration must have run first.
            if (!File.Exists(filePath))
            {
                throw new BlacklistIPv6Exception("File does not exist.");
            }

            SQLiteConnection connection = new SQLiteConnection(string.Format(DataSource, filePath));
            // The caller owns the open connection and must dispose it.
            connection.Open();

            using SQLiteCommand command = new SQLiteCommand(string.Format(SelectNameFromTable, "blacklist_ipv6"), connection);
            // A query that returns no row means no such table.
            try
            {
                if (command.ExecuteScalar() == null)
                {
                    throw new BlacklistIPv6Exception("Table does not exist.");
                }
            }
            catch (Exception)
            {
                // Any execution error is reported as a missing table, after the connection is
                // disposed.
                connection.Dispose();
                throw new BlacklistIPv6Exception("Table does not exist.");
            }

            // Returned still open.
            return connection;
        }
    }
}

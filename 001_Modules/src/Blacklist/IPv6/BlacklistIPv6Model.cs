using Modules.Helpers;
using Modules.Sources;
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Modules.Blacklist.IPv6
{
    [ComVisible(true)]
    public class BlacklistIPv6Model
    {
        private string ip;

        /// <summary>
        /// Constructor for the BlacklistIPv6Model class when creates a new entry in the database.
        /// </summary>
        public BlacklistIPv6Model(string ipAddress, long blacklistSourceId, bool enabled)
        {
            Id = 0;
            IpAddress = ipAddress;
            BlacklistSourceId = blacklistSourceId;
            Enabled = enabled;
            LatestSync = null;
            CreatedAt = null;
            UpdatedAt = null;
            BlacklistSource = null;
        }

        /// <summary>
        /// Constructor for the BlacklistIPv6Model class when all information is known.
        /// </summary>
        public BlacklistIPv6Model(long id, string ipAddress, long blacklistSourceId, bool enabled, string latestSync, string createdAt, string updatedAt)
        {
            Id = id;
            IpAddress = ipAddress;
            BlacklistSourceId = blacklistSourceId;
            Enabled = enabled;
            LatestSync = latestSync;
            CreatedAt = createdAt;
            UpdatedAt = updatedAt;
            BlacklistSource = null;
        }

        public long Id { get; private set; }

        public string IpAddress
        {
            get { return ip; }
            set { ip = value; }
        }

        public long BlacklistSourceId { get; set; }

        public BlacklistSourceModel BlacklistSource { get; set; }

        public bool Enabled { get; set; }

        public string LatestSync { get; private set; }

        public string CreatedAt { get; set; }

        public string UpdatedAt { get; set; }

        /// <summary>
        /// Sets the ID of the created entity.
        /// </summary>
        /// <param name="id">The ID to be set.</param>
        public void SetCreatedId(long id)
        {
            Id = id;
        }

        /// <summary>
        /// Retrieves the timestamp of the last update made to the entry.
        /// </summary>
        /// <returns>The timestamp of the last update.</returns>
        public long GetUpdatedTimestamp()
        {
            // Parses UpdatedAt, UTC when it has no zone, to Unix seconds; empty or null gives 0,
            // and a non-date string throws FormatException.
            return !string.IsNullOrEmpty(UpdatedAt) ? DateTimeOffset.Parse(UpdatedAt, null, DateTimeStyles.AssumeUniversal).ToUnixTimeSeconds() : 0;
        }

        /// <summary>
        /// Gets the formatted updated timestamp.
        /// </summary>
        public string FormattedUpdatedAt => GetFormattedUpdatedAt();

        /// <summary>
        /// Retrieves the formatted updated timestamp.
        /// </summary>
        /// <returns>The formatted updated timestamp.</returns>
        private string GetFormattedUpdatedAt()
        {
            // Treats the stored value as UTC and shows it in local time; "N/A" on empty or
            // unparsable input.
            return DateTimeHelper.FormatDefaultDateTimeFromString(UpdatedAt);
        }
    }
}

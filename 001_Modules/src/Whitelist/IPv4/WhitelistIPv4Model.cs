using Modules.Helpers;
using Modules.Whitelist.Sources;
using System;
using System.Globalization;

namespace Modules.Whitelist.IPv4
{
    public class WhitelistIPv4Model
    {
        /// <summary>
        /// For new rows that are not yet stored. Id stays 0 until SetCreatedId is given the
        /// inserted row ID.
        /// </summary>
        public WhitelistIPv4Model(string ipAddress, long whitelistSourceId, bool enabled)
        {
            Id = 0;
            IpAddress = ipAddress;
            WhitelistSourceId = whitelistSourceId;
            Enabled = enabled;
            LatestSync = null;
            CreatedAt = null;
            UpdatedAt = null;
            WhitelistSource = null;
        }

        /// <summary>
        /// For rows read back from the database. The timestamps stay as the stored strings.
        /// </summary>
        public WhitelistIPv4Model(long id, string ipAddress, long whitelistSourceId, bool enabled, string? latestSync, string? createdAt, string? updatedAt)
        {
            Id = id;
            IpAddress = ipAddress;
            WhitelistSourceId = whitelistSourceId;
            Enabled = enabled;
            LatestSync = latestSync;
            CreatedAt = createdAt;
            UpdatedAt = updatedAt;
            // Neither constructor loads the related source, so WhitelistSource stays null until a
            // caller sets it.
            WhitelistSource = null;
        }

        /// <summary>
        /// Gets the Id
        /// </summary>
        public long Id { get; private set; }

        /// <summary>
        /// Gets or sets the IpAddress
        /// </summary>
        private string ipAddress;
        public string IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        /// <summary>
        /// Gets or sets the Whitelist Source ID
        /// </summary>
        public long WhitelistSourceId { get; set; }

        /// <summary>
        /// Gets or sets the WhitelistSource.
        /// </summary>
        public WhitelistSourceModel? WhitelistSource { get; set; }

        /// <summary>
        /// Gets or sets the Enabled flag
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets the LatestSync
        /// </summary>
        public string? LatestSync { get; private set; }

        /// <summary>
        /// Gets or sets the CreatedAt
        /// </summary>
        public string? CreatedAt { get; set; }

        /// <summary>
        /// Gets or sets the UpdatedAt
        /// </summary>
        public string? UpdatedAt { get; set; }

        /// <summary>
        /// Sets the Id after created new model using a model repository
        /// </summary>
        /// <param name="id">ID to set</param>
        public void SetCreatedId(long id)
        {
            Id = id;
        }

        /// <summary>
        /// Gets the updated timestamp in Unix timestamp.
        /// </summary>
        /// <returns>Updated timestamp</returns>
        public long GetUpdatedTimestamp()
        {
            // Returns 0 when UpdatedAt is null or empty. A non-empty string that DateTimeOffset
            // cannot parse throws FormatException. A string with no offset is read as UTC.
            if (!String.IsNullOrEmpty(UpdatedAt))
            {
                // should transform the updated at date time to timestamp
                return DateTimeOffset.Parse(UpdatedAt, null, DateTimeStyles.AssumeUniversal).ToUnixTimeSeconds();
            }

            return 0;
        }

        /// <summary>
        /// Gets the FormattedUpdatedAt
        /// </summary>
        public string FormattedUpdatedAt
        {
            get
            {
                return GetFormattedUpdatedAt();
            }
        }

        /// <summary>
        /// Gets the formatted updated time
        /// </summary>
        private string GetFormattedUpdatedAt()
        {
            // Recomputed on every read of FormattedUpdatedAt. UpdatedAt may be null here.
            return DateTimeHelper.FormatDefaultDateTimeFromString(UpdatedAt, true, true);
        }
    }
}

using Modules.Helpers;
using Modules.Whitelist.Sources;
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Modules.Whitelist.IPv6
{
    [ComVisible(true)]
    public class WhitelistIPv6Model
    {
        /// <summary>
        /// WhitelistIPv6Model constructor.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="whitelistSourceId"></param>
        /// <param name="enabled"></param>
        public WhitelistIPv6Model(string ipAddress, long whitelistSourceId, bool enabled)
        {
            // Id stays 0 until SetCreatedId gives it the inserted row id.
            Id = 0L;
            IpAddress = ipAddress;
            WhitelistSourceId = whitelistSourceId;
            Enabled = enabled;
            LatestSync = null;
            CreatedAt = null;
            UpdatedAt = null;
            // WhitelistSource is never loaded by these constructors; callers fill it in if needed.
            WhitelistSource = null;
        }

        /// <summary>
        /// WhitelistIPv6Model constructor.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ipAddress"></param>
        /// <param name="whitelistSourceId"></param>
        /// <param name="enabled"></param>
        /// <param name="latestSync"></param>
        /// <param name="createdAt"></param>
        /// <param name="updatedAt"></param>
        public WhitelistIPv6Model(long id, string ipAddress, long whitelistSourceId, bool enabled, string latestSync, string createdAt, string updatedAt)
        {
            Id = id;
            IpAddress = ipAddress;
            WhitelistSourceId = whitelistSourceId;
            Enabled = enabled;
            LatestSync = latestSync;
            CreatedAt = createdAt;
            UpdatedAt = updatedAt;
            // Only WhitelistSourceId comes from the row; the linked model must be loaded
            // separately.
            WhitelistSource = null;
        }

        /// <summary>
        /// Id property.
        /// </summary>
        public long Id { get; private set; }

        /// <summary>
        /// IpAddress property. 
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// WhitelistSourceId property.
        /// </summary>
        public long WhitelistSourceId { get; set; }

        /// <summary>
        /// WhitelistSource property.
        /// </summary>
        public WhitelistSourceModel WhitelistSource { get; set; }

        /// <summary>
        /// Enabled property.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// LatestSync property.
        /// </summary>
        public string LatestSync { get; private set; }

        /// <summary>
        /// CreatedAt property.
        /// </summary>
        public string CreatedAt { get; set; }

        /// <summary>
        /// UpdatedAt property.
        /// </summary>
        public string UpdatedAt { get; set; }

        /// <summary>
        /// Method to set Id after object creation.
        /// </summary>
        /// <param name="id"></param>
        public void SetCreatedId(long id)
        {
            Id = id;
        }

        /// <summary>
        /// Method to get UpdatedAt as unix timestamp in seconds.
        /// </summary>
        /// <returns></returns>
        public long GetUpdatedTimestamp()
        {
            if (!string.IsNullOrEmpty(UpdatedAt))
            {
                // Text without a zone is read as UTC; a value that is not a date throws
                // FormatException.
                return DateTimeOffset.Parse(UpdatedAt, null, DateTimeStyles.AssumeUniversal).ToUnixTimeSeconds();
            }
            // 0 stands for no UpdatedAt, for a model not yet read back from the database.
            return 0;
        }

        /// <summary>
        /// Method to get Formatted UpdatedAt
        /// </summary>
        /// <returns></returns>
        public string FormattedUpdatedAt
        {
            get
            {
                return GetFormattedUpdatedAt();
            }
        }

        /// <summary>
        /// Method to get formatted UpdatedAt.
        /// </summary>
        /// <returns></returns>
        private string GetFormattedUpdatedAt()
        {
            return DateTimeHelper.FormatDefaultDateTimeFromString(UpdatedAt, true, true);
        }
    }
}

/*
 * Holds one blacklisted IPv4 entry as plain values for the IPv4 blacklist repository. It has two
 * constructors: one builds an entry that has not been stored yet, and the other rebuilds an entry
 * from a stored row. Timestamps are kept as the text the store gave. They are turned into Unix
 * seconds or display text only when asked for.
 */
using Modules.Sources;
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using static Modules.Helpers.DateTimeHelper;
using static Modules.Helpers.IpHelper;

namespace Modules.Blacklist.IPv4;

[ComVisible(true)]
public class BlacklistIPv4Model
{
    private string _ipAddress;

    /// <summary>
    /// Builds an entry that is not yet stored. Id stays 0 until SetCreatedId gives it the id the
    /// store assigned, and the sync and timestamp fields stay null.
    /// </summary>
    public BlacklistIPv4Model(
        string ipAddress,
        long blacklistSourceId,
        bool enabled
    )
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
    /// Rebuilds an entry from stored column values. BlacklistSource is left null here as well, so
    /// callers that need the source object must set it themselves.
    /// </summary>
    public BlacklistIPv4Model(
        long id,
        string ipAddress,
        long blacklistSourceId,
        bool enabled,
        string latestSync,
        string createdAt,
        string updatedAt
    )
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

    /// <summary>
    /// Only the constructors and SetCreatedId change Id. An Id of 0 marks an entry that was never
    /// stored.
    /// </summary>
    public long Id { get; private set; }
    public string IpAddress
    {
        get { return _ipAddress; }
        set
        {
            _ipAddress = value;
        }
    }
    public long BlacklistSourceId { get; set; }
    public BlacklistSourceModel BlacklistSource { get; set; }
    public bool Enabled { get; set; }
    /// <summary>
    /// Only the constructors set LatestSync, so it keeps the value the entry was built with.
    /// </summary>
    public string LatestSync { get; private set;  }
    public string CreatedAt { get; set; }
    public string UpdatedAt { get; set; }

    /// <summary>
    /// Called after an insert, so the same instance can then be used for update, delete and lookup
    /// by id.
    /// </summary>
    public void SetCreatedId(long id)
    {
        Id = id;
    }

    public long GetUpdatedTimestamp()
    {
        // An empty or null UpdatedAt gives 0, not an exception; a non-empty value that
        // DateTimeOffset cannot parse still throws FormatException. Text without a zone is UTC.
        return !string.IsNullOrEmpty(UpdatedAt) ? DateTimeOffset.Parse(UpdatedAt, null, DateTimeStyles.AssumeUniversal).ToUnixTimeSeconds() : 0;
    }

    /// <summary>
    /// Computed on every read from the current UpdatedAt, so it follows later changes to that
    /// property.
    /// </summary>
    public string FormattedUpdatedAt
    {
        get
        {
            return GetFormattedUpdatedAt();
        }
    }

    private string GetFormattedUpdatedAt()
    {
        return FormatDefaultDateTimeFromString(this.UpdatedAt, true, true);
    }
}

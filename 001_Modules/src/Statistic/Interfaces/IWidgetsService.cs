/*
 * Declares read-only figures for dashboard widgets. Each figure is either an int count or a string
 * holding a status or recent-update value. The figures are grouped into firewall status, combined
 * blacklist and whitelist totals, IPv4 and IPv6 breakdowns with source counts and last-sync
 * values, and auto-update status. Per-source queries, keyed by a long source id, repeat the same
 * count-and-recent pairing for each list and address family.
 */
using System.Runtime.InteropServices;

namespace Modules.Statistic.Interfaces
{
    [ComVisible(true)]
    public interface IWidgetsService
    {
        string GetFirewallActiveStatus();
        string GetFirewallLastUpdate();
        int GetActiveBlacklistCount();
        string GetRecentUpdatedBlacklist();
        int GetActiveWhitelistCount();
        string GetRecentUpdatedWhitelist();

        /// <summary>
        /// This group and the whitelist group below follow the same shape: a source count, a
        /// last-sync string, then an active count and recent-update string for IPv4 and for IPv6.
        /// </summary>
        int GetBlacklistSourcesCount();
        string GetBlacklistSourcesLastSync();
        int GetActiveIPv4BlacklistCount();
        string GetRecentUpdatedIPv4Blacklist();
        int GetActiveIPv6BlacklistCount();
        string GetRecentUpdatedIPv6Blacklist();

        int GetWhitelistSourcesCount();
        string GetWhitelistSourcesLastSync();
        int GetActiveIPv4WhitelistCount();
        string GetRecentUpdatedIPv4Whitelist();
        int GetActiveIPv6WhitelistCount();
        string GetRecentUpdatedIPv6Whitelist();

        string GetFirewallAutoUpdateStatus();
        string GetFirewallAutoUpdateLastUpdate();

        /// <summary>
        /// The per-source members from here take a long source id and return an int for counts and
        /// a string for recent values.
        /// </summary>
        int GetCountMatchedWhitelistBySource(long sourceId);
        string GetRecentMatchedWhitelistBySource(long sourceId);
        
        // blacklist per source
        int GetCountActiveIPv4BlacklistBySource(long sourceId);
        /// <summary>
        /// Each per-source count has a matching string method for the same source id, so a widget
        /// can show a count with its most recent value.
        /// </summary>
        string GetRecentUpdatedIPv4BlacklistBySource(long sourceId);
        int GetCountActiveIPv6BlacklistBySource(long sourceId);
        string GetRecentUpdatedIPv6BlacklistBySource(long sourceId);
        int GetCountMatchedBlacklistBySource(long sourceId);
        string GetRecentMatchedBlacklistBySource(long sourceId);
        
        // whitelist per source
        int GetCountActiveIPv4WhitelistBySource(long sourceId);
        /// <summary>
        /// Only the blacklist per-source group has matched-list members; the whitelist group stops
        /// at the IPv4 and IPv6 pairs.
        /// </summary>
        string GetRecentUpdatedIPv4WhitelistBySource(long sourceId);
        int GetCountActiveIPv6WhitelistBySource(long sourceId);
        string GetRecentUpdatedIPv6WhitelistBySource(long sourceId);
    }
}

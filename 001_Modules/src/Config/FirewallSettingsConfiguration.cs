/*
 * Holds shared string constants for firewall rules: a default rule name, the netsh module name,
 * option values for direction and protocol, status words, and setting names.
 */
using System.Runtime.InteropServices;

namespace Config
{
    [ComVisible(true)]
    public static class FirewallSettingsConfiguration
    {
        public const string DefaultRuleName = "SELRARIA IP-Blacklist";
        /// <summary>
        /// "advfirewall" is the netsh context for Windows Firewall with Advanced Security, as in
        /// "netsh advfirewall firewall".
        /// </summary>
        public const string NetshFirewallModuleName = "advfirewall";
        public const string RuleDirectionIn = "IN";
        public const string RuleDirectionOut = "OUT";
        public const string RuleDirectionAll = "ALL";

        public const string RuleProtoTcp = "TCP";
        public const string RuleProtoUdp = "UDP";
        /// <summary>
        /// RuleProtoAll and RuleDirectionAll share the value "ALL", so a bare string cannot show
        /// which group it came from.
        /// </summary>
        public const string RuleProtoAll = "ALL";

        
        public const string FirewallStatusActive = "active";
        public const string FirewallStatusInactive = "inactive";

        /// <summary>
        /// From here on the values are snake_case names rather than option values. They fit the
        /// string name parameters that ISettingsRepository takes.
        /// </summary>
        public const string RuleName = "rule_name";
        public const string RuleDirection = "rule_direction";
        public const string RuleProtocol = "rule_protocol";
        public const string RuleAutoModeEnable = "rule_auto_mode_enable";
        public const string RuleAutoModelInterval = "rule_auto_mode_interval";
        public const string RuleEnabled = "rule_enabled";

        public const string RuleUpdatedAt = "rule_updated_at";

        public const string FirewallStatus = "firewall_status";
        public const string FirewallLastUpdate = "firewall_last_update";
    }
}

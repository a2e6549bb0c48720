/*
 * Declares the create, update, delete and read operations for the firewall settings model, along
 * with string accessors for firewall status and last update.
 */
using System;
using System.Runtime.InteropServices;

namespace Modules.Settings.Interfaces
{
    [ComVisible(true)]
    public interface IFirewallSettingsService
    {
        FirewallSettingsModel CreateSettings(FirewallSettingsModel model);
        FirewallSettingsModel UpdateSettings(FirewallSettingsModel model);
        FirewallSettingsModel DeleteSettings(FirewallSettingsModel model);
        FirewallSettingsModel GetFirewallSettings();
        /// <summary>
        /// Both setters, and UpdateFirewallLastUpdateNow, return a string rather than the settings
        /// model.
        /// </summary>
        String UpdateFirewallStatus(string status);
        String UpdateFirewallLastUpdate(string lastUpdate);
        String UpdateFirewallLastUpdateNow();
        string GetFirewallStatus();
        string GetFirewallLastUpdate();
    }
}

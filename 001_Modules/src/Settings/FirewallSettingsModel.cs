using System.Runtime.InteropServices;

namespace Modules.Settings
{
    /// <summary>
    /// The stored firewall settings that IFirewallSettingsService reads and writes.
    /// </summary>
    [ComVisible(true)]
    public class FirewallSettingsModel
    {
    }
}

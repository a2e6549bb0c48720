/*
 * Declares whitelist imports from in-memory string lines for IPv4, IPv6 or either, each filed
 * under one source id and returning an int.
 */
using System.Runtime.InteropServices;

namespace Modules.Whitelist.Interfaces
{
    [ComVisible(true)]
    public interface IWhitelistImportService
    {
        int ImportIPv4FromStrings(string[] lines, long sourceId);
        int ImportIPv6FromStrings(string[] lines, long sourceId);
        int ImportAnyFromStrings(string[] lines, long sourceId);
    }
}

/*
 * Deletes the firewall rules this program names, one per direction and protocol, by starting
 * cmd.exe to run netsh once for each. RemoveAllRules goes through all six direction/protocol
 * pairs. RemoveRules checks each pair against the public constants, GenerateRemoveRuleCommand
 * builds the cmd argument string around the name from GenerateRuleName, and a hidden process runs
 * it.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;

namespace DenyListRemoveCommand;

public class FirewallRemoveCommand
{
    /// <summary>
    /// Base of every rule name: each targeted rule is this text, a space, the direction, a space
    /// and the protocol.
    /// </summary>
    private const string DefaultRuleName = "SELRARIA IP-Blacklist";
    private const string NetshFirewallModuleName = "advfirewall";
    public const string NetshRuleDirectionIn = "IN";
    public const string NetshRuleDirectionOut = "OUT";

    public const string NetshRuleProtoTcp = "TCP";
    public const string NetshRuleProtoUdp = "UDP";
    public const string NetshRuleProtoAll = "ALL";

    // logger
    private readonly Serilog.ILogger _logger;

    public FirewallRemoveCommand(Serilog.ILogger logger)
    {
    }

    static bool IsAdministrator()
    {
        var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    private static string GenerateRemoveRuleCommand(string ruleDirection, string ruleProtocol)
    {
        var ruleName = GenerateRuleName(ruleDirection, ruleProtocol);

        // /C makes cmd run the one command and exit; for IN and TCP the delete targets the name
        // that is the base name followed by " IN TCP".
        return $"/C C:\\Windows\\System32\\netsh.exe {NetshFirewallModuleName} firewall delete rule name=\"{ruleName}\"";
    }

    /// <summary>
    /// ルール名が重複しないようにルール方向/プロトコルを名前に含める
    /// </summary>
    private static string GenerateRuleName(string ruleDirection, string ruleProtocol)
    {
        return $"{DefaultRuleName} {ruleDirection} {ruleProtocol}";
    }

    /// <summary>
    /// Six separate cmd processes are started, IN pairs first, each followed by a 100 ms pause.
    /// </summary>
    public static void RemoveAllRules()
    {
        RemoveRules(NetshRuleDirectionIn, NetshRuleProtoTcp);
        RemoveRules(NetshRuleDirectionIn, NetshRuleProtoUdp);
        RemoveRules(NetshRuleDirectionIn, NetshRuleProtoAll);
        RemoveRules(NetshRuleDirectionOut, NetshRuleProtoTcp);
        RemoveRules(NetshRuleDirectionOut, NetshRuleProtoUdp);
        RemoveRules(NetshRuleDirectionOut, NetshRuleProtoAll);
    }

    private static void RemoveRules(string ruleDirection, string ruleProtocol)
    {
        // Only the constant values reach the command line; any other direction or protocol throws
        // ArgumentException before a process is created.
        if (ruleDirection != NetshRuleDirectionIn && ruleDirection != NetshRuleDirectionOut)
        {
            throw new ArgumentException("Invalid ruleDirection");
        }

        if (ruleProtocol != NetshRuleProtoTcp && ruleProtocol != NetshRuleProtoUdp && ruleProtocol != NetshRuleProtoAll)
        {
            throw new ArgumentException("Invalid ruleProtocol");
        }

        var p = new Process();
        var psInfo = new ProcessStartInfo
        {
            WindowStyle = ProcessWindowStyle.Hidden,
            FileName = "cmd.exe",
            Arguments = GenerateRemoveRuleCommand(ruleDirection, ruleProtocol)
        };

        p.StartInfo = psInfo;
        p.Start();
        // The started process is neither awaited nor checked for its exit code; this thread only
        // pauses 100 ms before returning.
        System.Threading.Thread.Sleep(100);
    }
}

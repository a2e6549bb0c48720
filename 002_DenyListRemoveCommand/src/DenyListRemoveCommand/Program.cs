/*
 * Entry point that makes sure it runs as administrator and then deletes the firewall rules. Main
 * sets up the Serilog file logger first so the elevation steps are logged. When not admin, it
 * relaunches itself through the runas verb, then calls FirewallRemoveCommand.RemoveAllRules.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace DenyListRemoveCommand;

internal static class Program
{
    private const string LogFileName = "selraria_fw_remove__.log";
    /// <summary>
    /// Checked once, when the class is first used.
    /// </summary>
    private static bool IsAdmin { get; } = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(
        WindowsBuiltInRole.Administrator);


    public static void Main(string[] args)
    {
        PrepareLogger();

        // If the elevated copy starts, PromptAdmin exits this process; if elevation is refused,
        // Main carries on here without admin rights.
        if (!IsAdmin) PromptAdmin();

        Console.WriteLine("Hello world");
        Log.Information("Hello world as admin!");
        Log.Information("Deleting existing deny list ...");

        FirewallRemoveCommand.RemoveAllRules();
    }

    private static void PrepareLogger()
    {
        var logFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        Log.Logger =
            new LoggerConfiguration()
                .WriteTo.File(logFilePath + $@"/Logs/{LogFileName}", LogEventLevel.Verbose, rollingInterval: RollingInterval.Day)
                .CreateLogger();
    }

    private static void PromptAdmin()
    {
        var runas = new ProcessStartInfo
        {
            UseShellExecute = true,
            WorkingDirectory = Environment.CurrentDirectory,
            FileName = Assembly.GetExecutingAssembly().Location,
            Verb = "runas"
        };

        try
        {
            Log.Information("Elevating privileges ...");

            Process.Start(runas);
        }
        catch
        {
            Log.Information("You refused to allow privileges elevation");
            return;
        }

        Log.Information("Exiting the current process ...");

        Environment.Exit(0);
    }
}

/*
 * Runs the built DenyListRemoveCommand.exe under mono as its own process. It checks that the
 * program deletes six rules from a rules file, keeps an unrelated rule and writes a log. The stubs
 * folder goes first on PATH and NETSH_RULES_FILE names the rules file for the commands found
 * there. XDG_DATA_HOME sends the program's data, its Logs folder included, into the work folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Security.Tests
{
    public class DenyListRemoveCommandTests
    {
        [Fact]
        public void TheProgramDeletesTheSixDenyRulesThroughTheStandIns()
        {
            var work = Path.Combine(Path.GetTempPath(), "security-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            var rules = Path.Combine(work, "rules.txt");
            // Two directions times three protocols give the six rule names the program must
            // delete.
            var owned = from direction in new[] { "IN", "OUT" }
                        from protocol in new[] { "TCP", "UDP", "ALL" }
                        select $"SELRARIA IP-Blacklist {direction} {protocol}";
            File.WriteAllLines(rules, owned.Concat(new[] { "Another program's rule" }));

            // Climbs from the test output folder to the nearest ancestor that contains a stubs
            // folder.
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
            {
                root = root.Parent;
            }

            // As the README starts it: the stand-ins first on PATH, run by mono.
            var start = new ProcessStartInfo("mono", "DenyListRemoveCommand.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            // PATH entries are joined with a colon, the Unix separator.
            start.EnvironmentVariables["PATH"] = Path.Combine(root.FullName, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            start.EnvironmentVariables["NETSH_RULES_FILE"] = rules;
            start.EnvironmentVariables["XDG_DATA_HOME"] = work;
            using (var program = Process.Start(start))
            {
                // The test fails if the program has not exited within 60 seconds.
                Assert.True(program.WaitForExit(60000));
            }

            // The program does not wait for the stand-ins it starts.
            for (var i = 0; i < 100 && File.ReadAllLines(rules).Length > 1; i++)
            {
                // Polls every 100 ms, for at most 100 tries or about 10 seconds, until only one
                // line is left.
                Thread.Sleep(100);
            }

            Assert.Equal(new[] { "Another program's rule" }, File.ReadAllLines(rules));
            // Exactly one log file is expected in the Logs folder under the work folder.
            var log = Assert.Single(Directory.GetFiles(Path.Combine(work, "Logs")));
            Assert.Contains("Deleting existing deny list", File.ReadAllText(log));
        }
    }
}

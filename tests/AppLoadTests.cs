using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace MiviDor.Tests
{
    /// <summary>
    /// Runs the built exe under mono in a fresh folder, as a user does, and reads what the
    /// stand-in printed.
    /// </summary>
    public class AppLoadTests
    {
        /// <summary>
        /// The theory expects the exe to create this file from the template when it is absent and
        /// to leave it alone when it exists.
        /// </summary>
        const string ConfName = "MiviDorReadOnly.txt";
        const string ConfNameTemplate = "MiviDorReadOnly_TEMPLATE.txt";

        static string NewDir(bool withStandIn, string conf, string template)
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets a new, empty
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string built = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy(Path.Combine(built, "MiviDor.exe"), Path.Combine(dir, "MiviDor.exe"));
            if (withStandIn)
                File.Copy(Path.Combine(built, "CadApplication.dll"), Path.Combine(dir, "CadApplication.dll"));
            if (conf != null)
                File.WriteAllText(Path.Combine(dir, ConfName), conf);
            if (template != null)
                File.WriteAllText(Path.Combine(dir, ConfNameTemplate), template);
            return dir;
        }

        static (int exit, string output, string error) Run(string dir, params string[] args)
        {
            // Every argument is wrapped in double quotes, so the blank " " argument still reaches
            // the exe; for "plan.dwg" the command is mono "<dir>/MiviDor.exe" "plan.dwg".
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(dir, "MiviDor.exe") }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // With DISPLAY gone there is no X display, and the missing-application test checks
            // standard error for Interaction.MsgBox.
            start.EnvironmentVariables.Remove("DISPLAY");
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEndAsync().Result;
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, error);
            }
        }

        [Fact]
        public void OpensDrawingReadOnlyInShownMaximisedApplication()
        {
            string dir = NewDir(true, null, null);
            var run = Run(dir, "plan.dwg");
            Assert.Equal(0, run.exit);
            Assert.Equal(new[] { "shown: True", "window state: 3", "opened " + Path.Combine(dir, "plan.dwg") + " read-only" },
                run.output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Theory]
        [InlineData(null, "# mode\r\nN\r\n", "read/write")] // template copied, N opens read/write
        [InlineData("Y\r\n", "N\r\n", "read-only")] // existing file not overwritten
        [InlineData("# mode\r\n\r\n  n\r\nY\r\n", null, "read/write")] // comments and blanks skipped
        [InlineData("# only comments\r\n\r\n", null, "read-only")] // default kept
        [InlineData("# mode\nN\n", null, "read/write")] // LF-only lines split too
        public void OpenModeComesFromConfigurationFile(string conf, string template, string mode)
        {
            string dir = NewDir(true, conf, template);
            var run = Run(dir, "plan.dwg");
            Assert.Contains("opened " + Path.Combine(dir, "plan.dwg") + " " + mode, run.output);
            // The file must hold exactly the given text, or the template text when none was given.
            Assert.Equal(conf ?? template, File.ReadAllText(Path.Combine(dir, ConfName)));
        }

        [Fact]
        public void NoOrBlankArgumentOpensNothing()
        {
            foreach (var args in new[] { new string[0], new[] { " " } })
            {
                var run = Run(NewDir(true, null, null), args);
                Assert.Equal(0, run.exit);
                Assert.DoesNotContain("opened", run.output);
            }
        }

        [Fact]
        public void MissingApplicationGoesToMessageBoxAndOpensNothing()
        {
            var run = Run(NewDir(false, null, null), "plan.dwg");
            Assert.NotEqual(0, run.exit);
            Assert.Contains("Interaction.MsgBox", run.error);
            Assert.DoesNotContain("opened", run.output);
        }
    }
}

/*
 * Runs the built configuration utility as a mono child process, then checks its exit code, its
 * output and whether the licence storage folder exists afterwards. The registry path goes to the
 * child as MONO_REGISTRY_PATH, so every key the utility creates lands under that temporary path.
 * Dispose removes it whether it ended up as a folder or as a plain file. The exit codes checked
 * are 0 for success, 1 for declined obliteration, 2 for failure and 3 for an invalid command line.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Slps.Runtime.Configuration.Tests
{
    /// <summary>
    /// Starts the built utility under mono as a user does, each test with a registry folder of its
    /// own, so that no run touches the machine's licence storage.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Only a name is drawn here; nothing exists at this path until the utility or a test
        /// creates it.
        /// </summary>
        readonly string registry = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        // Mono keeps each key as a folder, its name in lower case.
        bool StorageExists => Directory.Exists(Path.Combine(registry, "LocalMachine", "software", "slps"));

        public void Dispose()
        {
            if (Directory.Exists(registry))
                Directory.Delete(registry, true);
            // The failure test leaves a plain file here rather than a folder, and File.Delete does
            // nothing when the path is absent.
            File.Delete(registry);
        }

        (int code, string output, string error) Run(string input, params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Slps.Runtime.Configuration.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + String.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (var process = Process.Start(info))
            {
                process.StandardInput.Write(input);
                // Closing input gives the child end of stream, so a confirmation prompt cannot
                // wait forever for an answer that never comes.
                process.StandardInput.Close();
                // Reading standard error asynchronously while reading standard output to its end
                // keeps either pipe from filling and blocking the child while the test waits on
                // the other.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, error.Result);
            }
        }

        [Fact]
        public void InstallCreatesStorage()
        {
            var (code, output, _) = Run("", "/install");
            Assert.Equal(0, code);
            Assert.Contains("Installation step completed", output);
            Assert.True(StorageExists);
        }

        [Fact]
        public void InstallFailureIsReportedWithDetails()
        {
            // A plain file where Mono wants its registry folder makes it throw an IOException.
            File.WriteAllText(registry, "");
            var (code, _, error) = Run("", "/install");
            Assert.Equal(2, code);
            Assert.Contains("There has been a problem configuring SLPS Runtime services", error);
            Assert.Contains("System.IO.IOException", error);
            // Only denied access earns the administrative rights hint.
            Assert.DoesNotContain("administrative rights", error);
        }

        [Fact]
        public void ObliterateForceDeletesStorage()
        {
            Run("", "/install");
            // No answer is given on input, yet with /force the deletion still goes ahead.
            var (code, output, _) = Run("", "/obliterate", "/force");
            Assert.Equal(0, code);
            Assert.Contains("Obliteration step completed", output);
            Assert.False(StorageExists);
        }

        [Fact]
        public void ObliterateUnconfirmedKeepsStorage()
        {
            Run("", "/install");
            // Answering "n" at the prompt declines, giving exit code 1 with the storage left in
            // place.
            var (code, output, _) = Run("n", "/obliterate");
            Assert.Equal(1, code);
            Assert.Contains("Skipping deletion", output);
            Assert.True(StorageExists);
        }

        [Theory]
        [InlineData("/help")]
        [InlineData("/?")]
        public void HelpPrintsBannerAndOptions(string option)
        {
            var (code, output, _) = Run("", option);
            Assert.Equal(0, code);
            Assert.Contains("SLP Services Runtime Configuration Utility 1.0.0.0", output);
            Assert.Contains("/install [ additionalOptions ]", output);
        }

        /// <summary>
        /// No arguments, an option with a dash instead of a slash, and a surplus argument after
        /// /help each end with code 3 and the options list.
        /// </summary>
        [Theory]
        [InlineData()]
        [InlineData("-install")]
        [InlineData("/help", "extra")]
        public void InvalidCommandLinePrintsHelp(params string[] args)
        {
            var (code, output, _) = Run("", args);
            Assert.Equal(3, code);
            Assert.Contains("Options:", output);
        }
    }
}

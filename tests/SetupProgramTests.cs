/*
 * Runs the built Setup.exe under mono three times against one temporary folder and checks its log:
 * the first run installs, the second reinstalls, and a run started from another working directory
 * still reports the product code. The runs share state through TMPDIR, where the log and
 * msi-products.txt are written, so their order matters.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class SetupProgramTests
    {
        [Fact]
        public void FirstStartInstallsAndSecondReinstalls()
        {
            // A fresh random folder means no products are recorded yet, so the first run must take
            // the install path.
            string tmp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tmp);

            string first = RunSetup(tmp);
            Assert.Contains("Action: Install", first);
            Assert.Contains("Package: ZenviNoPC.Setup.msi", first);
            Assert.Contains("{84911D7D-7EB4-43e0-8AE5-6F03E26FFB05}", File.ReadAllText(Path.Combine(tmp, "msi-products.txt")));

            string second = RunSetup(tmp);
            Assert.Contains("Action: Reinstall", second);
            Assert.Contains("REINSTALL=ALL REINSTALLMODE=VOMUS", second);

            // Started from another folder, as a shortcut may do, it still finds its package.
            Assert.Contains("ProductCode: {84911D7D-7EB4-43e0-8AE5-6F03E26FFB05}", RunSetup(tmp, tmp));
        }

        /// <summary>
        /// As the README starts it: from the folder with the stand-in package, msiexec.exe on PATH.
        /// </summary>
        private static string RunSetup(string tmp, string workDir = null)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            var psi = new ProcessStartInfo("mono", Path.Combine(dir, "Setup.exe")) { WorkingDirectory = workDir ?? dir, UseShellExecute = false };
            psi.EnvironmentVariables["TMPDIR"] = tmp;
            // Putting the output folder first on PATH makes its msiexec.exe be found before any
            // other.
            psi.EnvironmentVariables["PATH"] = dir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process setup = Process.Start(psi))
            {
                setup.WaitForExit();
                Assert.Equal(0, setup.ExitCode);
            }
            // The log is read only after the process has exited with code 0.
            return File.ReadAllText(Path.Combine(tmp, "SetupWDFY.log"));
        }
    }
}

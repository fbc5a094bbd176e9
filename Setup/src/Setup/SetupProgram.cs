/*
 * Runs Windows Installer on a package kept beside this launcher, choosing between a full
 * repair-style reinstall and a plain install. IsWorldDeskInstalled asks msi.dll for one fixed
 * product code, Main builds the msiexec command line from that answer, and both branches write the
 * same verbose log to the temp folder and block until msiexec exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using ManagedCA.Utils;
using Microsoft.Win32;

namespace Setup
{
    internal class SetupProgram
    {

        static void Main(string[] args)
        {
            string PkgName = "ZenviNoPC.Setup.msi";
            // The log path lands in the user's temp folder and is quoted on the command line, so
            // spaces in that path are safe.
            string PkgLogFile = string.Format("{0}\\SetupWDFY.log", Path.GetTempPath());
            if (IsWorldDeskInstalled())
            {
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = "msiexec.exe";
                // REINSTALL=ALL reinstalls every feature; mode letters v, o, m, u, s recache the
                // package from source, overwrite older or missing files, rewrite machine and user
                // registry data and recreate shortcuts. /l*vx! logs all messages verbosely with
                // extra debug detail, flushing each line.
                startInfo.Arguments = string.Format("/i {0} REINSTALL=ALL REINSTALLMODE=VOMUS /l*vx! \"{1}\"", PkgName, PkgLogFile);
                startInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                
                var pkgProcess = new Process();
                pkgProcess.StartInfo = startInfo;
                pkgProcess.Start();
                // Blocks until msiexec finishes; its exit code is never read, so the launcher
                // reports nothing about failure.
                pkgProcess.WaitForExit();
                pkgProcess.Close();
            }
            else
            {
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = "msiexec.exe";
                // Plain install with the same flushed verbose log. PkgName is unquoted and
                // relative, so msiexec runs in the launcher's folder, where the package lies,
                // whatever folder the launcher was started from.
                startInfo.Arguments = string.Format("/i {0} /l*vx! \"{1}\"", PkgName, PkgLogFile);
                startInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                startInfo.WindowStyle = ProcessWindowStyle.Normal;

                var pkgProcess = new Process();
                pkgProcess.StartInfo = startInfo;
                pkgProcess.Start();
                pkgProcess.WaitForExit();
                pkgProcess.Close();
            }
        }
        static bool Is64BitOS()
        {
            bool retVal = false;
            string registryKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
            string envVariable = @"PROCESSOR_ARCHITECTURE";
            RegistryKey envKey = Registry.LocalMachine.OpenSubKey(registryKey);
            if (envKey != null)
            {
                string envValue = Convert.ToString(envKey.GetValue(envVariable));
                if (!string.IsNullOrEmpty(envValue))
                {
                    if (envValue.Contains("64"))
                    {
                        retVal = true;
                    }
                }
                envKey.Close();
            }
            return retVal;
        }
        static bool IsWorldDeskInstalled()
        {
            bool retValue = false;
            string productCode = "{84911D7D-7EB4-43e0-8AE5-6F03E26FFB05}";
            MSINativeAPI.INSTALLSTATE prodState = MSINativeAPI.MsiQueryProductState(productCode);
            // Only INSTALLSTATE_UNKNOWN means not installed; every other state, including ABSENT,
            // BADCONFIG or INVALIDARG, yields true. For example ADVERTISED (1) returns true and
            // triggers the reinstall path.
            switch(prodState)
            {
                case MSINativeAPI.INSTALLSTATE.INSTALLSTATE_UNKNOWN:
                    retValue = false;
                    break;
                default:
                    retValue = true;
                    break;
            }                        
            return retValue;
        }
    }
}

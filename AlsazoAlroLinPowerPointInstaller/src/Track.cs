/*
 * Launches PowerPoint after the AlroLin install, trying one route after another. It first sets the
 * thread culture defaults and the Vernacular catalog. It then offers to kill any running
 * PowerPoint. After that it opens a tutorial deck, or the program registered for .pptx, or the
 * powerpnt.exe found under an Office registry key. Each step returns a bool, and Main stops at the
 * first step that reports success. It also stops if the user declines the restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Alsazo.AlroLin.PowerPoint.Installer.Runner.Localization;
using Microsoft.Win32;
using Vernacular;

namespace Alsazo.AlroLin.PowerPoint.Installer.Runner
{
    public class Track
    {
        /// <summary>
        /// FileExtentionInfo calls this twice: once with a null buffer to learn the needed length,
        /// then again to fill a buffer of that size.
        /// </summary>
        [DllImport("Shlwapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern uint AssocQueryString(AssocF flags, AssocStr str, string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, [In, Out] ref uint pcchOut);

        /// <summary>
        /// These are bit flags, so values can be combined. Init_ByExeName and Open_ByExeName share
        /// 0x2. Only Verify is used in this class.
        /// </summary>
        [Flags]
        public enum AssocF
        {
            Init_NoRemapCLSID = 0x1,
            Init_ByExeName = 0x2,
            Open_ByExeName = 0x2,
            Init_DefaultToStar = 0x4,
            Init_DefaultToFolder = 0x8,
            NoUserSettings = 0x10,
            NoTruncate = 0x20,
            Verify = 0x40,
            RemapRunDll = 0x80,
            NoFixUps = 0x100,
            IgnoreBaseClass = 0x200
        }

        /// <summary>
        /// Command is 1 and each later member counts up by one, so Executable is 2. Only Executable
        /// is queried here.
        /// </summary>
        public enum AssocStr
        {
            Command = 1,
            Executable,
            FriendlyDocName,
            FriendlyAppName,
            NoOpen,
            ShellNewValue,
            DDECommand,
            DDEIfExec,
            DDEApplication,
            DDETopic
        }

        /// <summary>
        /// WPF UI calls such as the MessageBox in ClosePptIfRequested expect a single-threaded
        /// apartment thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Any exception ends the launch chain silently, so no later fallback runs after a
            // throw.
            try
            {
                // Copying the startup thread's cultures into the process defaults makes threads
                // created later use the same language for lookups.
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                
                // This must be set before ClosePptIfRequested, whose prompt text is fetched
                // through Catalog.GetString.
                Catalog.Implementation = new LocalizedResourceCatalog();

                // Close PowerPoint if it is already running
                if (!ClosePptIfRequested())
                {
                    // The user declined the restart, so nothing is launched.
                    return;
                }

                // Launch a tutorial file if it exists
                if (StartTutorialPresentation())
                {
                    return;
                }

                // Try to open the powerpoint executable associated with pptx
                if (StartExecutableBasedOnFileExtension(".pptx"))
                {
                    return;
                }

                // Scan for installed versions of powerpoint and launch the first one found.
                StartPowerpointByRegistry();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The localized deck is tried first, then the plain name, both relative to the working
        /// directory. Process.Start hands the .pptx to its shell association.
        /// </summary>
        private static bool StartTutorialPresentation()
        {
            string fileName = GetLocalizedFilename("AlrolinTutorial.pptx");
            if (File.Exists(fileName))
            {
                Process.Start(fileName);
                return true;
            }

            if (File.Exists("AlrolinTutorial.pptx"))
            {
                Process.Start("AlrolinTutorial.pptx");
                return true;
            }

            return false;
        }

        private static string GetLocalizedFilename(string baseFileName)
        {
            string name = Path.GetFileNameWithoutExtension(baseFileName);
            // GetExtension keeps the leading dot, so the format string adds no dot of its own.
            string ext = Path.GetExtension(baseFileName);
            // For baseFileName "AlrolinTutorial.pptx" under a German UI language this yields
            // "AlrolinTutorial_de.pptx".
            return string.Format("{0}_{1}{2}", name, System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant(), ext);
        }

        /// <summary>
        /// Returns true when no PowerPoint runs or after every instance is killed. Any answer other
        /// than Yes returns false.
        /// </summary>
        public static bool ClosePptIfRequested()
        {
            // Process names are matched without the .exe suffix.
            Process[] processes = Process.GetProcessesByName("POWERPNT");
            if (!processes.Any())
            {
                return true;
            }

            MessageBoxResult closeResult = MessageBox.Show(
                Vernacular.Catalog.GetString("PowerPoint is already running on your computer.\nAlroLin will only be available after PowerPoint is restarted.\nDo you want to restart PowerPoint now?"),
                Vernacular.Catalog.GetString("Restart PowerPoint"),
                MessageBoxButton.YesNo);
            if (closeResult != MessageBoxResult.Yes)
            {
                return false;
            }

            // Close all the powerpoint instances first
            foreach (Process ps in processes)
            {
                // Kill ends the process without a save prompt; waiting for the exit keeps the next
                // launch step from handing its file to a dying instance.
                ps.Kill();
                ps.WaitForExit();
            }
            return true;
        }

        private static bool StartExecutableBasedOnFileExtension(string ext)
        {
            string executable = FileExtentionInfo(AssocStr.Executable, ext);
            if (string.IsNullOrEmpty(executable))
            {
                return false;
            }
            // Started without a file argument, so PowerPoint opens without a document.
            Process.Start(executable);
            return true;
        }

        /// <summary>
        /// The first call reports the required length in pcchOut, and the StringBuilder is sized
        /// from it. An empty result is read by StartExecutableBasedOnFileExtension as no
        /// association.
        /// </summary>
        public static string FileExtentionInfo(AssocStr assocStr, string doctype)
        {
            uint pcchOut = 0;
            AssocQueryString(AssocF.Verify, assocStr, doctype, null, null, ref pcchOut);

            StringBuilder pszOut = new StringBuilder((int)pcchOut);
            AssocQueryString(AssocF.Verify, assocStr, doctype, null, pszOut, ref pcchOut);

            return pszOut.ToString();
        }

        /// <summary>
        /// The 64-bit view is searched first, then the 32-bit view. On 64-bit Windows the 32-bit
        /// view covers Office registered under WOW6432Node.
        /// </summary>
        private static void StartPowerpointByRegistry()
        {
            if (ScanRegistryAndOpenPowerpoint(RegistryView.Registry64))
            {
                return;
            }
            ScanRegistryAndOpenPowerpoint(RegistryView.Registry32);
        }
        
        private static bool ScanRegistryAndOpenPowerpoint(RegistryView view)
        {
            var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
            var offices = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office");
            if (offices == null)
            {
                return false;
            }

            // The unanchored pattern keeps names with a digit or asterisk, a dot, and a digit or
            // asterisk, such as "16.0". Versions are visited in GetSubKeyNames order, so the first
            // match with an InstallRoot wins, which need not be the newest.
            IEnumerable<string> versions = offices.GetSubKeyNames().Where(k => Regex.IsMatch(k, @"[0-9*]\.[0-9*]"));
            foreach (string version in versions)
            {
                // Each version key is reopened from the hive root rather than from offices, using
                // the same view.
                RegistryKey versionKey = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\" + version);
                if (versionKey != null && versionKey.GetSubKeyNames().Contains("PowerPoint"))
                {
                    RegistryKey installRootKey = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\" + version + @"\PowerPoint\InstallRoot");
                    if (installRootKey != null)
                    {
                        // The Path value is the folder holding powerpnt.exe, combined below into
                        // the full executable path.
                        object oInstallPath = installRootKey.GetValue("Path");
                        Process.Start(Path.Combine(oInstallPath.ToString(), "powerpnt.exe"));
                        return true;
                    }
                }
            }

            return false;
        }
    }
}

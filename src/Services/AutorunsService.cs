using System;
using System.IO;
using System.Linq;
using System.Security;
using Microsoft.Win32;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Turns start-up items on and off the way Windows does: StartupApproved values for start-up
    /// apps (as Task Manager), schtasks for scheduled tasks, sc config for services. Each method
    /// returns false with the reason in msg instead of throwing.
    /// </summary>
    internal static class AutorunsService
    {
        private const string AdminNeeded = "droits administrateur requis";
        /// <summary>Where Windows keeps, per hive, which start-up apps are turned on (read by StartupService).</summary>
        internal const string ApprovedPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";
        private const string RunPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// The Run keys with the StartupApproved subkey (in the same hive) that enables their
        /// values. 32-bit programs write HKLM's under WOW6432Node, approved under Run32.
        /// </summary>
        internal static readonly (RegistryKey Hive, string RunPath, string Approved)[] RunKeys =
        {
            (Registry.CurrentUser, RunPath, "Run"),
            (Registry.LocalMachine, RunPath, "Run"),
            (Registry.LocalMachine, @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run", "Run32")
        };

        /// <summary>The user's and the common Startup folders, approved under StartupFolder.</summary>
        internal static readonly (Environment.SpecialFolder Folder, RegistryKey Hive)[] StartupFolders =
        {
            (Environment.SpecialFolder.Startup, Registry.CurrentUser),
            (Environment.SpecialFolder.CommonStartup, Registry.LocalMachine)
        };

        /// <summary>
        /// Finds the app by name in the Run keys, then in the Startup folders, and writes its
        /// StartupApproved value: 02 for on, 03 followed by the time it was turned off for off.
        /// </summary>
        public static bool TryToggleStartupApp(string name, bool enable, out string msg)
        {
            msg = "";
            try
            {
                RegistryKey hive = null;
                string approved = null, valueName = null;
                foreach (var (runHive, runPath, runApproved) in RunKeys)
                {
                    using var run = runHive.OpenSubKey(runPath);
                    valueName = run?.GetValueNames().FirstOrDefault(v => v.Equals(name, StringComparison.OrdinalIgnoreCase));
                    if (valueName == null) continue;
                    hive = runHive;
                    approved = runApproved;
                    break;
                }
                if (hive == null)
                {
                    foreach (var (folder, folderHive) in StartupFolders)
                    {
                        string dir = Environment.GetFolderPath(folder);
                        if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) continue;
                        // Startup-folder items are listed without their extension.
                        string file = Directory.GetFiles(dir).FirstOrDefault(f =>
                            Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase) ||
                            Path.GetFileName(f).Equals(name, StringComparison.OrdinalIgnoreCase));
                        if (file == null) continue;
                        hive = folderHive;
                        approved = "StartupFolder";
                        valueName = Path.GetFileName(file);
                        break;
                    }
                }
                if (hive == null)
                {
                    msg = "application de démarrage introuvable : " + name;
                    return false;
                }

                var state = new byte[12];
                state[0] = (byte)(enable ? 0x02 : 0x03);
                if (!enable) BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc()).CopyTo(state, 4);
                using var key = hive.CreateSubKey(ApprovedPath + approved);
                key.SetValue(valueName, state, RegistryValueKind.Binary);
                return true;
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is SecurityException)
            {
                msg = AdminNeeded;
                return false;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>path is the task's full name, such as \Microsoft\Windows\Defrag\ScheduledDefrag.</summary>
        public static bool TryToggleScheduledTask(string path, bool enable, out string msg)
        {
            // schtasks says itself why it failed (access denied, task not found), in the language of Windows.
            int code = DiagUtils.RunHidden("schtasks.exe", "/Change /TN \"" + path + "\" " + (enable ? "/ENABLE" : "/DISABLE"), out string output);
            msg = code == 0 ? "" : output;
            return code == 0;
        }

        public static bool TryEnableService(string name, out string msg) => SetServiceStart(name, "auto", out msg);

        public static bool TryDisableService(string name, out string msg) => SetServiceStart(name, "disabled", out msg);

        /// <summary>sc config only changes how the service starts; the change shows at the next boot.</summary>
        private static bool SetServiceStart(string name, string start, out string msg)
        {
            int code = DiagUtils.RunHidden("sc.exe", "config \"" + name + "\" start= " + start, out string output);
            // sc exits with the Windows error code: 5 access denied, 1060 no such service.
            msg = code == 0 ? ""
                : code == 5 ? AdminNeeded
                : code == 1060 ? "service introuvable : " + name
                : output;
            return code == 0;
        }
    }
}

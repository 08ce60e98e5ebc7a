using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DiagHubv2.Models;
using Microsoft.Win32;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Programs Windows starts at log-on: the Run and RunOnce keys and the Startup folders. Whether
    /// an entry is enabled is read, as Task Manager keeps it, from the StartupApproved keys.
    /// </summary>
    internal static class StartupService
    {
        private static readonly string[] ScriptHosts = { "wscript.exe", "cscript.exe", "mshta.exe", "powershell.exe", "pwsh.exe", "cmd.exe" };
        private static readonly string[] ScriptExtensions = { ".vbs", ".vbe", ".js", ".jse", ".hta", ".ps1", ".bat", ".cmd" };

        public static List<StartupEntry> GetStartupEntries()
        {
            var list = GetStartupRegistryOnly();
            foreach (var (folder, hive) in AutorunsService.StartupFolders)
            {
                try
                {
                    string dir = Environment.GetFolderPath(folder);
                    if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) continue;
                    foreach (string file in Directory.GetFiles(dir))
                    {
                        string fileName = Path.GetFileName(file);
                        // desktop.ini is the folder's own settings file, not a program.
                        if (fileName.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase)) continue;
                        list.Add(MakeEntry(Path.GetFileNameWithoutExtension(file), file, dir,
                            IsApproved(hive, "StartupFolder", fileName)));
                    }
                }
                catch { }
            }
            return list;
        }

        /// <summary>The Run and RunOnce values of HKCU and HKLM. RunOnce values have no StartupApproved switch.</summary>
        public static List<StartupEntry> GetStartupRegistryOnly()
        {
            var list = new List<StartupEntry>();
            foreach (var (hive, runPath, approved) in AutorunsService.RunKeys)
            {
                AddValues(list, hive, runPath, approved);
                AddValues(list, hive, runPath + "Once", null);
            }
            return list;
        }

        private static void AddValues(List<StartupEntry> list, RegistryKey hive, string path, string approved)
        {
            try
            {
                using var key = hive.OpenSubKey(path);
                if (key == null) return;
                foreach (string name in key.GetValueNames())
                {
                    // The unnamed default value holds no program.
                    if (string.IsNullOrEmpty(name)) continue;
                    string command = key.GetValue(name)?.ToString() ?? "";
                    list.Add(MakeEntry(name, command, key.Name, approved == null || IsApproved(hive, approved, name)));
                }
            }
            catch { }
        }

        private static StartupEntry MakeEntry(string name, string command, string location, bool enabled)
        {
            string exe = ExePath(command);
            string publisher = "";
            try { if (File.Exists(exe)) publisher = (FileVersionInfo.GetVersionInfo(exe).CompanyName ?? "").Trim(); } catch { }
            return new StartupEntry
            {
                Name = name,
                Command = command,
                Location = location,
                Publisher = publisher.Length > 0 ? publisher : "-",
                IsEnabled = enabled,
                IsSuspicious = LooksSuspicious(exe)
            };
        }

        /// <summary>
        /// An entry is enabled unless its StartupApproved value marks it off: Windows writes 02 or
        /// 06 in the first byte for on, 03 or 07 for off. No value means on.
        /// </summary>
        internal static bool IsApproved(RegistryKey hive, string approved, string valueName)
        {
            try
            {
                using var key = hive.OpenSubKey(AutorunsService.ApprovedPath + approved);
                return !(key?.GetValue(valueName) is byte[] state && state.Length > 0 && (state[0] & 1) == 1);
            }
            catch { return true; }
        }

        /// <summary>
        /// The program a command line starts: the quoted part, else up to ".exe", else up to the
        /// first space, with environment variables expanded.
        /// </summary>
        internal static string ExePath(string command)
        {
            string c = (command ?? "").Trim();
            if (c.StartsWith("\""))
            {
                int close = c.IndexOf('"', 1);
                c = close > 0 ? c.Substring(1, close - 1) : c.Trim('"');
            }
            else
            {
                int exe = c.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                int space = c.IndexOf(' ');
                if (exe > 0) c = c.Substring(0, exe + 4);
                else if (space > 0) c = c.Substring(0, space);
            }
            return Environment.ExpandEnvironmentVariables(c);
        }

        /// <summary>
        /// Suspicious: started from a temporary or download folder, or a script run through a
        /// script host, the usual ways unwanted programs start with Windows.
        /// </summary>
        private static bool LooksSuspicious(string exe)
        {
            string p = exe.ToLowerInvariant();
            string file = p.Substring(p.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            return p.Contains(@"\temp\") || p.Contains(@"\tmp\") || p.Contains(@"\downloads\")
                || ScriptHosts.Contains(file)
                || ScriptExtensions.Any(ext => file.EndsWith(ext));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Demanding creative, 3D, CAD and development software found in the programs Windows lists as
    /// installed (the Uninstall keys).
    /// </summary>
    internal static class InstalledAppsService
    {
        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public static DetectedApps Detect()
        {
            // "DisplayName | Publisher" of each installed program.
            var programs = new List<string>();
            // 32-bit programs of a 64-bit Windows are listed in the 32-bit view; user installs in HKCU.
            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            {
                foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    try
                    {
                        using var root = RegistryKey.OpenBaseKey(hive, view);
                        using var uninstall = root.OpenSubKey(UninstallPath);
                        if (uninstall == null) continue;
                        foreach (string name in uninstall.GetSubKeyNames())
                        {
                            try
                            {
                                using var app = uninstall.OpenSubKey(name);
                                string displayName = app?.GetValue("DisplayName") as string;
                                if (!string.IsNullOrWhiteSpace(displayName))
                                    programs.Add(displayName.Trim() + " | " + (app.GetValue("Publisher") as string ?? ""));
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }

            bool Has(string pattern) => programs.Any(p => Regex.IsMatch(p, pattern, RegexOptions.IgnoreCase));
            return new DetectedApps
            {
                HasPhotoshop = Has(@"\bPhotoshop\b"),
                HasLightroom = Has(@"\bLightroom\b"),
                HasPremiere = Has(@"\bPremiere Pro\b"),
                HasDavinci = Has(@"\bDaVinci Resolve\b"),
                HasBlender = Has(@"^Blender\b"),
                HasCinema4D = Has(@"\bCinema 4D\b"),
                HasMaya = Has(@"\bAutodesk Maya\b"),
                HasAutoCad = Has(@"\bAutoCAD\b"),
                HasSolidWorks = Has(@"\bSolidWorks\b"),
                // The editor ("Unity 2022.3.5f1") or its hub, not every name that holds "unity".
                HasUnity = Has(@"^Unity( Hub\b| \d)"),
                HasUnreal = Has(@"\bUnreal Engine\b"),
                // The IDE editions, not Visual Studio Code or the build tools.
                HasVisualStudio = Has(@"\bVisual Studio (Community|Professional|Enterprise)\b"),
                HasJetBrains = Has(@"\bJetBrains\b")
            };
        }
    }
}

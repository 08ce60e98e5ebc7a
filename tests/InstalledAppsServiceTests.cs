using DiagHubv2.Services;
using Microsoft.Win32;
using Xunit;

namespace DiagHubv2.Tests
{
    public class InstalledAppsServiceTests
    {
        private const string UninstallPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        [Fact]
        public void DetectsProgramsListedInTheUserUninstallKey()
        {
            // Writes real keys under the HKCU uninstall path. The finally block removes them even
            // if an assertion fails.
            using (var uninstall = Registry.CurrentUser.CreateSubKey(UninstallPath))
            {
                // A DisplayName alone is enough to detect Blender.
                using (var blender = uninstall.CreateSubKey("DiagHubBlender")) blender.SetValue("DisplayName", "Blender 4.1");
                using (var idea = uninstall.CreateSubKey("DiagHubIdea"))
                {
                    idea.SetValue("DisplayName", "IntelliJ IDEA Community Edition 2024.1");
                    // JetBrains appears only in Publisher here, so detection must read that value
                    // too.
                    idea.SetValue("Publisher", "JetBrains s.r.o.");
                }
            }
            try
            {
                var apps = InstalledAppsService.Detect();

                Assert.True(apps.HasBlender);
                Assert.True(apps.HasJetBrains);
                // "Community" holds "unity" but is not the Unity editor.
                Assert.False(apps.HasUnity);
                Assert.False(apps.HasPhotoshop);
            }
            finally
            {
                using (var uninstall = Registry.CurrentUser.CreateSubKey(UninstallPath))
                {
                    // With false, no exception is thrown if the key is already gone.
                    uninstall.DeleteSubKeyTree("DiagHubBlender", false);
                    uninstall.DeleteSubKeyTree("DiagHubIdea", false);
                }
            }
        }
    }
}

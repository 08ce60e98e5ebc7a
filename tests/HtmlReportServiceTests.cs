using System;
using System.Collections.Generic;
using System.IO;
using DiagHubv2.Models;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class HtmlReportServiceTests
    {
        /// <summary>
        /// The recommendation carries the category, so the test can tell whose advice is shown.
        /// </summary>
        private static DiagnosticResult Result(ResultSeverity severity, string category, string title = "", string value = "-") =>
            new DiagnosticResult { Severity = severity, Category = category, Title = title, Value = value, Recommendation = "Conseil " + category };

        [Fact]
        public void TheSavedReportShowsTheScanTheSymptomsAndTheProtection()
        {
            // Markup characters in the machine name must be escaped in the HTML.
            var sys = new SystemInfo { MachineName = "<PC & Co>", Cpu = "Intel Core i5-8250U", RamGb = "8 Go" };
            var startups = new List<StartupEntry>
            {
                new StartupEntry { Name = "OneDrive", Publisher = "Microsoft", IsEnabled = true },
                new StartupEntry { Name = "x.vbs", IsEnabled = true, IsSuspicious = true },
                new StartupEntry { Name = "Hidden-App", IsEnabled = false }
            };
            var results = new List<DiagnosticResult>
            {
                Result(ResultSeverity.Ok, "Processeur"),
                Result(ResultSeverity.Warning, "Démarrage", "Trop de programmes"),
                Result(ResultSeverity.Critical, "Stockage", "Disque presque plein", "5 Go libres")
            };
            // The search query goes into a link URL-encoded, with a space as %20 and & as %26.
            results[2].SearchQuery = "SSD 1To & co";
            // Three error devices but only one name, so the remaining two are summed up as "2
            // autre(s)".
            var drivers = new DriverResult { ErrorDeviceCount = 3, ErrorDeviceNames = { "Wi-Fi" } };
            // A symptom without a label is left out of the report.
            var symptoms = new List<SymptomAnalysisResult>
            {
                new SymptomAnalysisResult { SymptomLabel = "PC lent", Verdict = "Disque lent", VerifiedCards = { new CardVerification { Label = "Stockage", Severity = ResultSeverity.Critical } } },
                new SymptomAnalysisResult { Verdict = "Sans étiquette" }
            };
            // StateLabel is a key. The report shows its French label and explanation instead.
            var security = new SecurityInfo
            {
                IsAvailable = true, State = ResultSeverity.Warning, StateLabel = "securityWatchSignatures", ActiveProtection = "Microsoft Defender",
                RecentThreats = { new ThreatInfo { Name = "Trojan:Win32/Fake", ActionTaken = "Quarantaine" } }
            };

            // A default BatteryInfo has no battery, so no battery section is written.
            string path = HtmlReportService.SaveReport(sys, new BatteryInfo(), startups, results, drivers, symptoms, security);

            // Reports are saved in DiagHub\rapports under the user's home.
            Assert.StartsWith(Path.Combine(UserHome.Path, "DiagHub", "rapports") + Path.DirectorySeparatorChar, path);
            string html = File.ReadAllText(path);
            Assert.Contains("&lt;PC &amp; Co&gt;", html);
            Assert.DoesNotContain("<PC & Co>", html);
            // 100 - 25 - 10: the "Bon" band; the critical result is the cause to treat first.
            Assert.Contains("<span class='score-number' style='color:#22D3EE'>65</span>", html);
            Assert.Contains("<h3>Cause probable</h3><div class='value'>Disque presque plein</div><div class='rec'>5 Go libres</div>", html);
            // The critical result's recommendation becomes the first action.
            Assert.Contains("<div class='value'>Traiter maintenant</div><div class='rec'>Conseil Stockage</div>", html);
            Assert.Contains("q=SSD%201To%20%26%20co", html);
            // Enabled programs only, suspicious ones first.
            Assert.True(html.IndexOf("<td>x.vbs</td>", StringComparison.Ordinal) < html.IndexOf("<td>OneDrive</td>", StringComparison.Ordinal));
            Assert.DoesNotContain("Hidden-App", html);
            Assert.Contains("… et 2 autre(s) périphérique(s)", html);
            Assert.Contains("<h3>PC lent · scanné à", html);
            Assert.Contains("<span class='dot dot-bad'></span>Stockage", html);
            Assert.DoesNotContain("Sans étiquette", html);
            Assert.Contains("Signatures à mettre à jour", html);
            Assert.Contains("Les définitions antivirus ont plus d'une semaine", html);
            // A threat field left unset is shown as a dash.
            Assert.Contains("<td>Quarantaine</td><td>—</td>", html);
            Assert.DoesNotContain("<h3>Batterie</h3>", html);
        }

        [Fact]
        public void AHealthyPcGetsAConclusionInsteadOfACause()
        {
            // The health text is printed as given, followed by both capacities and the status.
            var bat = new BatteryInfo { HasBattery = true, HealthPercent = "92 %", FullCapacity = "46 Wh", DesignCapacity = "50 Wh", Status = "Branché" };

            string html = HtmlReportService.GenerateReport(new SystemInfo(), bat, new List<StartupEntry>(), new List<DiagnosticResult> { Result(ResultSeverity.Ok, "Processeur") },
                security: new SecurityInfo { IsAvailable = false });

            // A single Ok result scores in the top band, "Excellent".
            Assert.Contains(">Excellent</div>", html);
            Assert.Contains("Aucun problème bloquant", html);
            Assert.DoesNotContain("Cause probable", html);
            // Unavailable security leaves out the Protection section, and an empty startup list
            // leaves out its section.
            Assert.DoesNotContain("<h2>Protection</h2>", html);
            Assert.DoesNotContain("<h2>Programmes au démarrage</h2>", html);
            Assert.Contains("<div class='value'>92 % de santé</div><div class='rec'>Capacité : 46 Wh / 50 Wh · Branché</div>", html);
        }
    }
}

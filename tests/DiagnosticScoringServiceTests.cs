using System.Collections.Generic;
using System.Linq;
using DiagHubv2.Models;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class DiagnosticScoringServiceTests
    {
        private static DiagnosticResult R(ResultSeverity s) => new DiagnosticResult { Severity = s };

        [Fact]
        public void HealthScoreDeductsBySeverityAndStopsAtZero()
        {
            var results = new List<DiagnosticResult>
            {
                R(ResultSeverity.Critical), R(ResultSeverity.Warning), R(ResultSeverity.Info), R(ResultSeverity.Ok)
            };
            // Critical costs 25, Warning 10, Info 3 and Ok nothing, so 100 - 38 = 62.
            Assert.Equal(100 - 25 - 10 - 3, DiagnosticScoringService.CalculateHealthScore(results));
            // Five criticals would reach -25, and the score stops at 0.
            Assert.Equal(0, DiagnosticScoringService.CalculateHealthScore(Enumerable.Repeat(R(ResultSeverity.Critical), 5)));
            // Null results count as a perfect 100.
            Assert.Equal(100, DiagnosticScoringService.CalculateHealthScore(null));
        }
    }
}

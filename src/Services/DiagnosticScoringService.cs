using System;
using System.Collections.Generic;
using DiagHubv2.Models;

namespace DiagHubv2.Services;

/// <summary>
/// Computes a composite system health score from all diagnostic results.
/// Score starts at 100 and deductions are applied per result based on severity:
/// Critical = -25, Warning = -10, Info = -3. Minimum score is 0.
/// </summary>
public static class DiagnosticScoringService
{
    public static int CalculateHealthScore(IEnumerable<DiagnosticResult> results)
    {
        int score = 100;
        // A null sequence scores 100, and severities other than the three listed deduct nothing.
        // For example two warnings and one info give 100 - 20 - 3 = 77.
        foreach (DiagnosticResult r in results ?? Array.Empty<DiagnosticResult>())
        {
            if (r.Severity == ResultSeverity.Critical)
                score -= 25;
            else if (r.Severity == ResultSeverity.Warning)
                score -= 10;
            else if (r.Severity == ResultSeverity.Info)
                score -= 3;
        }
        return Math.Max(0, score);
    }
}

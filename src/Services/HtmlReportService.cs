/*
 * Builds a French HTML diagnostic report as one string and writes it to disk. SaveReport creates a
 * timestamped folder under the reports path and calls GenerateReport. GenerateReport appends
 * markup to a single StringBuilder in a fixed order: head with inline CSS, branded header, health
 * score, summary pills, key takeaway, per-result cards, then the optional symptom, protection,
 * driver and startup sections, system facts and a footer. Caller strings are HTML-encoded through
 * HtmlEnc, and search queries are URL-encoded. The private helpers pick the headline issue, map
 * severities to labels and colours, and turn security state keys into French text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DiagHubv2.Models;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Has only static members and no fields, so no state carries over from one report to the next.
    /// </summary>
    public class HtmlReportService
    {

        /// <summary>
        /// Returns the full HTML document. sys, bat, startups and results must not be null, because
        /// they are dereferenced without checks. drivers, symptoms and security may be null, and
        /// each one drops its own section when it is. A security object whose IsAvailable is false
        /// is also skipped.
        /// </summary>
        public static string GenerateReport(SystemInfo sys, BatteryInfo bat,
            List<StartupEntry> startups, List<DiagnosticResult> results,
            DriverResult drivers = null,
            List<SymptomAnalysisResult> symptoms = null,
            SecurityInfo security = null)
        {
            // All markup goes into this one builder, and sections come out in the order they are
            // appended. Moving a block moves that section in the rendered page.
            var sb = new StringBuilder();
            // The local clock is read once here, so the title and the header show the same
            // instant.
            var now = DateTime.Now;
            // A sortable, filename-friendly stamp. It matches the pattern SaveReport uses for
            // folder names.
            var dateStr = now.ToString("yyyy-MM-dd_HHmmss");
            // The literal 'à' and 'h' are quoted so they are not read as format specifiers. An
            // unquoted h would print the 12-hour hour. The result reads like "day/month/year à
            // 14h07".
            var dateDisplay = now.ToString("dd/MM/yyyy 'à' HH'h'mm");

            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html lang=\"fr\"><head>");
            sb.AppendLine("<meta charset=\"UTF-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\">");
            // The machine name is encoded because it is inserted as text inside the title element.
            sb.AppendLine("<title>Rapport DiagHub : " + HtmlEnc(sys.MachineName) + " : " + dateStr + "</title>");
            // Google Fonts : Inter Tight + JetBrains Mono
            sb.AppendLine("<link rel=\"preconnect\" href=\"https://fonts.googleapis.com\">");
            sb.AppendLine("<link rel=\"preconnect\" href=\"https://fonts.gstatic.com\" crossorigin>");
            sb.AppendLine("<link href=\"https://fonts.googleapis.com/css2?family=Inter+Tight:wght@400;500;600;700;800&family=JetBrains+Mono:wght@400;500;600&display=swap\" rel=\"stylesheet\">");
            // The whole stylesheet is inlined, so styling does not depend on a separate CSS file
            // next to the saved report.
            sb.AppendLine("<style>");
            // This verbatim block defines colour and font custom properties in :root, which the
            // inline styles further down reuse through var(). The score box draws its top corners
            // with ::before and ::after. Its bottom corners need the two extra spans written
            // later, because an element has only two pseudo-elements. The print media query
            // switches to a white background with dark text and hides the search links.
            sb.AppendLine(@"
                :root{
                    --bg:#04070D;--bg-card:#070E16;--bg-card-hover:#0B1622;
                    --cyan:#22D3EE;--cyan-soft:rgba(34,211,238,0.55);--cyan-line:rgba(34,211,238,0.18);--cyan-line-strong:rgba(34,211,238,0.5);
                    --text:#F0FCFF;--text-dim:#8FA3B8;--text-mute:#5B6B7E;
                    --ok:#34D399;--info:#60A5FA;--warn:#FBBF24;--crit:#F87171;
                    --sans:'Inter Tight','Inter',system-ui,'Segoe UI',Roboto,sans-serif;
                    --mono:'JetBrains Mono','Consolas','Courier New',monospace;
                }
                *{margin:0;padding:0;box-sizing:border-box}
                html,body{background:var(--bg)}
                body{font-family:var(--sans);color:var(--text);padding:48px 24px;max-width:1080px;margin:0 auto;line-height:1.5;
                    background-image:radial-gradient(at 50% 0%,rgba(34,211,238,0.05) 0%,transparent 60%),radial-gradient(at 50% 100%,rgba(34,211,238,0.03) 0%,transparent 50%);
                    background-attachment:fixed;
                }

                /* Header lockup */
                .brand{display:flex;align-items:center;gap:18px;padding:0 0 24px;border-bottom:1px solid var(--cyan-line);margin-bottom:32px}
                .brand-logo{flex:0 0 64px;width:64px;height:64px;filter:drop-shadow(0 0 12px rgba(34,211,238,0.35))}
                .brand-text{flex:1;display:flex;flex-direction:column;gap:4px}
                .brand-title{font-family:var(--sans);font-size:34px;font-weight:700;letter-spacing:-0.5px;color:var(--text);line-height:1}
                .brand-title .dot{color:var(--cyan)}
                .brand-sub{font-family:var(--mono);font-size:10px;letter-spacing:2.5px;color:var(--cyan);text-transform:uppercase;font-weight:500}
                .brand-meta{flex:0 0 auto;text-align:right;font-family:var(--mono);font-size:11px;color:var(--text-dim);line-height:1.6}
                .brand-meta .machine{color:var(--cyan);font-weight:500}

                /* Section title */
                h2{font-family:var(--sans);font-size:13px;font-weight:600;text-transform:uppercase;letter-spacing:2.5px;color:var(--cyan);margin:40px 0 18px;display:flex;align-items:center;gap:12px}
                h2::before{content:'';width:6px;height:6px;border-radius:50%;background:var(--cyan);box-shadow:0 0 10px var(--cyan)}
                h2::after{content:'';flex:1;height:1px;background:linear-gradient(90deg,var(--cyan-line) 0%,transparent 100%)}

                /* Score box */
                .score-wrap{text-align:center;margin:32px 0 16px}
                .score-box{position:relative;display:inline-block;padding:36px 64px;background:var(--bg-card);border:1px solid var(--cyan-line);border-radius:3px}
                .score-box::before,.score-box::after,.score-box .corner-tl,.score-box .corner-br{content:'';position:absolute;width:10px;height:10px;border-color:var(--cyan);border-style:solid}
                .score-box::before{top:-1px;left:-1px;border-width:2px 0 0 2px}
                .score-box::after{top:-1px;right:-1px;border-width:2px 2px 0 0}
                .score-box .corner-tl{bottom:-1px;left:-1px;border-width:0 0 2px 2px}
                .score-box .corner-br{bottom:-1px;right:-1px;border-width:0 2px 2px 0}
                .score-title{font-family:var(--mono);font-size:10px;text-transform:uppercase;letter-spacing:3px;color:var(--text-dim);margin-bottom:6px}
                .score-number{font-family:var(--mono);font-size:84px;font-weight:600;line-height:1;letter-spacing:-2px}
                .score-unit{font-family:var(--mono);font-size:24px;font-weight:400;color:var(--text-mute);margin-left:6px}
                .score-label{font-family:var(--sans);font-size:18px;font-weight:600;margin-top:10px;letter-spacing:0.3px}

                /* Summary pills */
                .summary-bar{display:flex;gap:12px;justify-content:center;flex-wrap:wrap;margin-bottom:32px}
                .summary-pill{background:var(--bg-card);border:1px solid var(--cyan-line);border-radius:3px;padding:10px 18px;font-size:12px;font-family:var(--mono);display:flex;align-items:center;gap:10px}
                .summary-pill .label{color:var(--text-dim);text-transform:uppercase;letter-spacing:1.5px;font-size:10px}
                .summary-pill .val{font-weight:600;color:var(--cyan);font-size:14px}

                /* Cards grid */
                .grid{display:grid;grid-template-columns:repeat(auto-fill,minmax(300px,1fr));gap:14px;margin:18px 0}
                .card{position:relative;background:var(--bg-card);border:1px solid var(--cyan-line);border-radius:3px;padding:18px 20px;transition:border-color 0.2s,background 0.2s}
                .card::before,.card::after{content:'';position:absolute;width:6px;height:6px;border-color:var(--cyan);border-style:solid;opacity:0.7}
                .card::before{top:-1px;left:-1px;border-width:1.5px 0 0 1.5px}
                .card::after{bottom:-1px;right:-1px;border-width:0 1.5px 1.5px 0}
                .card:hover{border-color:var(--cyan-line-strong);background:var(--bg-card-hover)}
                .card h3{font-family:var(--mono);font-size:10px;text-transform:uppercase;letter-spacing:2px;color:var(--text-dim);margin-bottom:10px;font-weight:500}
                .card .value{font-family:var(--sans);font-size:18px;font-weight:600;color:var(--text);margin-bottom:6px;line-height:1.3;letter-spacing:-0.2px}
                .card .rec{font-family:var(--sans);font-size:13px;color:var(--text-dim);line-height:1.55}
                .card .meta{font-family:var(--mono);font-size:11px;color:var(--text-mute);margin-bottom:8px}

                /* Severity left-border */
                .ok-box{border-left:2px solid var(--ok)}
                .info-box{border-left:2px solid var(--info)}
                .warn-box{border-left:2px solid var(--warn)}
                .bad-box{border-left:2px solid var(--crit)}

                /* Tables */
                table{width:100%;border-collapse:collapse;margin:14px 0;font-size:13px;background:var(--bg-card);border:1px solid var(--cyan-line);border-radius:3px;overflow:hidden}
                th{background:rgba(34,211,238,0.06);color:var(--cyan);text-transform:uppercase;font-size:10px;letter-spacing:2px;padding:12px 16px;text-align:left;font-weight:600;font-family:var(--mono);border-bottom:1px solid var(--cyan-line)}
                td{padding:11px 16px;border-bottom:1px solid var(--cyan-line);color:var(--text)}
                tr:last-child td{border-bottom:none}
                tr:hover td{background:rgba(34,211,238,0.03)}

                /* Status dots & badges */
                .dot{display:inline-block;width:7px;height:7px;border-radius:50%;margin-right:10px;vertical-align:middle}
                .dot-ok{background:var(--ok);box-shadow:0 0 6px var(--ok)}
                .dot-warn{background:var(--warn);box-shadow:0 0 6px var(--warn)}
                .dot-bad{background:var(--crit);box-shadow:0 0 6px var(--crit)}
                .badge{font-family:var(--mono);font-size:10px;padding:3px 10px;border-radius:2px;font-weight:600;text-transform:uppercase;letter-spacing:1.2px}
                .badge-suspicious{background:rgba(248,113,113,0.12);color:var(--crit);border:1px solid rgba(248,113,113,0.3)}
                .badge-ok{background:rgba(52,211,153,0.12);color:var(--ok);border:1px solid rgba(52,211,153,0.3)}

                /* Search link */
                .search-link{display:inline-block;margin-top:12px;font-family:var(--mono);font-size:11px;color:var(--cyan);text-decoration:none;border:1px solid var(--cyan-line);border-radius:2px;padding:5px 12px;letter-spacing:1px;text-transform:uppercase;transition:border-color 0.2s,background 0.2s}
                .search-link:hover{border-color:var(--cyan-line-strong);background:rgba(34,211,238,0.06)}

                /* Footer */
                .footer{margin-top:64px;padding-top:24px;border-top:1px solid var(--cyan-line);display:flex;align-items:center;justify-content:space-between;gap:16px;flex-wrap:wrap}
                .footer-brand{display:flex;align-items:center;gap:12px;font-family:var(--mono);font-size:11px;color:var(--text-dim);letter-spacing:1.5px;text-transform:uppercase}
                .footer-brand-logo{width:24px;height:24px;opacity:0.7}
                .footer-meta{font-family:var(--mono);font-size:10px;color:var(--text-mute);letter-spacing:1.5px;text-transform:uppercase}

                /* Print */
                @media print{
                    html,body{background:#fff !important;color:#0a0e1a !important}
                    body{background-image:none;padding:24px}
                    .card,.score-box,.summary-pill,table{background:#fff !important;border-color:#cbd5e1 !important}
                    .card:hover{background:#fff !important}
                    .brand-title,.card .value{color:#0a0e1a !important}
                    .card .rec,.summary-pill .label,.brand-meta{color:#475569 !important}
                    h2,.brand-sub,.summary-pill .val,.brand-title .dot,.score-title,.search-link{color:#0891B2 !important}
                    .brand-logo,.footer-brand-logo{filter:none !important}
                    .search-link{display:none}
                }
            ");
            sb.AppendLine("</style></head><body>");

            // Header lockup with actual SVG logo
            sb.AppendLine("<div class='brand'>");
            // The 64 passed here matches the 64px width and height that .brand-logo reserves in
            // the CSS.
            sb.AppendLine("<div class='brand-logo'>" + PulseLogoSvg(64) + "</div>");
            sb.AppendLine("<div class='brand-text'>");
            sb.AppendLine("<div class='brand-title'>DiagHub<span class='dot'>.</span></div>");
            sb.AppendLine("<div class='brand-sub'>· Diagnostic · Engine ·</div>");
            sb.AppendLine("</div>");
            sb.AppendLine("<div class='brand-meta'>");
            sb.AppendLine("<div>" + dateDisplay + "</div>");
            sb.AppendLine("<div class='machine'>" + HtmlEnc(sys.MachineName) + "</div>");
            sb.AppendLine("</div>");
            sb.AppendLine("</div>");

            // Health score
            int score = SystemInfoService.CalculateHealthScore(results);
            // The thresholds are checked from the top down. For example, 72 fails the 80 test and
            // passes the 60 test, giving cyan "Bon". Anything under 40 falls through to red
            // "Critique".
            string scoreColor, scoreLabel;
            if (score >= 80) { scoreColor = "#34D399"; scoreLabel = "Excellent"; }
            else if (score >= 60) { scoreColor = "#22D3EE"; scoreLabel = "Bon"; }
            else if (score >= 40) { scoreColor = "#FBBF24"; scoreLabel = "À surveiller"; }
            else { scoreColor = "#F87171"; scoreLabel = "Critique"; }

            // The glow opacity depends on the score band: 0.25 at 80 or above, 0.20 from 40 to 79,
            // and 0.30 below 40. For example, a score of 65 gets 0.20.
            string glowOpacity = score >= 80 ? "0.25" : score >= 40 ? "0.20" : "0.30";
            sb.AppendLine("<div class='score-wrap'>");
            // The border uses the hex colour directly. The box-shadow needs rgba, so HexToRgb
            // turns "#34D399" into "52,211,153" and the glow opacity is appended to it.
            sb.AppendLine("<div class='score-box' style='border-color:" + scoreColor + ";box-shadow:0 0 32px rgba(" + HexToRgb(scoreColor) + "," + glowOpacity + ")'>");
            // These spans provide the bottom-left and bottom-right corner marks, which the
            // pseudo-elements cannot cover.
            sb.AppendLine("<span class='corner-tl'></span><span class='corner-br'></span>");
            sb.AppendLine("<div class='score-title'>Score de santé</div>");
            sb.AppendLine($"<div><span class='score-number' style='color:{scoreColor}'>{score}</span><span class='score-unit'>/100</span></div>");
            sb.AppendLine("<div class='score-label' style='color:" + scoreColor + "'>" + scoreLabel + "</div>");
            sb.AppendLine("</div></div>");

            // Quick summary badges
            int critical = results.Count(r => r.Severity == ResultSeverity.Critical);
            // Only Critical and Warning results are counted for the pills. Info and Ok results
            // appear in neither number.
            int warnings = results.Count(r => r.Severity == ResultSeverity.Warning);
            sb.AppendLine("<div class='summary-bar'>");
            sb.AppendLine($"<div class='summary-pill'><span class='label'>Problèmes critiques :</span> <span class='val'>{critical}</span></div>");
            sb.AppendLine($"<div class='summary-pill'><span class='label'>Avertissements :</span> <span class='val'>{warnings}</span></div>");
            // Only enabled entries are counted, so disabled startup items are left out of this
            // number.
            sb.AppendLine($"<div class='summary-pill'><span class='label'>Programmes au démarrage :</span> <span class='val'>{startups.Count(s => s.IsEnabled)}</span></div>");
            sb.AppendLine("</div>");

            // Simple diagnosis
            var mainIssue = GetMainIssue(results);
            // Uses the same 80/60/40 bands as the score label, so the sentence always agrees with
            // the colour and label above it.
            string healthText = score >= 80 ? "Le PC est globalement sain." :
                                score >= 60 ? "Le PC fonctionne, mais quelques points peuvent améliorer le confort." :
                                score >= 40 ? "Le PC demande une intervention ciblée pour éviter que le problème empire." :
                                "Le PC nécessite une intervention prioritaire avant optimisation.";
            sb.AppendLine("<h2>À retenir</h2>");
            sb.AppendLine("<div class='grid'>");
            sb.AppendLine($"<div class='card info-box'><h3>État du PC</h3><div class='value'>{score}/100 - {HtmlEnc(scoreLabel)}</div><div class='rec'>{HtmlEnc(healthText)}</div></div>");
            // GetMainIssue returns an Ok severity only when no result is Critical, Warning or
            // Info, or when the list is empty. In those cases a single conclusion card replaces
            // the cause and action pair.
            if (mainIssue.Severity == ResultSeverity.Ok) {
                sb.AppendLine("<div class='card ok-box'><h3>Conclusion</h3><div class='value'>Aucun problème bloquant</div><div class='rec'>Aucune intervention nécessaire.</div></div>");
            }
            else {
                // Reached for Critical, Warning and Info headline issues alike. Even an Info-only
                // run therefore shows a "Cause probable" card, paired with the "Surveiller"
                // priority.
                sb.AppendLine("<div class='card warn-box'><h3>Cause probable</h3><div class='value'>" + HtmlEnc(mainIssue.Title) + "</div><div class='rec'>" + HtmlEnc(BuildSimpleCause(mainIssue)) + "</div></div>");
                sb.AppendLine("<div class='card ok-box'><h3>Action conseillée</h3><div class='value'>" + HtmlEnc(GetPriorityLabel(mainIssue)) + "</div><div class='rec'>" + HtmlEnc(BuildSimpleAction(mainIssue)) + "</div></div>");
            }
            sb.AppendLine("</div>");

            // Diagnostic results grid
            sb.AppendLine("<h2>Ce que DiagHub a vérifié</h2>");
            sb.AppendLine("<div class='grid'>");
            // Results are rendered in list order, not sorted by severity. Only the takeaway
            // section above is severity-ranked.
            foreach (var r in results)
            {
                // Critical maps to red, Warning to amber and Info to blue. Ok and any other value
                // fall back to green.
                var boxClass = r.Severity == ResultSeverity.Critical ? "bad-box" :
                               r.Severity == ResultSeverity.Warning ? "warn-box" :
                               r.Severity == ResultSeverity.Info ? "info-box" : "ok-box";
                sb.AppendLine($"<div class='card {boxClass}'>");
                sb.AppendLine($"<h3>{HtmlEnc(r.Category)}</h3>");
                sb.AppendLine($"<div class='value'>{HtmlEnc(r.Title)}</div>");
                // A Value of "-" marks a result with no measured value, and this check hides that
                // line.
                if (r.Value != "-")
                    sb.AppendLine($"<div style='color:#94a3b8;font-size:13px;margin-bottom:8px'>{HtmlEnc(r.Value)}</div>");
                sb.AppendLine($"<div class='rec'>{HtmlEnc(r.Recommendation)}</div>");
                if (!string.IsNullOrEmpty(r.SearchQuery))
                {
                    // EscapeDataString percent-encodes the query, so spaces and characters such as
                    // & or # cannot split the search URL.
                    var url = "https://www.google.com/search?q=" + Uri.EscapeDataString(r.SearchQuery);
                    sb.AppendLine($"<a class='search-link' href='{url}' target='_blank'>Rechercher sur Google →</a>");
                }
                sb.AppendLine("</div>");
            }
            sb.AppendLine("</div>");

            // Symptom scan history, oldest first; scans without a label are skipped.
            if (symptoms != null && symptoms.Count > 0) {
                sb.AppendLine("<h2>Diagnostic par symptôme</h2>");
                // OrderBy is stable, so scans with the same timestamp keep their original relative
                // order.
                var orderedSymptoms = symptoms.OrderBy(s => s.AnalyzedAt);
                foreach (var sym in orderedSymptoms) {
                    // The skip happens after sorting and before any markup, so a scan without a
                    // label leaves no empty card.
                    if (string.IsNullOrEmpty(sym.SymptomLabel)) continue;
                    var severityBox = sym.Severity == ResultSeverity.Critical ? "bad-box"
                                    : sym.Severity == ResultSeverity.Warning ? "warn-box"
                                    : sym.Severity == ResultSeverity.Info ? "info-box" : "ok-box";
                    sb.AppendLine($"<div class='card {severityBox}' style='margin-bottom:18px'>");
                    // The time format with a quoted 'h' renders as "14h05". Only the time is
                    // shown, without the date.
                    sb.AppendLine($"<h3>{HtmlEnc(sym.SymptomLabel)} · scanné à {sym.AnalyzedAt:HH'h'mm}</h3>");
                    sb.AppendLine($"<div class='value'>{HtmlEnc(sym.Verdict)}</div>");
                    if (!string.IsNullOrEmpty(sym.VerdictDetail))
                        sb.AppendLine($"<div class='rec'>{HtmlEnc(sym.VerdictDetail)}</div>");
                    if (sym.VerifiedCards != null && sym.VerifiedCards.Count > 0) {
                        sb.AppendLine("<div style='margin-top:14px;padding-top:12px;border-top:1px solid var(--cyan-line)'>");
                        sb.AppendLine("<div style='font-family:var(--mono);font-size:10px;letter-spacing:1.8px;text-transform:uppercase;color:var(--text-dim);margin-bottom:8px'>Ce qu'on a vérifié</div>");
                        sb.AppendLine("<div style='display:flex;flex-wrap:wrap;gap:8px 16px'>");
                        foreach (var v in sym.VerifiedCards) {
                            // Only Critical and Warning get their own dot colour. Info and Ok both
                            // show the green dot.
                            var dotClass = v.Severity == ResultSeverity.Critical ? "dot-bad" : v.Severity == ResultSeverity.Warning ? "dot-warn" : "dot-ok";
                            sb.AppendLine($"<span style='font-size:13px;color:var(--text)'><span class='dot {dotClass}'></span>{HtmlEnc(v.Label)}</span>");
                        }
                        sb.AppendLine("</div></div>");
                    }
                    // The advice line gets a fixed green text colour. The inline style overrides
                    // the dim .rec colour for this element only.
                    if (!string.IsNullOrEmpty(sym.Advice))
                        sb.AppendLine($"<div class='rec' style='margin-top:14px;color:#10b981'>{HtmlEnc(sym.Advice)}</div>");
                    if (!string.IsNullOrEmpty(sym.SearchQuery)) {
                        var url = "https://www.google.com/search?q=" + Uri.EscapeDataString(sym.SearchQuery);
                        sb.AppendLine($"<a class='search-link' href='{url}' target='_blank'>Rechercher sur Google →</a>");
                    }
                    sb.AppendLine("</div>");
                }
            }

            // Protection antivirale
            if (security != null && security.IsAvailable) {
                // The severity decides the accent colour and the default texts. A recognised
                // StateLabel key then replaces those texts.
                string accent, stateText, stateDetail;
                // Only Warning and Critical have their own branch. Ok, Info and any other value
                // take the green "Protégé" default.
                switch (security.State) {
                    case ResultSeverity.Warning:
                        accent = "#FBBF24";   // amber
                        // With the key "securityWatchScan" this yields "Analyse à planifier". An
                        // empty or unknown key keeps "À surveiller".
                        stateText = ResolveSecurityLabel(security.StateLabel, "À surveiller");
                        stateDetail = ResolveSecurityDetail(security.StateLabel, "Un point demande attention sur la protection Windows.");
                        break;
                    case ResultSeverity.Critical:
                        accent = "#F87171";   // red
                        stateText = ResolveSecurityLabel(security.StateLabel, "Risque détecté");
                        stateDetail = ResolveSecurityDetail(security.StateLabel, "La protection en temps réel est désactivée ou aucun antivirus actif n'est détecté.");
                        break;
                    default:
                        accent = "#34D399";   // green
                        stateText = ResolveSecurityLabel(security.StateLabel, "Protégé");
                        stateDetail = ResolveSecurityDetail(security.StateLabel, "Protection active, aucune menace récente.");
                        break;
                }

                sb.AppendLine("<h2>Protection</h2>");
                // Headline state card (wider, accent-bordered)
                sb.AppendLine($"<div class='card' style='border-left:2px solid {accent};margin-bottom:20px'>");
                sb.AppendLine("<h3>État</h3>");
                sb.AppendLine($"<div class='value' style='color:{accent}'>{HtmlEnc(stateText)}</div>");
                // ActiveProtection goes under the headline in the smaller mono meta style. HtmlEnc
                // turns a null value into an empty line.
                sb.AppendLine($"<div class='meta'>{HtmlEnc(security.ActiveProtection)}</div>");
                sb.AppendLine($"<div class='rec'>{HtmlEnc(stateDetail)}</div>");
                sb.AppendLine("</div>");

                // Hard stats grid
                sb.AppendLine("<div class='grid'>");
                // A boolean picks both the colour and the word: green "Activé" when real-time
                // protection is on, otherwise red "Désactivé".
                sb.AppendLine($"<div class='card'><h3>Temps réel</h3><div class='value' style='color:{(security.IsRealtimeOn ? "#34D399" : "#F87171")}'>{(security.IsRealtimeOn ? "Activé" : "Désactivé")}</div></div>");
                // Out-of-date signatures are shown in amber rather than red. SignaturesAge is
                // printed as supplied, underneath.
                sb.AppendLine($"<div class='card'><h3>Signatures</h3><div class='value' style='color:{(security.AreSignaturesUpToDate ? "#34D399" : "#FBBF24")}'>{(security.AreSignaturesUpToDate ? "À jour" : "Anciennes")}</div><div class='rec'>{HtmlEnc(security.SignaturesAge)}</div></div>");
                // Without a last-scan date the whole card is omitted, rather than showing an
                // unknown age.
                if (security.LastScanDate.HasValue) {
                    // TimeSpan.Days counts whole days only, so a scan 36 hours ago shows "il y a 1
                    // j".
                    int days = (DateTime.Now - security.LastScanDate.Value).Days;
                    sb.AppendLine($"<div class='card'><h3>Dernière analyse</h3><div class='value'>{HtmlEnc(security.LastScanType)}</div><div class='rec'>il y a {days} j</div></div>");
                }
                // The threat count is an integer and is written without encoding.
                sb.AppendLine($"<div class='card'><h3>Activité 30 j</h3><div class='value'>{security.ThreatCount30Days}</div><div class='rec'>menace(s) détectée(s)</div></div>");
                sb.AppendLine("</div>");

                // Recent threats table (only if there's anything to show)
                if (security.RecentThreats != null && security.RecentThreats.Count > 0) {
                    sb.AppendLine("<table><tr><th>Menace</th><th>Action</th><th>Détectée</th></tr>");
                    foreach (var t in security.RecentThreats) {
                        // A threat with no detection time shows an em dash, so the row keeps its
                        // three cells.
                        string when = t.DetectedAt.HasValue ? t.DetectedAt.Value.ToString("dd/MM/yyyy HH:mm") : "—";
                        sb.AppendLine($"<tr><td><span class='dot dot-bad'></span>{HtmlEnc(t.Name)}</td><td>{HtmlEnc(t.ActionTaken)}</td><td>{HtmlEnc(when)}</td></tr>");
                    }
                    sb.AppendLine("</table>");
                }

                // Disclaimer footnote (what we can't tell you)
                sb.AppendLine("<div style='margin-top:16px;padding:14px 16px;background:rgba(34,211,238,0.04);border-left:2px solid rgba(34,211,238,0.3);font-size:12px;color:#8FA3B8;font-style:italic'>" + HtmlEnc(security.Disclaimer) + "</div>");
            }

            // Driver errors
            if (drivers != null && drivers.ErrorDeviceCount > 0)
            {
                sb.AppendLine("<h2>Pilotes en erreur</h2>");
                sb.AppendLine("<table><tr><th>Périphérique</th></tr>");
                foreach (var d in drivers.ErrorDeviceNames)
                    sb.AppendLine($"<tr><td><span class='dot dot-bad'></span>{HtmlEnc(d)}</td></tr>");
                // The name list can be shorter than the total count. For example, a count of 12
                // with 10 names adds the row "… et 2 autre(s) périphérique(s)".
                if (drivers.ErrorDeviceCount > drivers.ErrorDeviceNames.Count)
                    sb.AppendLine($"<tr><td style='color:#94a3b8'>… et {drivers.ErrorDeviceCount - drivers.ErrorDeviceNames.Count} autre(s) périphérique(s)</td></tr>");
                sb.AppendLine("</table>");
            }

            // Startup table
            if (startups.Count > 0)
            {
                sb.AppendLine("<h2>Programmes au démarrage</h2>");
                sb.AppendLine("<table><tr><th>Nom</th><th>Éditeur</th><th>Statut</th><th>Note</th></tr>");
                // Disabled entries are filtered out. OrderByDescending on a bool puts suspicious
                // entries first. The sort is stable, so each group keeps its original order.
                foreach (var s in startups.Where(e => e.IsEnabled).OrderByDescending(e => e.IsSuspicious))
                {
                    var badge = s.IsSuspicious
                        ? "<span class='badge badge-suspicious'>Suspect</span>"
                        : "<span class='badge badge-ok'>Normal</span>";
                    sb.AppendLine($"<tr><td>{HtmlEnc(s.Name)}</td><td>{HtmlEnc(s.Publisher)}</td><td>{(s.IsEnabled ? "Activé" : "Désactivé")}</td><td>{badge}</td></tr>");
                }
                sb.AppendLine("</table>");
            }

            // System info
            sb.AppendLine("<h2>Informations système</h2>");
            sb.AppendLine("<div class='grid'>");
            // A model of "-" or an empty one hides the card. The same test guards the motherboard
            // card below.
            if (sys.MachineModel != "-" && !string.IsNullOrEmpty(sys.MachineModel))
                sb.AppendLine($"<div class='card'><h3>Modèle</h3><div class='value'>{HtmlEnc(sys.MachineModel)}</div><div class='rec'>{HtmlEnc(sys.MachineManufacturer)}</div></div>");
            if (sys.Motherboard != "-" && !string.IsNullOrEmpty(sys.Motherboard))
                sb.AppendLine($"<div class='card'><h3>Carte mère</h3><div class='value'>{HtmlEnc(sys.Motherboard)}</div></div>");
            sb.AppendLine($"<div class='card'><h3>Processeur</h3><div class='value'>{HtmlEnc(sys.Cpu)}</div><div class='rec'>{HtmlEnc(sys.CpuCores)}</div></div>");
            sb.AppendLine($"<div class='card'><h3>Mémoire (RAM)</h3><div class='value'>{HtmlEnc(sys.RamGb)}</div></div>");
            sb.AppendLine($"<div class='card'><h3>Carte graphique</h3><div class='value'>{HtmlEnc(sys.Gpu)}</div></div>");
            // HasSsd only picks the word under the storage value. False is always printed as a
            // mechanical hard drive.
            sb.AppendLine($"<div class='card'><h3>Stockage</h3><div class='value'>{HtmlEnc(sys.Storage)}</div><div class='rec'>{(sys.HasSsd ? "SSD" : "HDD mécanique")}</div></div>");
            sb.AppendLine($"<div class='card'><h3>Windows</h3><div class='value'>{HtmlEnc(sys.WindowsVersion)}</div><div class='rec'>{HtmlEnc(sys.WindowsBuild)}</div></div>");
            // Desktops without a battery get no battery card. The health, capacity and status
            // strings are printed exactly as supplied.
            if (bat.HasBattery)
                sb.AppendLine($"<div class='card'><h3>Batterie</h3><div class='value'>{HtmlEnc(bat.HealthPercent)} de santé</div><div class='rec'>Capacité : {HtmlEnc(bat.FullCapacity)} / {HtmlEnc(bat.DesignCapacity)} · {HtmlEnc(bat.Status)}</div></div>");
            sb.AppendLine("</div>");

            // Footer
            sb.AppendLine("<div class='footer'>");
            sb.AppendLine("<div class='footer-brand'>");
            // The 24 passed here matches the 24px box that .footer-brand-logo gives the icon.
            sb.AppendLine("<div class='footer-brand-logo'>" + PulseLogoSvg(24) + "</div>");
            sb.AppendLine("<div>DiagHub · Diagnostic Engine</div>");
            sb.AppendLine("</div>");
            sb.AppendLine("<div class='footer-meta'>Zéro internet · Zéro installation</div>");
            sb.AppendLine("</div>");

            sb.AppendLine("</body></html>");
            // The document is only returned here. Writing it to disk is SaveReport's job.
            return sb.ToString();
        }

        // The Pulse Node SVG, embedded inline so the report has no external asset deps.
        private static string PulseLogoSvg(double size) {
            // Attributes are single-quoted so the SVG can sit inside an interpolated verbatim
            // string without escaping. The fixed viewBox of 132 scales the drawing to whatever
            // width and height are passed in. With whole numbers such as 64 or 24, the double
            // formats without a decimal part.
            return $@"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 132 132' fill='none' width='{size}' height='{size}'>
<circle cx='66' cy='66' r='62' stroke='#22D3EE' stroke-opacity='0.55' stroke-width='1.2'/>
<circle cx='66' cy='66' r='48' stroke='#22D3EE' stroke-opacity='0.22' stroke-width='1' stroke-dasharray='2 4'/>
<line x1='66' y1='6' x2='66' y2='12' stroke='#22D3EE' stroke-width='1.2'/>
<line x1='66' y1='120' x2='66' y2='126' stroke='#22D3EE' stroke-opacity='0.5' stroke-width='1'/>
<line x1='6' y1='66' x2='12' y2='66' stroke='#22D3EE' stroke-opacity='0.5' stroke-width='1'/>
<line x1='120' y1='66' x2='126' y2='66' stroke='#22D3EE' stroke-opacity='0.5' stroke-width='1'/>
<path d='M14 66 L40 66 L46 52 L54 88 L62 46 L72 66 L82 66 L86 60 L90 66 L118 66' stroke='#22D3EE' stroke-width='2.2' stroke-linecap='round' stroke-linejoin='round'/>
<circle cx='62' cy='46' r='3.2' fill='#22D3EE'/>
</svg>";
        }

        /// <summary>
        /// Expects "#RRGGBB". A null, empty, wrong-length or non-# string returns "34,211,238",
        /// which is the cyan #22D3EE. A value of the right length with non-hex digits would throw
        /// FormatException from Convert.ToInt32.
        /// </summary>
        private static string HexToRgb(string hex) {
            if (string.IsNullOrEmpty(hex) || hex[0] != '#' || hex.Length != 7) return "34,211,238";
            // Each pair is parsed in base 16. For "#FBBF24", "FB" gives 251, "BF" gives 191 and
            // "24" gives 36, returned as "251,191,36".
            int r = Convert.ToInt32(hex.Substring(1, 2), 16);
            int g = Convert.ToInt32(hex.Substring(3, 2), 16);
            int b = Convert.ToInt32(hex.Substring(5, 2), 16);
            return r + "," + g + "," + b;
        }

        /// <summary>
        /// Takes the same inputs as GenerateReport and returns the full path of the written file.
        /// </summary>
        public static string SaveReport(SystemInfo sys, BatteryInfo bat,
            List<StartupEntry> startups, List<DiagnosticResult> results,
            DriverResult drivers = null,
            List<SymptomAnalysisResult> symptoms = null,
            SecurityInfo security = null)
        {
            // The folder name has one-second resolution. Two saves within the same second share a
            // folder, and the second save overwrites rapport.html.
            var dateStr = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            var folderPath = Path.Combine(SystemInfoService.ReportsPath, dateStr);
            // CreateDirectory also creates any missing parent folders. It does nothing if the
            // folder already exists.
            Directory.CreateDirectory(folderPath);

            var html = GenerateReport(sys, bat, startups, results, drivers, symptoms, security);
            var filePath = Path.Combine(folderPath, "rapport.html");
            // Encoding.UTF8 writes a byte-order mark, and the text is UTF-8 to match the charset
            // declared in the head. Accented French text therefore displays correctly.
            File.WriteAllText(filePath, html, Encoding.UTF8);
            return filePath;
        }

        // Map a security StateLabel key to its French text for the HTML report.
        private static string ResolveSecurityLabel(string key, string fallback) {
            if (string.IsNullOrEmpty(key)) return fallback;
            switch (key) {
                case "securityProtected":       return "Protégé";
                case "securityActivityRecent":  return "Protégé · activité récente";
                case "securityWatchSignatures": return "Signatures à mettre à jour";
                case "securityWatchScan":       return "Analyse à planifier";
                case "securityWatchActivity":   return "Activité suspecte récente";
                case "securityDisabled":        return "Protection désactivée";
                case "securityNone":            return "Aucune protection détectée";
                default:                        return fallback;
            }
        }

        /// <summary>
        /// Works like ResolveSecurityLabel for the same key set, but returns the longer advice
        /// sentence shown under the headline.
        /// </summary>
        private static string ResolveSecurityDetail(string key, string fallback) {
            if (string.IsNullOrEmpty(key)) return fallback;
            switch (key) {
                case "securityProtected":       return "Protection active, aucune menace récente.";
                case "securityActivityRecent":  return "Quelques menaces ont été traitées récemment. La protection a bien fait son travail.";
                case "securityWatchSignatures": return "Les définitions antivirus ont plus d'une semaine. Ouvrir Sécurité Windows et lancer une mise à jour.";
                case "securityWatchScan":       return "Aucune analyse récente. Une analyse rapide hebdomadaire est recommandée.";
                case "securityWatchActivity":   return "Plusieurs menaces ont été détectées récemment. Lancer une analyse rapide pour vérifier que tout est nettoyé.";
                case "securityDisabled":        return "La protection en temps réel est désactivée. La réactiver dans Sécurité Windows.";
                case "securityNone":            return "Aucun antivirus actif détecté. Ouvrir Sécurité Windows : sans protection, le PC est vulnérable.";
                default:                        return fallback;
            }
        }

        /// <summary>
        /// Null or empty input becomes "", so optional fields never print "null".
        /// </summary>
        private static string HtmlEnc(string input)
        {
            if (string.IsNullOrEmpty(input)) return "";
            // The ampersand must be replaced first. Otherwise the "&" inside "&lt;" would be
            // encoded again, and "<" would come out as "&amp;lt;".
            return input
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;");
        }

        /// <summary>
        /// Returns the single most severe result. Ties go to whichever comes first in the list,
        /// because OrderBy is stable.
        /// </summary>
        private static DiagnosticResult GetMainIssue(List<DiagnosticResult> results) {
            // The rank runs Critical 0, Warning 1, Info 2, and everything else 3. For example,
            // with [Info A, Warning B, Warning C], B is chosen.
            DiagnosticResult issue = results.OrderBy(r =>
                r.Severity == ResultSeverity.Critical ? 0 :
                r.Severity == ResultSeverity.Warning ? 1 :
                r.Severity == ResultSeverity.Info ? 2 : 3).FirstOrDefault();
            // An empty results list produces a placeholder Ok result, so callers can read Severity
            // and Title without checking for null.
            if (issue == null) {
                issue = new DiagnosticResult();
                issue.Title = "Aucun problème majeur";
                issue.Recommendation = "Continuer l'entretien habituel.";
                issue.Severity = ResultSeverity.Ok;
            }
            return issue;
        }

        /// <summary>
        /// Prefers the result's measured Value as the cause. If Value is empty or "-", it falls
        /// back to a sentence naming the category.
        /// </summary>
        private static string BuildSimpleCause(DiagnosticResult issue) {
            if (issue.Severity == ResultSeverity.Ok) return "Aucune cause bloquante détectée pendant cette analyse.";
            if (!string.IsNullOrEmpty(issue.Value) && issue.Value != "-") return issue.Value;
            return "Le point le plus faible détecté est dans la catégorie " + issue.Category + ".";
        }

        /// <summary>
        /// Returns the result's own recommendation when one exists, otherwise a generic "no urgent
        /// action" text.
        /// </summary>
        private static string BuildSimpleAction(DiagnosticResult issue) {
            if (!string.IsNullOrEmpty(issue.Recommendation)) return issue.Recommendation;
            return "Aucune action urgente.";
        }

        /// <summary>
        /// Maps severity to an action label: Critical gives "Traiter maintenant", Warning
        /// "Planifier l'intervention", Info "Surveiller", and anything else "Entretien normal".
        /// </summary>
        private static string GetPriorityLabel(DiagnosticResult issue) {
            if (issue.Severity == ResultSeverity.Critical) return "Traiter maintenant";
            if (issue.Severity == ResultSeverity.Warning) return "Planifier l'intervention";
            if (issue.Severity == ResultSeverity.Info) return "Surveiller";
            return "Entretien normal";
        }
    }
}

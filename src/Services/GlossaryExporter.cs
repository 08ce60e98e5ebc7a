/*
 * Builds a JSON document by hand from the glossary held in GlossaryService, writes it to
 * glossary-export.json and returns the file's full path. ExportToJson fills one StringBuilder in a
 * fixed order. It writes a meta object (assembly version, UTC export time, term count, category
 * list) and then a terms array. Each entry's tips go through AppendCareTipsArray, and every string
 * value goes through QuoteString, which adds the quotes and the JSON escapes. Nothing is kept
 * between calls: each export rebuilds the whole text and replaces any file already at that path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Export un JSON versionné du glossaire complet (GlossaryService) pour les
    /// utilisateurs qui veulent archiver, partager ou réutiliser les définitions
    /// ailleurs (note, doc, autre logiciel).
    ///
    /// Format : schéma simple avec meta (version + date + count + categories) et
    /// terms (array d'objets GlossaryEntry sérialisés manuellement sans dépendance
    /// externe — ni System.Text.Json ni Newtonsoft, pour rester .NET Framework 4.8).
    /// </summary>
    internal static class GlossaryExporter
    {
        public const string DefaultFileName = "glossary-export.json";

        public static string ExportToJson(string outputDirectory = null)
        {
            // Only null selects the default folder; an empty string passes through and makes
            // Directory.CreateDirectory throw ArgumentException.
            if (outputDirectory == null)
                outputDirectory = SystemInfoService.UserDataPath;
            // Creates the folder and any missing parents, and does nothing if it already exists,
            // so the write at the end always has a target directory.
            Directory.CreateDirectory(outputDirectory);

            string filePath = Path.Combine(outputDirectory, DefaultFileName);

            var sb = new StringBuilder();
            sb.Append("{\n");

            // META
            sb.Append("  \"meta\": {\n");
            // GetName().Version can be null, so the fallback keeps the value a quoted string
            // rather than the JSON literal null.
            sb.Append("    \"version\": ").Append(QuoteString(typeof(GlossaryExporter).Assembly.GetName().Version?.ToString() ?? "unknown")).Append(",\n");
            sb.Append("    \"exportedAt\": ").Append(QuoteString(DateTime.UtcNow.ToString("o"))).Append(",\n");
            sb.Append("    \"totalCount\": ").Append(GlossaryService.All().Count).Append(",\n");
            sb.Append("    \"categories\": [");
            var cats = GlossaryService.Categories().ToList();
            for (int i = 0; i < cats.Count; i++)
            {
                // The separator goes before every item except the first, so no trailing comma
                // appears; with no categories the output is just [].
                if (i > 0) sb.Append(", ");
                sb.Append(QuoteString(cats[i]));
            }
            sb.Append("]\n");
            sb.Append("  },\n");

            // TERMS
            sb.Append("  \"terms\": [\n");
            // This ordinal category order can differ from the order of the meta list built by
            // Categories(). "Énergie" starts with U+00C9, so its terms come after every category
            // that starts with a plain ASCII letter, even if the meta list places it elsewhere.
            var terms = GlossaryService.All()
                .OrderBy(e => e.Category, StringComparer.Ordinal)
                .ThenBy(e => e.Priority)
                .ThenBy(e => e.Term, StringComparer.OrdinalIgnoreCase)
                .ToList();
            for (int i = 0; i < terms.Count; i++)
            {
                var e = terms[i];
                sb.Append("    {\n");
                sb.Append("      \"key\": ").Append(QuoteString(e.Key)).Append(",\n");
                sb.Append("      \"term\": ").Append(QuoteString(e.Term)).Append(",\n");
                sb.Append("      \"fr\": ").Append(QuoteString(e.Fr)).Append(",\n");
                sb.Append("      \"en\": ").Append(QuoteString(e.En)).Append(",\n");
                sb.Append("      \"whyDiagHub\": ").Append(QuoteString(e.WhyDiagHub)).Append(",\n");
                sb.Append("      \"category\": ").Append(QuoteString(e.Category)).Append(",\n");
                sb.Append("      \"isEssential\": ").Append(e.IsEssential ? "true" : "false").Append(",\n");
                sb.Append("      \"priority\": ").Append(e.Priority).Append(",\n");
                sb.Append("      \"icon\": ").Append(QuoteString(e.Icon)).Append(",\n");
                sb.Append("      \"careTips\": ");
                AppendCareTipsArray(sb, e.CareTips);
                sb.Append("\n    }");
                if (i < terms.Count - 1) sb.Append(",");
                sb.Append("\n");
            }
            sb.Append("  ]\n");
            sb.Append("}\n");

            // Writes UTF-8 without a byte order mark and overwrites any existing file. Accented
            // text and emoji icons are stored as raw UTF-8 bytes, because QuoteString leaves them
            // unescaped.
            File.WriteAllText(filePath, sb.ToString(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
            return filePath;
        }

        private static void AppendCareTipsArray(StringBuilder sb, List<CareTip> tips)
        {
            // Null and empty tip lists both become [] on the same line, so every term gets an
            // array for careTips, never null.
            if (tips == null || tips.Count == 0)
            {
                sb.Append("[]");
                return;
            }
            sb.Append("[\n");
            for (int i = 0; i < tips.Count; i++)
            {
                var t = tips[i];
                sb.Append("        {");
                sb.Append("\"fr\": ").Append(QuoteString(t.Fr)).Append(", ");
                sb.Append("\"en\": ").Append(QuoteString(t.En)).Append(", ");
                sb.Append("\"source\": ").Append(QuoteString(t.Source)).Append(", ");
                sb.Append("\"isMyth\": ").Append(t.IsMyth ? "true" : "false");
                sb.Append("}");
                if (i < tips.Count - 1) sb.Append(",");
                sb.Append("\n");
            }
            sb.Append("      ]");
        }

        internal static string QuoteString(string s)
        {
            // A null string becomes the bare JSON literal null, without quotes; this is how unset
            // Fr, En, WhyDiagHub, Icon or Source values appear in the output.
            if (s == null) return "null";
            var sb = new StringBuilder(s.Length + 4);
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20)
                            sb.AppendFormat("\\u{0:x4}", (int)c);
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }
    }
}

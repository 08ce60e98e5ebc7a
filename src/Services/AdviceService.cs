/*
 * Supplies per-card advice actions downloaded as JSON from a remote endpoint, cached in a file
 * under the user data folder and held in memory in _cards. EnsureLoadedAsync runs once per
 * process: a cache file younger than 24 hours is loaded at once and refreshed in the background,
 * otherwise the endpoint is fetched with a 3-second timeout, and on failure a cache of any age is
 * used. The JSON is parsed by hand with bracket matching rather than a JSON library, into a map
 * from card key to actions. GetAdvice then filters a card's actions by each action's condition
 * string, evaluated against a SystemInfo snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DiagHubv2.Models;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Service de conseils distants pour les cartes de Solutions.
    /// Charge les conseils depuis le serveur au démarrage
    /// et les met en cache local 24h.
    /// </summary>
    internal static class AdviceService
    {
        private const string AdviceEndpoint = "https://diaghub-feedback.example/advice";
        /// <summary>
        /// Age is checked against the cache file's last write time, not a timestamp inside the
        /// JSON.
        /// </summary>
        private static readonly TimeSpan CacheTtl = TimeSpan.FromHours(24);
        /// <summary>
        /// Applied to both the connection and the read timeout in DownloadAsync.
        /// </summary>
        private const int FetchTimeoutMs = 3000;

        // Structure d'un conseil
        internal sealed class AdviceAction
        {
            public string Label { get; set; }
            public string Target { get; set; }
            public string Description { get; set; }
            /// <summary>
            /// Null when absent from the JSON, which EvaluateCondition treats as always true.
            /// </summary>
            public string Condition { get; set; }
        }

        // Cache en mémoire au lancement de l'app
        private static Dictionary<string, List<AdviceAction>> _cards = new Dictionary<string, List<AdviceAction>>();
        private static bool _loaded = false;

        /// <summary>
        /// Charge les conseils de manière asynchrone. Si déjà chargés, renvoie sans rien faire.
        /// </summary>
        internal static async Task EnsureLoadedAsync()
        {
            if (_loaded) return;
            // Set before any await, so later calls return immediately even while the first load is
            // still running or after it failed.
            _loaded = true;

            try
            {
                // Si le cache local existe et est frais (< 24h), utilise-le directement
                if (TryLoadFromCacheIfFresh())
                {
                    // Vérifie en arrière-plan pour mettre à jour le cache (non-bloquant)
                    _ = RefreshInBackground();
                    return;
                }

                // Cache absent ou périmé : fetch avec timeout
                await FetchAndCacheAsync();
            }
            catch
            {
                // En cas d'erreur (offline, timeout), retente le cache local, même périmé
                TryLoadFromCacheIfFresh(anyAge: true);
            }
        }

        /// <summary>
        /// Renvoie les conseils applicables pour une carte, filtrés par les conditions.
        /// </summary>
        internal static List<AdviceAction> GetAdvice(string cardKey, SystemInfo sys)
        {
            // Unknown card keys yield a new empty list, never null.
            if (_cards == null || !_cards.TryGetValue(cardKey, out var actions))
                return new List<AdviceAction>();

            // Filtre les conditions
            var filtered = new List<AdviceAction>();
            foreach (var action in actions)
            {
                if (EvaluateCondition(action.Condition, sys))
                {
                    // Copies are returned without Condition, so callers cannot change the cached
                    // actions.
                    filtered.Add(new AdviceAction
                    {
                        Label = action.Label,
                        Target = action.Target,
                        Description = action.Description
                    });
                }
            }
            return filtered;
        }

        // ═════════════════════════════════════════════════════════════════════
        // CACHE LOCAL
        // ═════════════════════════════════════════════════════════════════════

        private static string CachePath => System.IO.Path.Combine(SystemInfoService.UserDataPath, "advice-cache.json");

        private static bool TryLoadFromCacheIfFresh(bool anyAge = false)
        {
            try
            {
                if (!File.Exists(CachePath)) return false;
                // With anyAge true only existence matters; e.g. a file written 30 hours ago is
                // rejected normally and accepted here.
                if (!anyAge && DateTime.UtcNow - File.GetLastWriteTimeUtc(CachePath) > CacheTtl) return false;
                // A readable but unparsable file still returns true, with an empty or partial map.
                _cards = ParseAdviceJson(File.ReadAllText(CachePath));
                return true;
            }
            catch { return false; }
        }

        private static async Task RefreshInBackground()
        {
            try { await FetchAndCacheAsync(); } catch { /* silent fail */ }
        }

        private static async Task FetchAndCacheAsync()
        {
            string json = await DownloadAsync(AdviceEndpoint);
            // An empty body leaves _cards and the cache file unchanged.
            if (string.IsNullOrWhiteSpace(json)) return;

            // Memory is updated before the file write, so a failed write still leaves the fresh
            // advice in use.
            _cards = ParseAdviceJson(json);

            // Sauvegarde le cache
            try
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(CachePath));
                // The raw downloaded text is stored, so the next start parses the cache exactly as
                // it parsed the download.
                File.WriteAllText(CachePath, json, Encoding.UTF8);
            }
            catch { /* silent fail */ }
        }

        // ═════════════════════════════════════════════════════════════════════
        // HTTP
        // ═════════════════════════════════════════════════════════════════════

        private static async Task<string> DownloadAsync(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = FetchTimeoutMs;
            request.ReadWriteTimeout = FetchTimeoutMs;
            request.UserAgent = "DiagHub-Advice/1.0";

            // ServicePointManager settings are process-wide, so this also applies to later
            // connections made through it elsewhere.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;

            using (var response = (HttpWebResponse)await request.GetResponseAsync())
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return await reader.ReadToEndAsync();
            }
        }

        // ═════════════════════════════════════════════════════════════════════
        // PARSING JSON (manuel)
        // ═════════════════════════════════════════════════════════════════════

        /// <summary>
        /// Parse le JSON : { version, updated_at, cards: { thermal: [...], disk: [...], ... } }
        /// Retourne un dictionnaire { cardKey → [actions] }
        /// </summary>
        private static Dictionary<string, List<AdviceAction>> ParseAdviceJson(string json)
        {
            var result = new Dictionary<string, List<AdviceAction>>();

            try
            {
                // Chercher le champ "cards"
                int cardsIdx = json.IndexOf("\"cards\"", StringComparison.Ordinal);
                if (cardsIdx < 0) return result;

                // Trouver l'objet cards { ... }
                int objStart = json.IndexOf('{', cardsIdx);
                if (objStart < 0) return result;

                // FindMatching skips braces inside string values, so a description containing "}"
                // does not end the block early.
                int objEnd = FindMatching(json, objStart, '{', '}');
                if (objEnd < 0) return result;

                // Inner text without the outer braces, e.g. "thermal":[...],"disk":[...].
                string cardsBlock = json.Substring(objStart + 1, objEnd - objStart - 1);

                // Parser chaque paire key:[array]
                int pos = 0;
                while (pos < cardsBlock.Length)
                {
                    // Trouver une clé en cherchant le prochain '"'
                    int keyStart = cardsBlock.IndexOf('"', pos);
                    if (keyStart < 0) break;

                    int keyEnd = cardsBlock.IndexOf('"', keyStart + 1);
                    if (keyEnd < 0) break;

                    string cardKey = cardsBlock.Substring(keyStart + 1, keyEnd - keyStart - 1);

                    // Trouver le tableau [...] qui suit
                    int arrStart = cardsBlock.IndexOf('[', keyEnd);
                    if (arrStart < 0) break;

                    int arrEnd = FindMatching(cardsBlock, arrStart, '[', ']');
                    if (arrEnd < 0) break;

                    string arrContent = cardsBlock.Substring(arrStart + 1, arrEnd - arrStart - 1);
                    // A repeated key overwrites the earlier array's actions.
                    result[cardKey] = ParseActionsArray(arrContent);

                    pos = arrEnd + 1;
                }
            }
            catch
            {
                // En cas d'erreur de parsing, retourne ce qui a été lu
            }

            // Entries added before an exception are kept, so malformed JSON gives a partial map
            // rather than nothing.
            return result;
        }

        private static List<AdviceAction> ParseActionsArray(string arr)
        {
            var outList = new List<AdviceAction>();
            int pos = 0;

            while (pos < arr.Length)
            {
                // Each top-level object in the array becomes one action; nested objects fall
                // inside its matched braces and are not treated separately.
                int objStart = arr.IndexOf('{', pos);
                if (objStart < 0) break;

                int objEnd = FindMatching(arr, objStart, '{', '}');
                if (objEnd < 0) break;

                string objContent = arr.Substring(objStart + 1, objEnd - objStart - 1);
                // Missing text fields become "", while a missing condition stays null.
                var action = new AdviceAction
                {
                    Label = ExtractStringField(objContent, "label") ?? "",
                    Target = ExtractStringField(objContent, "target") ?? "",
                    Description = ExtractStringField(objContent, "description") ?? "",
                    Condition = ExtractStringField(objContent, "condition")
                };

                outList.Add(action);
                pos = objEnd + 1;
            }

            return outList;
        }

        private static string ExtractStringField(string obj, string name)
        {
            // Finds the first occurrence of the quoted name, then the value's opening quote after
            // the following colon.
            int idx = obj.IndexOf("\"" + name + "\"", StringComparison.Ordinal);
            if (idx < 0) return null;

            int colonIdx = obj.IndexOf(':', idx);
            if (colonIdx < 0) return null;

            int valStart = obj.IndexOf('"', colonIdx);
            if (valStart < 0) return null;

            var value = new StringBuilder();
            for (int i = valStart + 1; i < obj.Length; i++)
            {
                char c = obj[i];
                // Escapes \n, \t and \r are decoded; any other escaped character is taken
                // literally, so \" gives " and \\ gives \.
                if (c == '\\' && i + 1 < obj.Length)
                {
                    char next = obj[i + 1];
                    if (next == 'n') value.Append('\n');
                    else if (next == 't') value.Append('\t');
                    else if (next == 'r') value.Append('\r');
                    else value.Append(next);
                    i++;
                    continue;
                }
                if (c == '"') return value.ToString();
                value.Append(c);
            }
            // An unterminated value returns everything up to the end of the object text.
            return value.ToString();
        }

        /// <summary>
        /// start must point at an open character; returns the index of its matching close, or -1 if
        /// the text ends first. Example: for {"a":"}"} from 0 the quoted brace is skipped and 8 is
        /// returned.
        /// </summary>
        private static int FindMatching(string s, int start, char open, char close)
        {
            int depth = 0;
            bool inString = false;
            for (int i = start; i < s.Length; i++)
            {
                char c = s[i];
                if (inString)
                {
                    // Skips the character after a backslash so an escaped quote does not end the
                    // string.
                    if (c == '\\') { i++; continue; }
                    if (c == '"') inString = false;
                    continue;
                }
                if (c == '"') { inString = true; continue; }
                if (c == open) depth++;
                else if (c == close)
                {
                    depth--;
                    if (depth == 0) return i;
                }
            }
            return -1;
        }

        // ═════════════════════════════════════════════════════════════════════
        // ÉVALUATION DES CONDITIONS
        // ═════════════════════════════════════════════════════════════════════

        private static bool EvaluateCondition(string cond, SystemInfo sys)
        {
            // No condition, or no system information, means the action always applies.
            if (string.IsNullOrWhiteSpace(cond)) return true;
            if (sys == null) return true;

            // All parts must pass; e.g. "ssd:false && ram_lt:8" with no SSD and RamGb "16 Go"
            // fails on 16 >= 8.
            var parts = cond.Split(new[] { "&&" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var part in parts)
            {
                var trimmed = part.Trim();
                // Parse "field:value"
                int colonIdx = trimmed.IndexOf(':');
                // Parts without a field name before a colon are ignored, as are unknown fields in
                // the switch below, so they never exclude an action.
                if (colonIdx <= 0) continue;

                var field = trimmed.Substring(0, colonIdx).Trim().ToLowerInvariant();
                var value = trimmed.Substring(colonIdx + 1).Trim().ToLowerInvariant();

                switch (field)
                {
                    case "ssd":
                        // "ssd:false" → vrai si off ; "ssd:true" → vrai si on
                        if ((sys.HasSsd ? "true" : "false") != value) return false;
                        break;

                    case "ram_lt":
                    case "ram_gte":
                        // "ram_lt" exige une RAM connue (> 0)
                        int ramGb = ParseRamGb(sys.RamGb);
                        // A non-numeric bound becomes 0: ram_lt then always fails and ram_gte
                        // always passes.
                        int compareVal = int.TryParse(value, out var cv) ? cv : 0;
                        // ram_lt:8 passes only for 1 to 7 GB; ram_gte:8 passes for 8 GB or more
                        // and fails when RAM is unknown (0).
                        if (field == "ram_lt" ? (ramGb <= 0 || ramGb >= compareVal) : ramGb < compareVal) return false;
                        break;

                    case "vram_lt":
                    case "vram_gte":
                        // "vram_lt" exige une VRAM connue (> 0)
                        int vramGb = sys.VramGb;
                        int cmpVram = int.TryParse(value, out var cv2) ? cv2 : 0;
                        // Same rule for VRAM: vram_lt:4 passes for 1 to 3 GB, vram_gte:4 for 4 GB
                        // or more.
                        if (field == "vram_lt" ? (vramGb <= 0 || vramGb >= cmpVram) : vramGb < cmpVram) return false;
                        break;

                    case "igpu":
                        // "igpu:true" → Intel ou Vega ; "igpu:false" → NVIDIA ou AMD discret
                        bool hasIntegratedGpu = !string.IsNullOrEmpty(sys.Gpu) &&
                            (sys.Gpu.IndexOf("intel", StringComparison.OrdinalIgnoreCase) >= 0 ||
                             sys.Gpu.IndexOf("uhd", StringComparison.OrdinalIgnoreCase) >= 0 ||
                             sys.Gpu.IndexOf("iris", StringComparison.OrdinalIgnoreCase) >= 0 ||
                             sys.Gpu.IndexOf("vega", StringComparison.OrdinalIgnoreCase) >= 0);
                        // Values other than "true" or "false" never match, so the action is
                        // excluded.
                        if ((hasIntegratedGpu ? "true" : "false") != value) return false;
                        break;
                }
            }

            return true;
        }

        private static int ParseRamGb(string ramStr)
        {
            if (string.IsNullOrEmpty(ramStr)) return 0;
            // "16 Go" → 16
            var numbers = new StringBuilder();
            foreach (var c in ramStr)
            {
                if (char.IsDigit(c)) numbers.Append(c);
            }
            // Digits are concatenated, e.g. "16 Go" gives 16; no digits, or a number too large for
            // int, gives 0.
            return int.TryParse(numbers.ToString(), out var v) ? v : 0;
        }
    }
}

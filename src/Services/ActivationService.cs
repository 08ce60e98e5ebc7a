/*
 * Checks and records a one-time activation of this machine: a 6-character code is normalised and
 * checked locally, sent to a remote endpoint together with a hardware fingerprint, and on
 * acceptance stored under the current user's registry key. IsActivated, GetActivatedCode and
 * IsFingerprintValid only read those stored values, ClearActivation removes them, and
 * IsActiveOnServer asks the server whether a code is still active. The fingerprint is recomputed
 * on each call from WMI data and the machine name, so IsFingerprintValid detects a change of
 * processor, host name or C: volume serial since activation. Read and network failures are
 * swallowed and mapped to fixed return values.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace DiagHubv2.Services
{
    public static class ActivationService
    {
        // Alphabet sans caractères ambigus (0/O, 1/I/L retirés).
        private const string Alphabet = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";
        /// <summary>
        /// Length after dashes and spaces are removed, so "AB3-K7P" counts as 6.
        /// </summary>
        private const int    TotalLen = 6; // codes : 6 caractères
        /// <summary>
        /// Relative to HKEY_CURRENT_USER, so activation is per Windows user; holds the values
        /// Activated, ActivatedWith and MachineFingerprint.
        /// </summary>
        private const string RegKey   = @"SOFTWARE\DiagHub";

        /// <summary>True si cet appareil a déjà été activé une fois (persisté dans la registry).</summary>
        public static bool IsActivated()
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(RegKey);
                // Only the exact string "1" counts; a missing key or value gives null and so
                // false.
                return key?.GetValue("Activated")?.ToString() == "1";
            }
            catch { return false; }
        }

        /// <summary>Code d'activation avec lequel cet appareil a été activé.</summary>
        public static string GetActivatedCode()
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(RegKey);
                return key?.GetValue("ActivatedWith")?.ToString() ?? "";
            }
            catch { return ""; }
        }

        // ── Fingerprint machine ───────────────────────────────────────────────

        public static string GetMachineFingerprint()
        {
            try
            {
                // GetWmiFirst returns null on any WMI failure, so a missing part becomes an empty
                // segment rather than an exception.
                var cpu      = GetWmiFirst("Win32_Processor",    "Name", "") ?? "";
                var hostname = Environment.MachineName ?? "";
                var disk     = GetWmiFirst("Win32_LogicalDisk",  "VolumeSerialNumber", "WHERE DeviceID='C:'") ?? "";
                // The separator keeps parts apart: "AB" then "C" hashes differently from "A" then
                // "BC".
                var combined = $"{cpu}|{hostname}|{disk}";
                using var sha = SHA256.Create();
                // Keeps the first 8 of the 32 hash bytes and drops BitConverter's dashes, giving
                // 16 uppercase hex characters, e.g. "3F-A0-..." becomes "3FA0...".
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(combined)), 0, 8).Replace("-", "");
            }
            catch { return "unknown"; }
        }

        public static bool IsFingerprintValid()
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(RegKey);
                var stored = key?.GetValue("MachineFingerprint")?.ToString();
                // No stored fingerprint means the activation was stored without one, which is
                // accepted.
                if (string.IsNullOrEmpty(stored)) return true; // ancienne installation
                return stored == GetMachineFingerprint();
            }
            catch { return true; }
        }

        // ── Activation serveur (code à usage unique, 1 code = 1 appareil) ────

        private const string WorkerBase     = "https://diaghub-activations.example";
        private const string WorkerUrl      = "https://diaghub-activations.example/activate";
        private const string WorkerIsActive = "https://diaghub-activations.example/is-active";

        /// <summary>
        /// Returns (false, "") for blank input so the caller can show no message; any other failure
        /// carries a user-facing French message.
        /// </summary>
        public static (bool ok, string error) ValidateAndActivate(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return (false, "");

            // Normalisation example: " ab c-234 " becomes "ABC234", which passes both checks
            // below.
            var code = input.Trim().ToUpperInvariant().Replace("-", "").Replace(" ", "");

            if (code.Length != TotalLen)
                return (false, "Code invalide : vérifie et réessaie.");

            // Rejects characters outside Alphabet, e.g. "ABC1O2" fails on 1 and O.
            if (!code.All(c => Alphabet.IndexOf(c) >= 0))
                return (false, "Code invalide : vérifie et réessaie.");

            var fingerprint = GetMachineFingerprint();
            // The status "taken", "invalid" or "error" means rejection; anything else, including
            // "ok" and unknown values, falls through to success.
            var (status, takenHost) = ActivateWithServer(code, fingerprint);

            if (status == "taken")
                return (false, "Ce code est déjà utilisé sur un autre appareil.\nContacte l'administrateur pour obtenir un accès.");

            if (status == "invalid")
                return (false, "Code invalide : vérifie et réessaie.");

            if (status == "error")
                return (false, "Connexion au serveur impossible.\nUne connexion internet est requise pour l'activation.");

            // Persist swallows registry errors, so success is reported even if nothing was stored.
            Persist(code, fingerprint);
            return (true, "");
        }

        private static (string status, string hostname) ActivateWithServer(string code, string fingerprint)
        {
            try
            {
                var cpu      = GetWmiFirst("Win32_Processor",      "Name",               "") ?? "";
                var ramBytes = GetWmiFirst("Win32_ComputerSystem", "TotalPhysicalMemory","") ?? "0";
                // Integer division truncates: 17179869184 bytes gives "16", 8000000000 gives "7";
                // an unparsable value gives "0".
                var ramGb    = long.TryParse(ramBytes, out var rb) ? (rb / (1024L * 1024 * 1024)).ToString() : "0";
                var osStr    = Environment.OSVersion.ToString();
                var hostname = Environment.MachineName;

                // JSON is built by hand; Esc escapes backslashes and quotes in each value so a
                // hostname or CPU name containing them keeps the body well formed.
                var body = "{\"code\":\"" + Esc(code) + "\",\"fingerprint\":\"" + Esc(fingerprint) + "\",\"hostname\":\"" + Esc(hostname) + "\",\"cpu\":\"" + Esc(cpu) + "\",\"ram_gb\":\"" + Esc(ramGb) + "\",\"os\":\"" + Esc(osStr) + "\"}";

                // WebClient jette une WebException en cas de HTTP 403 (code déjà pris).
                // On récupère quand même le corps de la réponse pour informer l'utilisateur.
                using var client = new System.Net.WebClient();
                client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                string response;
                try
                {
                    // Non-403 HTTP errors and network failures throw out of this block and reach
                    // the outer catch, which reports "error".
                    response = client.UploadString(WorkerUrl, "POST", body);
                }
                catch (System.Net.WebException ex) when (ex.Response is System.Net.HttpWebResponse errResp
                    && errResp.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    using var stream = errResp.GetResponseStream()!;
                    using var reader = new System.IO.StreamReader(stream);
                    response = reader.ReadToEnd();
                    // A 403 without a readable status is treated as "taken".
                    var status0  = ExtractJsonString(response, "status") ?? "taken";
                    var hostname0 = ExtractJsonString(response, "hostname");
                    return (status0, hostname0 ?? "");
                }

                // A successful body without a status field counts as "ok".
                var status = ExtractJsonString(response, "status") ?? "ok";
                return (status, "");
            }
            catch
            {
                return ("error", "");
            }
        }

        private static string? ExtractJsonString(string json, string key)
        {
            // Matches only the compact form "key":"value" with no whitespace around the colon; the
            // value ends at the next quote character.
            var pat = "\"" + key + "\":\"";
            var idx = json.IndexOf(pat, StringComparison.Ordinal);
            if (idx < 0) return null;
            idx += pat.Length;
            var end = json.IndexOf('"', idx);
            return end < 0 ? null : json.Substring(idx, end - idx);
        }

        private static void Persist(string code, string fingerprint)
        {
            try
            {
                // CreateSubKey opens the key, or creates it if absent.
                using var key = Registry.CurrentUser.CreateSubKey(RegKey)!;
                key.SetValue("Activated",         "1");
                key.SetValue("ActivatedWith",     code);
                key.SetValue("MachineFingerprint", fingerprint);
            }
            catch { }
        }

        /// <summary>Efface l'activation locale (registre).</summary>
        public static void ClearActivation()
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(RegKey, writable: true);
                // throwOnMissingValue false makes clearing an already cleared key a no-op; the key
                // itself is kept.
                key?.DeleteValue("Activated",         throwOnMissingValue: false);
                key?.DeleteValue("ActivatedWith",     throwOnMissingValue: false);
                key?.DeleteValue("MachineFingerprint",throwOnMissingValue: false);
            }
            catch { }
        }

        /// <summary>Vérifie côté serveur que le code est toujours actif (pas révoqué). True si actif, true aussi si serveur injoignable (fail open).</summary>
        public static bool IsActiveOnServer(string code)
        {
            try
            {
                using var client = new System.Net.WebClient();
                var response = client.DownloadString($"{WorkerBase}/is-active?code={Uri.EscapeDataString(code)}");
                // Only the exact text "active":false marks a code as revoked; any other body
                // counts as active.
                return !response.Contains("\"active\":false");
            }
            catch { return true; }
        }

        private static string? GetWmiFirst(string cls, string prop, string where = "")
        {
            try
            {
                // Builds WQL such as "SELECT Name FROM Win32_Processor"; Trim removes the trailing
                // space left when where is empty.
                using var q = new System.Management.ManagementObjectSearcher($"SELECT {prop} FROM {cls} {where}".Trim());
                // Returns the first result's property, trimmed; no results or any exception yields
                // null.
                foreach (System.Management.ManagementObject o in q.Get())
                    return o[prop]?.ToString()?.Trim();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added for a quote is
        /// not doubled again: a"b\c becomes a\"b\\c.
        /// </summary>
        private static string Esc(string s) => (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}

/*
 * Measures latency, then download and upload speed, on one background task, and reports each step
 * through Progress. Start creates the shared cancellation source under the lock. Run then calls
 * MeasureLatency and MeasureThroughput twice, in that order, and ends with one final Done, Idle or
 * Error report. Cancel shares _cts and _current with the running task through the same lock, so it
 * can both flag the token and abort whatever request is open at that moment.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Test de débit contre le serveur Cloudflare le plus proche : latence (quelques petites
    /// requêtes), puis téléchargement (__down) et envoi (__up), chacun mesuré sur une durée fixe
    /// et plafonné en volume (~330 Mo au plus). Progress est levé hors du thread UI, avec un
    /// objet neuf à chaque fois.
    /// </summary>
    internal static class SpeedTestService
    {
        private const string BaseUrl = "https://speed.cloudflare.com";
        private const int LatencySamples = 5;
        private static readonly TimeSpan PhaseDuration = TimeSpan.FromSeconds(10);
        /// <summary>
        /// The caps bound the volume on fast lines: at 1 Gbps, 250 MB downloads in about 2 s, so
        /// the phase ends on the cap well before the 10-second duration.
        /// </summary>
        private const long DownloadCapBytes = 250L * 1000 * 1000;
        private const long UploadCapBytes = 80L * 1000 * 1000;
        private const int RequestBytes = 25 * 1000 * 1000;   // volume d'une requête __down / __up
        private const int ReportEveryMs = 200;
        private const int TimeoutMs = 10000;

        private static readonly object _lock = new object();
        private static CancellationTokenSource _cts;
        private static HttpWebRequest _current;   // requête en cours, coupée par Cancel

        public static event EventHandler<SpeedProgress> Progress;

        public static bool IsRunning { get { lock (_lock) return _cts != null; } }

        public static void Start()
        {
            CancellationTokenSource cts;
            lock (_lock)
            {
                if (_cts != null) return;
                cts = _cts = new CancellationTokenSource();
            }
            // The task is given the local copy's token, so it never reads the shared field outside
            // the lock.
            Task.Run(() => Run(cts.Token));
        }

        public static void Cancel()
        {
            lock (_lock)
            {
                _cts?.Cancel();
                // Aborting the open request makes its blocking GetResponse, Read or Write throw,
                // so a stalled phase stops without waiting for its timeout.
                _current?.Abort();
            }
        }

        private static void Run(CancellationToken ct)
        {
            int latency = -1;
            double down = 0, up = 0;
            SpeedProgress last;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                Raise(new SpeedProgress { Phase = SpeedPhase.Latency });
                latency = MeasureLatency(ct);
                // Download passes 0; the upload phase gets the finished download rate so that its
                // reports keep showing it.
                down = MeasureThroughput(SpeedPhase.Download, latency, 0, ct);
                up = MeasureThroughput(SpeedPhase.Upload, latency, down, ct);
                last = new SpeedProgress { Phase = SpeedPhase.Done, LatencyMs = latency, DownloadMbps = down, UploadMbps = up };
            }
            catch (Exception ex)
            {
                // Cancel coupe la requête en cours : l'exception qui en sort ramène à Idle.
                last = ct.IsCancellationRequested
                    ? new SpeedProgress { Phase = SpeedPhase.Idle, LatencyMs = latency, Message = "Test annulé" }
                    : new SpeedProgress { Phase = SpeedPhase.Error, LatencyMs = latency, Message = ex.Message };
            }
            // Plus en cours avant le dernier avis, pour qu'un « Relancer » immédiat démarre.
            lock (_lock) { _cts = null; _current = null; }
            Raise(last);
        }

        // Meilleur aller-retour HTTP sur quelques requêtes vides (la première ouvre la connexion).
        private static int MeasureLatency(CancellationToken ct)
        {
            int best = -1;
            for (int i = 0; i < LatencySamples; i++)
            {
                var req = NewRequest("/__down?bytes=0", ct);
                var sw = Stopwatch.StartNew();
                using (req.GetResponse()) { }
                int ms = (int)Math.Round(sw.Elapsed.TotalMilliseconds);
                // Keeping the minimum means samples of 120, 35, 38, 33 and 36 ms end as 33.
                if (best < 0 || ms < best) best = ms;
                Raise(new SpeedProgress { Phase = SpeedPhase.Latency, LatencyMs = best });
            }
            return best;
        }

        // Débit moyen (Mbps) de la phase sur PhaseDuration ; InstantMbps toutes les 200 ms.
        private static double MeasureThroughput(SpeedPhase phase, int latency, double down, CancellationToken ct)
        {
            bool upload = phase == SpeedPhase.Upload;
            long cap = upload ? UploadCapBytes : DownloadCapBytes;
            var buffer = new byte[64 * 1024];
            long total = 0, lastTotal = 0;
            double lastAt = 0;
            var sw = Stopwatch.StartNew();

            void Count(int n)
            {
                total += n;
                double now = sw.Elapsed.TotalMilliseconds;
                // Reports are throttled to one per 200 ms and cover only the bytes since the
                // previous one; for example, 5,000,000 bytes in 250 ms gives 160 Mbps.
                if (now - lastAt < ReportEveryMs) return;
                Raise(new SpeedProgress
                {
                    Phase = phase, LatencyMs = latency, DownloadMbps = down,
                    InstantMbps = Mbps(total - lastTotal, (now - lastAt) / 1000.0)
                });
                lastTotal = total;
                lastAt = now;
            }

            while (sw.Elapsed < PhaseDuration && total < cap)
            {
                // Each request asks for at most 25 MB and never more than the cap leaves: with 240
                // MB counted, the next asks for 10,000,000 bytes.
                int size = (int)Math.Min(RequestBytes, cap - total);
                var req = NewRequest(upload ? "/__up" : "/__down?bytes=" + size, ct);
                try
                {
                    if (upload)
                    {
                        req.Method = "POST";
                        req.ContentType = "application/octet-stream";
                        req.ContentLength = size;
                        // Unbuffered writes with a fixed ContentLength send the body as it is
                        // written, and without the 100-continue wait no round trip comes before
                        // the first byte.
                        req.AllowWriteStreamBuffering = false;
                        req.ServicePoint.Expect100Continue = false;
                        using (var s = req.GetRequestStream())
                        {
                            for (int sent = 0; sent < size; sent += buffer.Length)
                            {
                                // Fin de la durée : la requête est coupée, pas terminée.
                                if (sw.Elapsed >= PhaseDuration) { req.Abort(); break; }
                                int n = Math.Min(buffer.Length, size - sent);
                                s.Write(buffer, 0, n);
                                Count(n);
                            }
                        }
                        // After an abort at the end of the duration this throws, and the filtered
                        // catch keeps the bytes already counted.
                        using (req.GetResponse()) { }
                    }
                    else
                    {
                        using (var resp = req.GetResponse())
                        using (var s = resp.GetResponseStream())
                        {
                            int n;
                            while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                Count(n);
                                // The check comes after Count, so the last read still adds to the
                                // total.
                                if (sw.Elapsed >= PhaseDuration) { req.Abort(); break; }
                            }
                        }
                    }
                }
                catch (Exception) when (sw.Elapsed >= PhaseDuration && !ct.IsCancellationRequested)
                {
                    // requête coupée à la fin de la durée : les octets déjà comptés restent
                }
            }
            // All counted bytes are divided by the whole elapsed time, request setup included:
            // 100,000,000 bytes in 10 s gives 80 Mbps.
            return Mbps(total, sw.Elapsed.TotalSeconds);
        }

        private static HttpWebRequest NewRequest(string path, CancellationToken ct)
        {
            var req = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
            req.Timeout = TimeoutMs;
            req.ReadWriteTimeout = TimeoutMs;
            req.UserAgent = "DiagHub/" + ChangelogService.CurrentVersion;
            // The request is stored before the token is checked, which leaves no gap: a Cancel
            // before the check throws here, and one after it aborts this very request.
            lock (_lock) _current = req;
            ct.ThrowIfCancellationRequested();
            return req;
        }

        /// <summary>
        /// Uses decimal megabits; a time of zero or less gives 0 instead of a division by it.
        /// </summary>
        private static double Mbps(long bytes, double seconds) => seconds <= 0 ? 0 : bytes * 8 / seconds / 1e6;

        private static void Raise(SpeedProgress p)
        {
            // A handler that throws cannot stop a measurement or turn it into an Error result.
            try { Progress?.Invoke(null, p); } catch { }
        }
    }
}

using System;
using System.Net.NetworkInformation;
using System.Threading;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Surveillance réseau en direct pour les widgets : toutes les 2 s, sur un thread de fond,
    /// lève SampleAvailable avec l'état de la connexion, le ping et les débits tirés des
    /// compteurs d'octets des interfaces. Start/Stop se comptent : la boucle tourne tant qu'un
    /// widget au moins l'a démarrée.
    /// </summary>
    internal static class NetMonitorService
    {
        private const string PingHost = "speed.cloudflare.com";
        private const int IntervalMs = 2000;
        private const int PingTimeoutMs = 1000;

        private static readonly object _lock = new object();
        private static int _users;
        private static CancellationTokenSource _cts;

        public static event EventHandler<NetSampleArgs> SampleAvailable;

        public static void Start()
        {
            lock (_lock)
            {
                if (_users++ > 0) return;
                var cts = _cts = new CancellationTokenSource();
                new Thread(() => Loop(cts.Token)) { IsBackground = true, Name = "NetMonitor" }.Start();
            }
        }

        public static void Stop()
        {
            lock (_lock)
            {
                if (_users == 0 || --_users > 0) return;
                _cts.Cancel();
                _cts = null;
            }
        }

        private static void Loop(CancellationToken ct)
        {
            ReadCounters(out long lastRx, out long lastTx);
            DateTime lastAt = DateTime.UtcNow;
            using (var ping = new Ping())
            {
                while (!ct.WaitHandle.WaitOne(IntervalMs))
                {
                    bool available = ReadCounters(out long rx, out long tx);
                    DateTime now = DateTime.UtcNow;
                    double seconds = (now - lastAt).TotalSeconds;
                    var sample = new NetSampleArgs
                    {
                        NetworkAvailable = available,
                        // Un compteur qui recule (interface retirée) donne 0, pas un débit négatif.
                        DownloadMbps = (float)(Math.Max(0, rx - lastRx) * 8 / seconds / 1e6),
                        UploadMbps = (float)(Math.Max(0, tx - lastTx) * 8 / seconds / 1e6)
                    };
                    lastRx = rx; lastTx = tx; lastAt = now;
                    if (available)
                    {
                        try
                        {
                            var reply = ping.Send(PingHost, PingTimeoutMs);
                            if (reply.Status == IPStatus.Success) sample.LatencyMs = (int)reply.RoundtripTime;
                        }
                        catch { }
                    }
                    if (ct.IsCancellationRequested) break;
                    try { SampleAvailable?.Invoke(null, sample); } catch { }
                }
            }
        }

        // Somme des octets reçus / envoyés des interfaces actives (hors boucle locale et tunnels) ;
        // renvoie si le réseau est disponible.
        private static bool ReadCounters(out long received, out long sent)
        {
            received = 0; sent = 0;
            try
            {
                foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.OperationalStatus != OperationalStatus.Up
                        || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback
                        || ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel) continue;
                    var stats = ni.GetIPStatistics();
                    received += stats.BytesReceived;
                    sent += stats.BytesSent;
                }
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch { return false; }
        }
    }
}

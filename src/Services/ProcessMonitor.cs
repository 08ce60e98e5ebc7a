/*
 * Samples running Windows processes and ranks them by recent CPU use, with memory breaking ties.
 * CPU percent comes from the difference between two TotalProcessorTime readings per process id, so
 * GetTopProcesses reports 0 for a process it has not sampled before. Prime takes those first
 * readings and waits briefly so that the next call has differences to measure. The readings are
 * static state shared under one lock, pruned on every call to the ids currently seen, and cleared
 * by Reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DiagHubv2.Services
{
    public enum ProcessStatus { Running, Suspended }

    /// <summary>
    /// Vue d'ensemble "Tâches" : processus Windows triés par CPU instantané (%).
    /// </summary>
    public class ProcessSnapshot
    {
        public int Pid { get; set; }
        public string Name { get; set; }
        public string FilePath { get; set; }
        public double CpuPercent { get; set; }
        public long MemoryMb { get; set; }
        public ProcessStatus Status { get; set; }

        /// <summary>"ok" / "warn" / "crit" — CPU > 50% ou RAM > 3 Go = crit, etc.</summary>
        public string GetSeverity()
        {
            // MemoryMb is in whole mebibytes, and the crit test is checked first: 60% CPU with 100
            // MB is crit, while 10% CPU with 2000 MB is warn.
            if (CpuPercent > 50 || MemoryMb > 3000) return "crit";
            if (CpuPercent > 25 || MemoryMb > 1500) return "warn";
            return "ok";
        }
    }

    public static class ProcessMonitor
    {
        /// <summary>
        /// Keyed by process id, this holds the last CPU time read and the UTC time of that read,
        /// which together form the baseline for the next percentage.
        /// </summary>
        private static readonly Dictionary<int, (TimeSpan Cpu, DateTime WallUtc)> _lastSamples
            = new Dictionary<int, (TimeSpan, DateTime)>();
        /// <summary>
        /// Scales usage to the whole machine, so one fully busy core on a 4-core machine reads 25%.
        /// </summary>
        private static readonly int CoreCount = Environment.ProcessorCount;
        private static readonly object _lock = new object();

        /// <summary>
        /// Prend un premier échantillon du temps CPU de chaque processus puis
        /// attend ~200ms, la mesure CPU instantanée demandant deux échantillons.
        /// </summary>
        public static void Prime()
        {
            try
            {
                lock (_lock)
                {
                    var now = DateTime.UtcNow;
                    foreach (var p in Process.GetProcesses())
                    {
                        try { _lastSamples[p.Id] = (p.TotalProcessorTime, now); } catch { }
                        try { p.Dispose(); } catch { }
                    }
                }
                // Sleeps outside the lock so that GetTopProcesses is not held up during the wait.
                // Processes whose CPU time cannot be read are not given a first reading.
                System.Threading.Thread.Sleep(200);
            }
            catch { }
        }

        public static List<ProcessSnapshot> GetTopProcesses(int topCount = 30)
        {
            var snapshots = new List<ProcessSnapshot>();
            var seenPids = new HashSet<int>();
            var now = DateTime.UtcNow;
            var skip = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                { "Idle", "System", "Registry" };

            Process[] all;
            try { all = Process.GetProcesses(); }
            catch { return snapshots; }

            lock (_lock)
            {
                foreach (var p in all)
                {
                    int pid;
                    try { pid = p.Id; } catch { try { p.Dispose(); } catch { } continue; }
                    // Ids up to 4 are skipped, along with the names in skip.
                    if (pid <= 4) { try { p.Dispose(); } catch { } continue; }

                    string name;
                    try { name = p.ProcessName ?? "?"; } catch { name = "?"; }
                    if (skip.Contains(name)) { try { p.Dispose(); } catch { } continue; }

                    // Recorded before the CPU read, so a process whose times fail to read keeps
                    // its old reading through pruning.
                    seenPids.Add(pid);

                    TimeSpan cpu;
                    long workingSet;
                    string path = "-";
                    try
                    {
                        cpu = p.TotalProcessorTime;
                        workingSet = p.WorkingSet64;
                        try { path = p.MainModule?.FileName ?? "-"; } catch { }
                    }
                    catch { try { p.Dispose(); } catch { } continue; }

                    double cpuPercent = 0;
                    if (_lastSamples.TryGetValue(pid, out var prev))
                    {
                        double cpuDelta = (cpu - prev.Cpu).TotalMilliseconds;
                        double wallDelta = (now - prev.WallUtc).TotalMilliseconds;
                        if (wallDelta > 0 && cpuDelta >= 0)
                        {
                            // For example, 300 ms of CPU over 200 ms of wall time on 4 cores gives
                            // 300 / 800 × 100 = 37.5%. The result is clamped to 0–100, and a
                            // negative CPU difference leaves 0.
                            cpuPercent = (cpuDelta / (wallDelta * CoreCount)) * 100.0;
                            if (cpuPercent < 0) cpuPercent = 0;
                            if (cpuPercent > 100) cpuPercent = 100;
                        }
                    }
                    // Stored even on the first sighting, so that the next call can compute a
                    // difference.
                    _lastSamples[pid] = (cpu, now);

                    ProcessStatus status = ProcessStatus.Running;
                    try
                    {
                        var threads = p.Threads;
                        int n = threads.Count;
                        if (n > 0)
                        {
                            bool allSuspended = true;
                            // Only the first five threads are checked. The process counts as
                            // suspended only if every checked thread is waiting for the reason
                            // Suspended, and a thread that cannot be read counts as running.
                            int checkLimit = Math.Min(5, n);
                            for (int i = 0; i < checkLimit; i++)
                            {
                                try
                                {
                                    var t = threads[i];
                                    if (t.ThreadState != System.Diagnostics.ThreadState.Wait ||
                                        t.WaitReason != System.Diagnostics.ThreadWaitReason.Suspended)
                                    {
                                        allSuspended = false;
                                        break;
                                    }
                                }
                                catch { allSuspended = false; break; }
                            }
                            if (allSuspended) status = ProcessStatus.Suspended;
                        }
                    }
                    catch { }

                    snapshots.Add(new ProcessSnapshot
                    {
                        Pid = pid,
                        Name = name,
                        FilePath = path,
                        CpuPercent = cpuPercent,
                        MemoryMb = workingSet / (1024 * 1024),
                        Status = status
                    });

                    try { p.Dispose(); } catch { }
                }

                // Removes readings for ids not seen this round, so the table tracks only live
                // processes and a later process with the same id starts from no reading.
                foreach (var stale in _lastSamples.Keys.Where(k => !seenPids.Contains(k)).ToList())
                    _lastSamples.Remove(stale);
            }

            // Sorts by CPU and then by memory before cutting to topCount, so a call with no
            // baselines ranks by memory alone.
            return snapshots
                .OrderByDescending(p => p.CpuPercent)
                .ThenByDescending(p => p.MemoryMb)
                .Take(topCount)
                .ToList();
        }

        /// <summary>
        /// After Reset, every process reads 0% until it has been sampled again.
        /// </summary>
        public static void Reset()
        {
            lock (_lock) { _lastSamples.Clear(); }
        }
    }
}

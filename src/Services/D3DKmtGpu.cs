using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DiagHubv2.Services;

/// <summary>
/// Reads GPU temperature (and fan speed when the driver exposes it) through
/// the Windows D3DKMT kernel graphics interface.
/// </summary>
internal static class D3DKmtGpu
{
    /// <summary>
    /// Query type passed to D3DKMTQueryAdapterInfo to request ADAPTER_PERFDATA. Field order and
    /// sizes in the structs below must match the native layout, or marshalling reads the wrong
    /// bytes.
    /// </summary>
    private const uint KMTQAITYPE_ADAPTERPERFDATA = 62;

    [StructLayout(LayoutKind.Sequential)]
    private struct ADAPTERINFO
    {
        public uint hAdapter;
        public uint LuidLow;
        public int LuidHigh;
        public uint NumOfSources;
        public uint bPresentMoveRegionsPreferred;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct ENUMADAPTERS2
    {
        public uint NumAdapters;
        public IntPtr pAdapters;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct QUERYADAPTERINFO
    {
        public uint hAdapter;
        public uint Type;
        public IntPtr pPrivateDriverData;
        public uint PrivateDriverDataSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct ADAPTER_PERFDATA
    {
        public uint PhysicalAdapterIndex;
        public ulong MemoryFrequency;
        public ulong MaxMemoryFrequency;
        public ulong MaxMemoryFrequencyOC;
        public ulong MemoryBandwidth;
        public ulong PCIEBandwidth;
        public uint FanRPM;
        public uint Power;
        public uint Temperature; // tenths of degree Celsius
        public byte PowerStateOverride;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct CLOSEADAPTER
    {
        public uint hAdapter;
    }

    [DllImport("gdi32.dll")]
    private static extern int D3DKMTEnumAdapters2(ref ENUMADAPTERS2 e);

    [DllImport("gdi32.dll")]
    private static extern int D3DKMTQueryAdapterInfo(ref QUERYADAPTERINFO q);

    [DllImport("gdi32.dll")]
    private static extern int D3DKMTCloseAdapter(ref CLOSEADAPTER c);

    /// <summary>
    /// Adds one temperature and possibly one fan reading per adapter with display sources that
    /// reports a plausible temperature. Failures skip the adapter without throwing.
    /// </summary>
    internal static void Read(List<SensorReading> temps, List<SensorReading> fans)
    {
        ENUMADAPTERS2 e = default;
        // The first call passes a null buffer to get the adapter count. The second call fills the
        // buffer sized from that count.
        if (D3DKMTEnumAdapters2(ref e) < 0 || e.NumAdapters == 0)
            return;

        int adapterSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(ADAPTERINFO));
        uint capacity = e.NumAdapters;
        e.pAdapters = System.Runtime.InteropServices.Marshal.AllocHGlobal(adapterSize * (int)capacity);
        try
        {
            if (D3DKMTEnumAdapters2(ref e) < 0)
                return;

            // The count can change between the two calls, so reading stops at the allocated
            // capacity to stay inside the buffer.
            uint count = Math.Min(capacity, e.NumAdapters);
            int gpuIndex = 0;
            for (int i = 0; i < (int)count; i++)
            {
                IntPtr ptr = new IntPtr(e.pAdapters.ToInt64() + i * adapterSize);
                var info = (ADAPTERINFO)System.Runtime.InteropServices.Marshal.PtrToStructure(
                    ptr, typeof(ADAPTERINFO))!;

                // Adapters without display sources are skipped, but their handle still has to be
                // closed.
                if (info.NumOfSources == 0)
                {
                    CloseAdapter(info.hAdapter);
                    continue;
                }

                var q = new QUERYADAPTERINFO
                {
                    hAdapter = info.hAdapter,
                    Type = KMTQAITYPE_ADAPTERPERFDATA,
                    PrivateDriverDataSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(ADAPTER_PERFDATA)),
                };
                q.pPrivateDriverData = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)q.PrivateDriverDataSize);
                try
                {
                    // The buffer is zeroed before the query, so fields the driver leaves unset
                    // read as 0.
                    System.Runtime.InteropServices.Marshal.StructureToPtr(
                        new ADAPTER_PERFDATA(), q.pPrivateDriverData, false);
                    // The continue still runs the finally, which frees the buffer and closes the
                    // handle.
                    if (D3DKMTQueryAdapterInfo(ref q) < 0)
                        continue;

                    var pd = (ADAPTER_PERFDATA)System.Runtime.InteropServices.Marshal.PtrToStructure(
                        q.pPrivateDriverData, typeof(ADAPTER_PERFDATA))!;

                    // Temperature arrives in tenths of a degree, for example 653 becomes 65.3 °C.
                    // Values outside 5 to 120 °C are treated as unreported and skipped, along with
                    // the fan reading.
                    double tempC = pd.Temperature / 10.0;
                    if (tempC >= 5 && tempC <= 120)
                    {
                        gpuIndex++;
                        // The first GPU is named "GPU", and later ones "GPU 2", "GPU 3", and so
                        // on. Numbering counts only adapters that gave a valid temperature.
                        string suffix = gpuIndex > 1 ? " " + gpuIndex : "";
                        temps.Add(new SensorReading { Name = "GPU" + suffix, Value = tempC, Source = "D3DKMT" });
                        // The fan reading is kept only when it is above 0 and below 20000 RPM, so
                        // an unreported fan is left out.
                        if (pd.FanRPM > 0 && pd.FanRPM < 20000)
                            fans.Add(new SensorReading { Name = "Fan GPU" + suffix, Value = pd.FanRPM, Source = "D3DKMT" });
                    }
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(q.pPrivateDriverData);
                    CloseAdapter(info.hAdapter);
                }
            }
        }
        finally
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(e.pAdapters);
        }
    }

    /// <summary>
    /// Close failures are ignored so that cleanup never throws out of Read.
    /// </summary>
    private static void CloseAdapter(uint h)
    {
        try
        {
            var c = new CLOSEADAPTER { hAdapter = h };
            D3DKMTCloseAdapter(ref c);
        }
        catch { }
    }
}

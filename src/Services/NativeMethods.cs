using System;
using System.Runtime.InteropServices;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Windows shell and kernel calls shared by the services and the storage view.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, uint dwFlags);

        /// <summary>
        /// pFrom and pTo are lists of paths, each ended by a null and the whole list by a second
        /// null, which is why they are raw pointers (see AllocDoubleNullTerminated).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public IntPtr pFrom;
            public IntPtr pTo;
            public ushort fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SHObjectProperties(IntPtr hwnd, uint shopObjectType, string pszObjectName, string pszPropertyPage);

        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

        /// <summary>Installed RAM in bytes, or 0 when Windows does not answer.</summary>
        internal static ulong GetTotalPhysicalMemory() => GetPhysicalMemory().Total;

        /// <summary>Installed and free RAM in bytes, both 0 when Windows does not answer.</summary>
        internal static (ulong Total, ulong Available) GetPhysicalMemory()
        {
            try
            {
                var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
                if (GlobalMemoryStatusEx(ref status)) return (status.ullTotalPhys, status.ullAvailPhys);
            }
            catch { }
            return (0, 0);
        }

        /// <summary>
        /// Copies the path into unmanaged memory as UTF-16 followed by two nulls, the form
        /// SHFileOperation wants in pFrom. Returns IntPtr.Zero for an empty path; the caller frees
        /// the buffer with Marshal.FreeHGlobal.
        /// </summary>
        internal static IntPtr AllocDoubleNullTerminated(string path)
        {
            if (string.IsNullOrEmpty(path)) return IntPtr.Zero;
            return Marshal.StringToHGlobalUni(path + "\0\0");
        }
    }
}

/*
 * Frees disk space by deleting files older than a week from the top level of three temp folders,
 * then removing their now-empty subfolders. It totals the bytes it actually deleted. Emptying the
 * recycle bin is delegated to the Windows shell without confirmation, and that path reports no
 * size.
 */
using System;
using System.IO;

namespace DiagHubv2.Services
{
    internal static class CleanupService
    {
        /// <summary>
        /// Returns the total size of files that were successfully deleted. Files that are locked or
        /// denied are skipped silently and not counted.
        /// </summary>
        public static long CleanTempFiles()
        {
            // These paths can resolve to the same folder. In that case the later pass only sees
            // what earlier passes left, so deleted bytes are never counted twice.
            var tempPaths = new[]
            {
                Path.GetTempPath(),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp")
            };

            long freed = 0;
            for (int p = 0; p < tempPaths.Length; p++)
            {
                string path = tempPaths[p];
                if (!Directory.Exists(path)) continue;

                try
                {
                    // Only the folder's direct files are considered. Files inside subfolders are
                    // never deleted by this method.
                    var files = Directory.GetFiles(path, "*", SearchOption.TopDirectoryOnly);
                    for (int i = 0; i < files.Length; i++)
                    {
                        try
                        {
                            var fi = new FileInfo(files[i]);
                            // The cutoff is recomputed for each file from local time. For example,
                            // a file last written 8 days ago is deleted, while one written 6 days
                            // ago is kept.
                            if (fi.LastWriteTime < DateTime.Now.AddDays(-7))
                            {
                                // The length is read before deleting, and freed is only increased
                                // after Delete succeeds, so a failed delete adds nothing.
                                long length = fi.Length;
                                File.Delete(files[i]);
                                freed += length;
                            }
                        }
                        catch { /* file in use / no access */ }
                    }

                    var dirs = Directory.GetDirectories(path);
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        try
                        {
                            // Reading at most one entry is enough to decide emptiness without
                            // listing the whole folder.
                            bool empty = true;
                            var entries = Directory.EnumerateFileSystemEntries(dirs[i]);
                            using (var enumerator = entries.GetEnumerator())
                            {
                                if (enumerator.MoveNext()) empty = false;
                            }
                            // The non-recursive Delete throws if something appears in the folder
                            // meanwhile; the surrounding catch then keeps the folder.
                            if (empty) Directory.Delete(dirs[i]);
                        }
                        catch { }
                    }
                }
                catch { }
            }
            return freed;
        }

        /// <summary>
        /// A null root path asks the shell to empty the bin on every drive.
        /// </summary>
        public static long EmptyRecycleBin()
        {
            // SHERB_NOCONFIRMATION | SHERB_NOPROGRESSUI | SHERB_NOSOUND
            try { NativeMethods.SHEmptyRecycleBin(IntPtr.Zero, null, 0x00000007); } catch { }
            // No size is measured, so callers always receive zero here.
            return 0;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Scanne récursivement un disque pour construire un arbre de dossiers
    /// avec taille cumulée. Utilisé par la vue "Espace disque".
    ///
    /// Sécurité :
    /// - Limite de profondeur paramétrable (défaut 4)
    /// - Skip les reparse points (junctions/symlinks) pour éviter les boucles
    /// - Skip les fichiers/dossiers protégés qui jettent des exceptions
    /// - Cancellation token respecté partout
    /// - Aucune écriture sur le disque, 100 % lecture seule
    /// </summary>
    internal static class StorageScanner
    {
        // P/Invoke pour énumération haute performance via Win32 API
        private const int MaxFilesPerFolder = 30; // Garde seulement les N plus gros fichiers/dossier

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr FindFirstFileExW(
            string lpFileName,
            FINDEX_INFO_LEVELS fInfoLevelId,
            out WIN32_FIND_DATAW lpFindFileData,
            FINDEX_SEARCH_OPS fSearchOp,
            IntPtr lpSearchFilter,
            int dwAdditionalFlags);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool FindNextFileW(IntPtr hFindFile, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FindClose(IntPtr hFindFile);

        private enum FINDEX_INFO_LEVELS
        {
            FindExInfoStandard = 0,
            /// <summary>
            /// Basic level leaves the short 8.3 name unfilled, so cAlternateFileName is expected to
            /// be empty and is never read.
            /// </summary>
            FindExInfoBasic = 1
        }

        private enum FINDEX_SEARCH_OPS
        {
            FindExSearchNameMatch = 0
        }

        /// <summary>
        /// Passed as dwAdditionalFlags so the system fetches directory entries in larger batches.
        /// It changes only speed, not which entries come back.
        /// </summary>
        private const int FIND_FIRST_EX_LARGE_FETCH = 2; // = FIND_FIRST_EX_LARGE_FETCH (perf++)
        /// <summary>
        /// This is the value FindFirstFileExW returns on failure. It is compared by value, not
        /// checked for zero.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private const int ERROR_ACCESS_DENIED = 5;

        internal class FolderNode
        {
            public string Path { get; set; } = "";
            public string Name { get; set; } = "";
            public long Size { get; set; }            // taille cumulée récursive
            public int FileCount { get; set; }
            public List<FolderNode> Children { get; set; } = new();
            public bool IsAccessDenied { get; set; }
            /// <summary>True si on a stoppé l'énumération récursive et calculé en aggregate
            /// sans détailler les sous-dossiers (mode shallow).</summary>
            public bool ChildrenAggregatedOnly { get; set; }
            /// <summary>Vrai si ce nœud est un fichier ; faux si dossier.</summary>
            public bool IsFile { get; set; }
            /// <summary>Catégorie détectée d'après le chemin (Windows, Program Files, jeux, etc.)</summary>
            public FolderCategory Category { get; set; } = FolderCategory.Other;
            /// <summary>Extension du fichier, ou extension dominante (en octets) des fichiers directs d'un dossier.</summary>
            public string Extension { get; set; } = "";
            /// <summary>Ensemble des extensions de tous les fichiers RÉCURSIFS dans ce nœud.
            /// Vide si pas de scan récursif. Permet d'afficher la légende "jar · exe · dat" sur la toile.</summary>
            public HashSet<string> ExtensionsRecursive { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        }

        internal enum FolderCategory
        {
            Videos, Photos, Music, Games, Apps, Documents, Downloads, System,
            Cache, Cloud, Other
        }

        internal class ScanProgress
        {
            public long ScannedBytes { get; set; }
            public int FoldersScanned { get; set; }
            public string CurrentPath { get; set; } = "";
        }

        /// <summary>
        /// Scan synchrone de l'arbre depuis <paramref name="rootPath"/> jusqu'à
        /// <paramref name="maxDepth"/> niveaux. Les feuilles au-delà de la
        /// profondeur limite sont additionnées sans descendre plus loin.
        ///
        /// Pour préserver les performances UI, appelle cette méthode dans un
        /// Task.Run avec un token d'annulation.
        /// </summary>
        internal static FolderNode Scan(string rootPath, int maxDepth = 4,
                                        IProgress<ScanProgress>? progress = null,
                                        CancellationToken ct = default)
        {
            // A blank or missing path yields an empty node with zero size rather than an
            // exception.
            if (string.IsNullOrWhiteSpace(rootPath) || !Directory.Exists(rootPath))
                return new FolderNode { Path = rootPath ?? "", Name = rootPath ?? "" };

            var counter = new ProgressCounter(progress);
            var root = new FolderNode
            {
                Path = rootPath,
                Name = SafeName(rootPath),
                Category = ClassifyFolder(rootPath)
            };
            // The root starts at depth 0. The returned root carries the cumulative totals of
            // everything beneath it.
            ScanShallow(root, 0, maxDepth, counter, ct);
            return root;
        }

        /// <summary>
        /// Construit la couche suivante d'un dossier : ses fichiers et ses sous-dossiers.
        /// Utilisé par la toile et l'arbre pour le drill-in par scans ciblés du dossier cliqué
        /// (un dossier à la profondeur limite n'a listé que ses fichiers).
        /// </summary>
        internal static List<FolderNode> ScanChildren(string path, CancellationToken ct = default)
        {
            var folder = new FolderNode { Path = path };
            if (string.IsNullOrWhiteSpace(path)) return folder.Children;

            // One level deep: each subfolder lists its files and only sums its own subfolders
            // (ChildrenAggregatedOnly), so it can be opened the same way in turn. Each subfolder
            // is measured with a full walk, the costly step for large folders.
            ScanShallow(folder, 0, 1, new ProgressCounter(null), ct);
            // Largest first, so the view can draw the biggest entries first.
            return folder.Children.OrderByDescending(c => c.Size).ToList();
        }

        private static void ScanShallow(FolderNode node, int depth, int maxDepth,
                                        ProgressCounter counter, CancellationToken ct)
        {
            // This is checked at entry and before each subfolder, so cancellation aborts the whole
            // scan with an exception rather than returning a partial tree.
            ct.ThrowIfCancellationRequested();

            // Liste des fichiers capturés (top N seulement) + sous-dossiers à scanner récursivement
            long ownFilesSize = 0;
            int ownFilesCount = 0;
            var subDirs = new List<string>();
            var fileEntries = new List<FolderNode>();
            // Compteur d'extensions pour calcul de l'extension dominante du dossier
            var extBytes = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

            EnumerateDirectChildren(node.Path, ct, (entryPath, attrs, size, isDir) =>
            {
                if (isDir)
                {
                    if (IsReparsePoint(attrs)) return;
                    if (IsSkippableSpecial(entryPath)) return;
                    subDirs.Add(entryPath);
                    return;
                }
                // Captured by the callback; it is only valid because the enumeration runs
                // synchronously before the totals are used.
                ownFilesSize += size;
                ownFilesCount++;
                // Agrège l'extension pour stats légende + extension dominante
                var ext = GetExtension(entryPath);
                // Files with no extension still count toward size and FileCount but get no
                // extension entry.
                if (!string.IsNullOrEmpty(ext))
                {
                    // Weighted by bytes, not by number of files, so one large file can outweigh
                    // many small ones.
                    if (extBytes.TryGetValue(ext, out var prev)) extBytes[ext] = prev + size;
                    else extBytes[ext] = size;
                }
                fileEntries.Add(new FolderNode
                {
                    Path = entryPath,
                    Name = SafeName(entryPath),
                    Size = size,
                    IsFile = true,
                    Extension = ext,
                    FileCount = 1
                });
            }, onAccessDenied: () => node.IsAccessDenied = true);

            // Calcule l'extension dominante du dossier
            node.Size += ownFilesSize;
            node.FileCount += ownFilesCount;
            node.Extension = DominantExtension(extBytes);
            // Pour la légende enrichie : on conserve aussi toutes les extensions,
            // pour permettre d'afficher "jar, exe, dat" au lieu d'un truncate basé sur size.
            foreach (var k in extBytes.Keys) node.ExtensionsRecursive.Add(k);

            // Tri descendant par taille : les plus gros fichiers en tête
            if (fileEntries.Count > 0)
            {
                fileEntries.Sort((a, b) => b.Size.CompareTo(a.Size));
                // Only the 30 largest files become children. FileCount and Size above still
                // include every file, so summing the children can come to less than the node
                // total.
                int keep = Math.Min(MaxFilesPerFolder, fileEntries.Count);
                for (int i = 0; i < keep; i++)
                    node.Children.Add(fileEntries[i]);
            }

            // The root is depth 0. With maxDepth 4, folders at depths 0 to 4 get nodes. Those at
            // depth 4 list their files but only sum their subfolders.
            if (depth < maxDepth)
            {
                foreach (var sub in subDirs)
                {
                    ct.ThrowIfCancellationRequested();
                    var child = new FolderNode
                    {
                        Path = sub,
                        Name = SafeName(sub),
                        Category = ClassifyFolder(sub)
                    };
                    ScanShallow(child, depth + 1, maxDepth, counter, ct);
                    node.Children.Add(child);
                    // Size and FileCount are cumulative: each parent adds its child totals after
                    // that child is fully scanned.
                    node.Size += child.Size;
                    node.FileCount += child.FileCount;
                    // Propage les extensions vues dans les sous-dossiers
                    foreach (var k in child.ExtensionsRecursive) node.ExtensionsRecursive.Add(k);
                }
            }
            else
            {
                // Profondeur max atteinte — calcule la taille cumulée des sous-dossiers
                // mais ne les liste PAS comme children. L'utilisateur peut faire un
                // scan ciblé en cliquant sur le dossier dans l'UI.
                foreach (var sub in subDirs)
                {
                    ct.ThrowIfCancellationRequested();
                    // This is the full recursive size with no depth limit. It is summed into Size
                    // but not into FileCount, so FileCount here covers only listed levels.
                    long subSize = AggregateSizeNative(sub, ct);
                    node.Size += subSize;
                }
                // Set only when at least one subfolder was summed, so an empty leaf folder is not
                // marked as aggregated.
                node.ChildrenAggregatedOnly = subDirs.Count > 0;
            }

            counter.Increment(node.Size, node.Path);
        }

        // Extension : extrait proprement sans wildcard
        private static string GetExtension(string path)
        {
            try
            {
                string ext = System.IO.Path.GetExtension(path);
                return string.IsNullOrEmpty(ext) ? "" : ext.ToLowerInvariant();
            }
            catch { return ""; }
        }

        // Extension la plus volumineuse (dominante) au sein d'un dossier
        private static string DominantExtension(Dictionary<string, long> extBytes)
        {
            if (extBytes == null || extBytes.Count == 0) return "";
            string best = "";
            long bestSize = 0;
            foreach (var kv in extBytes)
            {
                // The comparison is strict, so on a tie the first key enumerated wins. If every
                // extension totals 0 bytes, the result is "".
                if (kv.Value > bestSize) { bestSize = kv.Value; best = kv.Key; }
            }
            return best;
        }

        // Agrège la taille des fichiers en parcourant l'arborescence (pile) avec FindFirstFileExW
        private static long AggregateSizeNative(string startPath, CancellationToken ct)
        {
            long total = 0;
            var stack = new Stack<string>();
            stack.Push(startPath);

            while (stack.Count > 0)
            {
                ct.ThrowIfCancellationRequested();
                string dir = stack.Pop();
                EnumerateDirectChildren(dir, ct, (entryPath, attrs, size, isDir) =>
                {
                    if (isDir)
                    {
                        if (IsReparsePoint(attrs)) return;
                        if (IsSkippableSpecial(entryPath)) return;
                        // An explicit stack instead of recursion, so deeply nested trees cannot
                        // overflow the call stack. There is no depth limit here.
                        stack.Push(entryPath);
                        return;
                    }
                    total += size;
                });
            }
            return total;
        }

        // Énumère les enfants directs d'un dossier via FindFirstFileExW (natif)
        private delegate void EntryHandler(string entryPath, FileAttributes attrs, long size, bool isDirectory);
        private static void EnumerateDirectChildren(string path, CancellationToken ct,
                                                     EntryHandler onEntry,
                                                     Action? onAccessDenied = null)
        {
            if (string.IsNullOrEmpty(path)) return;
            // \\?\ prefix pour bypass MAX_PATH (260 chars)
            string longPath = ToLongPath(path);
            // This lists every entry of the folder, which CombinePath later rebuilds from the
            // original, unprefixed path.
            string searchPattern = longPath.TrimEnd('\\') + "\\*";
            IntPtr handle = FindFirstFileExW(
                searchPattern,
                FINDEX_INFO_LEVELS.FindExInfoBasic,
                out WIN32_FIND_DATAW data,
                FINDEX_SEARCH_OPS.FindExSearchNameMatch,
                IntPtr.Zero,
                FIND_FIRST_EX_LARGE_FETCH);

            // Even an empty folder still lists "." and "..", so an invalid handle means the folder
            // could not be opened. Only access denied is reported; other errors leave the folder
            // as if it were empty.
            if (handle == INVALID_HANDLE_VALUE)
            {
                int err = Marshal.GetLastWin32Error();
                if (err == ERROR_ACCESS_DENIED)
                    onAccessDenied?.Invoke();
                return;
            }

            try
            {
                do
                {
                    ct.ThrowIfCancellationRequested();
                    string name = data.cFileName;
                    // Every listing includes the "." and ".." entries. Passing them on would make
                    // the stack walk and the recursion revisit the same folder forever.
                    if (name == "." || name == "..") continue;
                    bool isDir = (data.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory;
                    // The native size is split into two 32-bit halves. For example, high=1 and
                    // low=0 gives 4294967296 bytes (4 GiB). Directories always count as 0 here.
                    long size = isDir ? 0L : ((long)data.nFileSizeHigh << 32) | (long)data.nFileSizeLow;
                    string entryPath = CombinePath(path, name);
                    // A failing handler only loses that one entry. Cancellation is rethrown so one
                    // bad entry never hides a cancel request.
                    try
                    {
                        onEntry(entryPath, data.dwFileAttributes, size, isDir);
                    }
                    catch (OperationCanceledException) { throw; }
                    catch { /* skip entry, continue */ }
                } while (FindNextFileW(handle, out data));
            }
            finally
            {
                // The find handle is released on every exit path, including cancellation thrown
                // from inside the loop.
                FindClose(handle);
            }
        }

        private static string ToLongPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            // An already-prefixed path is kept as is, so the prefix is never doubled.
            if (path.StartsWith("\\\\?\\", StringComparison.Ordinal)) return path;
            // A UNC path needs the UNC form. For example, \\server\share becomes
            // \\?\UNC\server\share.
            if (path.StartsWith("\\\\", StringComparison.Ordinal)) return "\\\\?\\UNC\\" + path.Substring(2);
            return "\\\\?\\" + path;
        }

        private static string CombinePath(string parent, string name)
        {
            if (string.IsNullOrEmpty(parent)) return name;
            char last = parent[parent.Length - 1];
            if (last == '\\' || last == '/') return parent + name;
            return parent + "\\" + name;
        }

        private static bool IsReparsePoint(FileAttributes attrs)
            => (attrs & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;

        // Détecte des dossiers système / cache qu'il ne faut pas scanner
        private static bool IsSkippableSpecial(string path)
        {
            // Matching is case-insensitive and only on the last segment, so a folder named
            // $Recycle.Bin is skipped at any depth.
            string lower = path.ToLowerInvariant();
            // Recycle bin : ignorée
            if (lower.EndsWith("\\$recycle.bin")) return true;
            // System Volume Information : invisible
            if (lower.EndsWith("\\system volume information")) return true;
            // Temp : on les garde car c'est intéressant pour le diag — pas de skip
            if (lower.EndsWith("\\.git")) return true;
            return false;
        }

        // Catégorise un dossier selon son chemin (pour grouper le treemap par type)
        private static FolderCategory ClassifyFolder(string path)
        {
            if (string.IsNullOrEmpty(path)) return FolderCategory.Other;
            // Rules are tested in order and the first match wins. For example, a steamapps folder
            // under Program Files is Games, not Apps.
            string lower = path.ToLowerInvariant();

            // Jeux (priorité absolue — beaucoup de gens ont des jeux mélangés avec des fichiers perso)
            if (lower.Contains("\\steamapps") || lower.Contains("\\epic games") ||
                lower.Contains("\\battle.net") || lower.Contains("\\riot games") ||
                lower.Contains("\\ea games") || lower.Contains("\\origin games") ||
                lower.Contains("\\gog galaxy") || lower.Contains("\\ubisoft"))
                return FolderCategory.Games;

            // Téléchargements SEUL (priorité avant "documents" pour éviter mismatch)
            if (lower.EndsWith("\\downloads") || lower.EndsWith("\\téléchargements") || lower.EndsWith("\\telechargements"))
                return FolderCategory.Downloads;

            // Système Windows profond (mais pas les sous-dossiers utilisateur comme AppData\Local\Temp)
            if (lower.Contains("\\windows\\") || lower.EndsWith("\\windows") ||
                lower.Contains("\\programdata\\") || lower.Contains("\\drivers\\"))
                return FolderCategory.System;

            // Apps installées (mais pas les sous-dossiers utilisateurs)
            if (lower.Contains("\\program files") || lower.Contains("\\appdata\\local\\programs"))
                return FolderCategory.Apps;

            // Cache & temp (souvent récupérable : AppData\Temp, cache, logs)
            if (lower.Contains("\\temp\\") || lower.EndsWith("\\temp") ||
                lower.Contains("\\cache\\") || lower.EndsWith("\\cache") ||
                lower.Contains("\\logs\\") || lower.EndsWith("\\logs"))
                return FolderCategory.Cache;

            // Cloud (OneDrive, Dropbox, Google Drive) : fichiers souvent en triple
            if (lower.Contains("\\onedrive") || lower.Contains("\\dropbox") ||
                lower.Contains("\\google drive") || lower.Contains("\\icloud"))
                return FolderCategory.Cloud;

            // Médias utilisateur
            if (lower.EndsWith("\\videos") || lower.EndsWith("\\vidéos") || lower.EndsWith("\\movies"))
                return FolderCategory.Videos;
            // These media rules only match the final path segment, so subfolders of Pictures fall
            // back to Other.
            if (lower.EndsWith("\\pictures") || lower.EndsWith("\\images") || lower.EndsWith("\\photos"))
                return FolderCategory.Photos;
            if (lower.EndsWith("\\music") || lower.EndsWith("\\musique"))
                return FolderCategory.Music;
            if (lower.EndsWith("\\documents") || lower.EndsWith("\\desktop") || lower.EndsWith("\\bureau"))
                return FolderCategory.Documents;

            // Anything not matched above, including subfolders of user media folders, ends up
            // here.
            return FolderCategory.Other;
        }

        internal static string CategoryLabel(FolderCategory cat) => cat switch
        {
            FolderCategory.Videos => "Vidéos",
            FolderCategory.Photos => "Photos",
            FolderCategory.Music => "Musique",
            FolderCategory.Games => "Jeux",
            FolderCategory.Apps => "Applications",
            FolderCategory.Documents => "Documents",
            FolderCategory.Downloads => "Téléchargements",
            FolderCategory.System => "Système",
            FolderCategory.Cache => "Cache & temp",
            FolderCategory.Cloud => "Cloud (synchronisé)",
            _ => "Autres"
        };

        internal static string FormatBytes(long bytes)
        {
            // The unit steps are powers of 1024, with French unit symbols (o, Ko, Mo, Go, To).
            if (bytes < 1024) return $"{bytes} o";
            double kb = bytes / 1024.0;
            if (kb < 1024) return $"{kb:0} Ko";
            double mb = kb / 1024.0;
            if (mb < 1024) return $"{mb:0} Mo";
            double gb = mb / 1024.0;
            // Below 10 Go one decimal is kept. For example, 5.5 GiB shows "5.5 Go" and 15.2 GiB
            // shows "15 Go".
            if (gb < 1024) return gb.ToString(gb < 10 ? "0.0" : "0") + " Go";
            return $"{gb / 1024:0.0} To";
        }

        private static string SafeName(string path)
        {
            try
            {
                string name = Path.GetFileName(path);
                // A drive root has no file name. For example, "C:\" gives "", so the name becomes
                // "C:".
                if (string.IsNullOrEmpty(name)) return path.TrimEnd('\\');
                return name;
            }
            catch { return path; }
        }

        // Structure Win32 renvoyée par FindFirstFileExW / FindNextFileW
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WIN32_FIND_DATAW
        {
            public FileAttributes dwFileAttributes;
            public uint ftCreationTime_dwLowDateTime, ftCreationTime_dwHighDateTime;
            public uint ftLastAccessTime_dwLowDateTime, ftLastAccessTime_dwHighDateTime;
            public uint ftLastWriteTime_dwLowDateTime, ftLastWriteTime_dwHighDateTime;
            public uint nFileSizeHigh, nFileSizeLow;
            public uint dwReserved0, dwReserved1;
            /// <summary>
            /// The field order and the 260/14 fixed lengths must match the native WIN32_FIND_DATAW
            /// layout. Any change shifts every later field and corrupts the file names.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        // Throttling centralisé des callbacks UI : un seul timestamp
        // pour limiter la fréquence des rapports de progression.
        private class ProgressCounter
        {
            private readonly IProgress<ScanProgress>? _progress;
            private long _bytes;
            private int _folders;
            /// <summary>
            /// Timestamps are in UTC so clock changes to local time do not affect the throttle.
            /// </summary>
            private DateTime _lastReport = DateTime.MinValue;

            public ProgressCounter(IProgress<ScanProgress>? progress) => _progress = progress;

            public void Increment(long folderSize, string currentPath)
            {
                // This keeps the largest cumulative size seen so far, not a running sum. Children
                // finish before their parent, so as the scan climbs back up, this tends toward the
                // root total.
                _bytes = Math.Max(_bytes, folderSize);
                _folders++;
                if (_progress == null) return;
                // Calls that come within 80 ms of the last report are dropped. The first call
                // always reports because _lastReport starts at MinValue.
                if ((DateTime.UtcNow - _lastReport).TotalMilliseconds < 80) return;
                _lastReport = DateTime.UtcNow;
                _progress.Report(new ScanProgress
                {
                    CurrentPath = currentPath,
                    ScannedBytes = _bytes,
                    FoldersScanned = _folders
                });
            }
        }
    }
}

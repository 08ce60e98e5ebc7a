namespace DiagHubv2.Services
{
    /// <summary>
    /// The cleaning actions of the storage view, with the outcome worded for its toast.
    /// </summary>
    internal static class StorageActions
    {
        internal class ActionResult
        {
            public bool Success { get; set; }
            public long FreedBytes { get; set; }
            public string Message { get; set; } = "";
        }

        internal static ActionResult CleanTempFiles()
        {
            long freed = CleanupService.CleanTempFiles();
            return new ActionResult
            {
                Success = true,
                FreedBytes = freed,
                Message = freed > 0
                    ? StorageScanner.FormatBytes(freed) + " libérés dans les fichiers temporaires."
                    : "Aucun fichier temporaire de plus de 7 jours à supprimer."
            };
        }

        /// <summary>CleanupService does not measure the bin, so no freed size is given.</summary>
        internal static ActionResult EmptyRecycleBin()
        {
            CleanupService.EmptyRecycleBin();
            return new ActionResult { Success = true, Message = "Corbeille vidée." };
        }
    }
}

using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace DiagHubv2.Services
{
    internal enum RatingSendResult { Ok, Failed }

    /// <summary>
    /// Note de l'application (1 à 5 étoiles) : envoi sur le canal minimal (la note et la version,
    /// rien sur la machine ni la session) et report de la demande.
    /// </summary>
    internal static class RatingService
    {
        private const string RegistryKey = @"Software\DiagHub";
        private const string DeferValueName = "RatingDeferUntil";
        private static readonly TimeSpan DeferDelay = TimeSpan.FromDays(7);

        public static async Task<RatingSendResult> SubmitRatingWithMinimalChannelAsync(int rating)
        {
            string body = "{\"rating\":" + rating +
                          ",\"app_version\":" + FeedbackService.JsonString(ChangelogService.CurrentVersion) + "}";
            var res = await FeedbackService.PostJsonAsync("/rating", body);
            return res.Success ? RatingSendResult.Ok : RatingSendResult.Failed;
        }

        // "Plus tard" : date UTC (format "o") avant laquelle la note n'est plus redemandée.
        public static void SetRatingDefer()
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RegistryKey))
                    key?.SetValue(DeferValueName, DateTime.UtcNow.Add(DeferDelay).ToString("o", CultureInfo.InvariantCulture));
            }
            catch { }
        }
    }
}

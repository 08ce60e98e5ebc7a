namespace DiagHubv2.Services
{
    internal enum RelevanceAnswer { Yes, Mixed, No }

    internal enum RelevanceDirection { High, Low }

    /// <summary>
    /// Réponse à « le résultat de cette analyse est-il pertinent ? », envoyée sans attendre avec
    /// les mêmes valeurs que le sondage de sortie.
    /// </summary>
    internal static class RelevanceService
    {
        public static void LogAnswerFireAndForget(RelevanceAnswer answer, RelevanceDirection? direction = null)
        {
            string relevance = answer == RelevanceAnswer.Yes ? "relevant"
                             : answer == RelevanceAnswer.Mixed ? "mixed" : "not_relevant";
            string dir = direction == null ? null
                       : direction == RelevanceDirection.High ? "too_high" : "too_low";
            _ = ScanReportService.SendRelevanceFeedbackAsync(relevance, dir);
        }
    }
}

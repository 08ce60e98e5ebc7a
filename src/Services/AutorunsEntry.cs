/*
 * Plain data holder for one Windows startup item; string properties start empty, so readers need
 * no null checks unless a caller assigns null.
 */
namespace DiagHubv2.Services
{
    /// <summary>
    /// Représente un élément de démarrage Windows (autorun).
    /// </summary>
    public class AutorunsEntry
    {
        public string Name { get; set; } = "";
        public string Publisher { get; set; } = "";
        public string Location { get; set; } = "";
        public bool IsEnabled { get; set; }
        public bool IsCritical { get; set; }
        public string Category { get; set; } = "";
        public string Description { get; set; } = "";
    }
}

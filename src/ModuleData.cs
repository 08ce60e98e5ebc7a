using System.ComponentModel;

namespace DiagHubv2
{
    internal class ModuleData
    {
        public string Key { get; set; }
        /// <summary>
        /// A new module starts in the "ok" state and shows "—" as its value until one is set.
        /// </summary>
        public string State { get; set; } = "ok";
        public string Value { get; set; } = "—";
        public string Description { get; set; } = "";
        /// <summary>
        /// Multi-line technical detail text for the module; empty by default.
        /// </summary>
        public string TechSpecs { get; set; } = "";
    }
}

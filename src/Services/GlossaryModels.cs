using System.Collections.Generic;
using System.Windows;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Une entrée du glossaire : un terme technique expliqué en français simple.
    /// Conçu pour zéro-jargon — pas de mots anglais non traduits.
    /// </summary>
    public class GlossaryEntry
    {
        /// <summary>
        /// Exported as the "key" field, alongside the display term.
        /// </summary>
        public string Key { get; set; }
        public string Term { get; set; }          // Terme court affiché (ex: "SSD", "Antivirus")
        public string Fr { get; set; }            // Définition FR
        public string En { get; set; }            // Définition EN
        public string WhyDiagHub { get; set; }    // Pourquoi DiagHub le mentionne
        /// <summary>
        /// The exporter sorts on this with an ordinal comparison, so the case of the category name
        /// changes the order.
        /// </summary>
        public string Category { get; set; }      // "Storage" | "Security" | "Updates" | "Health" | "Network"
        public bool IsEssential { get; set; }
        /// <summary>
        /// May be null; the exporter writes null the same as an empty list.
        /// </summary>
        public List<CareTip> CareTips { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// Priorité d'affichage : basse valeur = montrée en premier dans la catégorie.
        /// Permet de mettre les termes essentiels avant les termes marketing.
        /// </summary>
        public int Priority { get; set; } = 100;
    }

    /// <summary>
    /// A single care note attached to a glossary entry, exported in both languages together with
    /// its source and myth flag.
    /// </summary>
    public class CareTip
    {
        public string Fr { get; set; }
        public string En { get; set; }
        /// <summary>
        /// Null values are exported as JSON null.
        /// </summary>
        public string Source { get; set; }  // ex: "Microsoft Windows — Optimize SSD"
        /// <summary>
        /// Si true, c'est un "mythe" ou "anti-pattern" expliqué comme tel — utilisé dans
        /// le glossaire pour rendre la note visible avec un style distinct.
        /// </summary>
        public bool IsMyth { get; set; }
    }
}

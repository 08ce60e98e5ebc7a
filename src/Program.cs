/*
 * Holds the main window's fixed lookup data: French and English text tables, key orders for
 * modules, performance profiles and cards, feedback zones, category emoji and colors, vector icon
 * outlines, a color palette and per-user tutorial flag paths. Short lowercase keys such as
 * "storage" or "cpu" tie the tables together. The same key picks an outline from IconPaths and,
 * with a "mod_" or "explain_" prefix, a label or explanation from StrFr or StrEn. Every field is
 * static readonly, so it is set up once, before first use, and shared by every MainWindow
 * instance. Readonly only blocks reassigning the field, so the arrays and dictionaries it points
 * to can still be changed at run time, and every window would see the change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace DiagHubv2
{
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Key is the identifier; FrLabel/EnLabel and FrSubtitle/EnSubtitle are the per-language texts.
        /// Array order is the declaration order. The keys "battery" and "storage" also appear as
        /// health keys, so the same string serves more than one role.
        /// </summary>
        private static readonly (string Key, string FrLabel, string EnLabel, string Icon, string FrSubtitle, string EnSubtitle)[] AdvTabs = new[]
        {
            ("disk",      "Disque",               "Disk",              "▦", "Santé SMART, température, secteurs défectueux",     "SMART health, temperature, bad sectors"),
            ("process",   "Processus",            "Processes",         "⊞", "Programmes actifs, CPU et RAM en temps réel",        "Active programs, CPU and RAM in real-time"),
            ("sensors",   "Capteurs",             "Sensors",           "○", "Températures et activité système live",             "Live temperatures and system activity"),
            ("autoruns",  "Démarrage avancé",     "Advanced startup",  "⟳", "Apps, services et tâches au démarrage Windows",      "Apps, services and tasks at Windows startup"),
            ("battery",   "Batterie",             "Battery",           "▮", "Cycles de charge, autonomie estimée, santé",        "Charge cycles, estimated autonomy, health"),
            ("storage",   "Gestionnaire de stockage", "Storage manager", "▤", "Carte interactive de l'espace disque (plein écran)", "Interactive disk space map (fullscreen)")
        };

        /// <summary>
        /// Holds the same eight keys in the same order as AllSanteKeys, so both arrays give the
        /// same sequence until one is edited without the other. StrFr and StrEn each hold a "mod_"
        /// + key label and an "explain_" + key text for every key here, and IconPaths holds an
        /// outline under the bare key. For example, "temperature" gives "mod_temperature", which is
        /// "Température" or "Temperature". If a key is added without those entries, the Dictionary
        /// indexer throws KeyNotFoundException for it, and TryGetValue returns false.
        /// </summary>
        private static readonly string[] _comprendreOrder = { "storage", "memory", "cpu", "gpu", "battery", "temperature", "updates", "startup" };

        /// <summary>
        /// Because it is static, one object serves every MainWindow instance and every thread, so a
        /// lock taken on it excludes all other holders in the process, whichever window they belong
        /// to. Because it is private, no code outside this class can lock on the same object.
        /// Locking on the window or on a Type would not give that guarantee, since any code with a
        /// reference to them could lock too.
        /// </summary>
        private static readonly object _crashLogLock = new object();

        /// <summary>
        /// Maps six module keys to another lowercase term, and the mapping is not an identity map.
        /// "memory" gives "ram", "storage" gives "ssd", "battery" gives "batterie" and
        /// "temperature" gives "ventilateur", while "cpu" and "gpu" map to themselves. "updates"
        /// and "startup" have no entry, so the indexer throws KeyNotFoundException for them and
        /// TryGetValue returns false. Keys compare ordinally and case-sensitively, so "CPU" finds
        /// nothing. With indexer-style initialization, a repeated key would silently keep its last
        /// value instead of throwing.
        /// </summary>
        private static readonly Dictionary<string, string> _moduleCareTerm = new Dictionary<string, string>
        {
            ["cpu"] = "cpu",
            ["memory"] = "ram",
            ["gpu"] = "gpu",
            ["storage"] = "ssd",
            ["battery"] = "batterie",
            ["temperature"] = "ventilateur"
        };

        /// <summary>
        /// A loop over this array visits "storage" first and "startup" last. It contains every key
        /// of CardPriorityOrder and of _moduleCareTerm. "battery" and "storage" are also AdvTabs
        /// keys, so a key on its own does not tell which table it came from. IconPaths keeps one
        /// entry per key, so the "battery" module shares its outline with the battery symptom and
        /// the advanced tab.
        /// </summary>
        private static readonly string[] AllSanteKeys = { "storage", "memory", "cpu", "gpu", "battery", "temperature", "updates", "startup" };

        /// <summary>
        /// Each of these four keys has an outline in IconPaths, a "mod_" + key label and an
        /// "explain_prebuy_" + key text in both StrFr and StrEn. For example, "gaming" gives "Jeux
        /// vidéo" or "Gaming". The explanation prefix is "explain_prebuy_", not "explain_", so a
        /// lookup of "explain_office" finds nothing. None of the four keys matches a module or
        /// symptom key, so all three sets can share IconPaths without one entry replacing another.
        /// </summary>
        private static readonly string[] AllPerfKeys = { "office", "media", "gaming", "pro" };

        /// <summary>
        /// Each tuple carries its key with both labels, so this single array serves both languages
        /// without going through StrFr or StrEn. Array order gives the list order: eleven zones,
        /// with "none" at index 0 and "other" last. "storage", "battery" and "disk" are also
        /// AdvTabs keys. The Windows updates zone uses "update", in the singular, which does not
        /// equal the "updates" module key. An array has no uniqueness check, so a repeated key
        /// would give two entries, and a first-match search would return only the earlier one.
        /// </summary>
        private static readonly (string Key, string LabelFr, string LabelEn)[] FeedbackZones = new[]
        {
            ("none",      "Aucune en particulier",            "None in particular"),
            ("dashboard", "Tableau de bord (sphère, cards)",  "Dashboard (sphere, cards)"),
            ("tools",     "Outils avancés",                   "Advanced tools"),
            ("sphere",    "Sphère / animation",               "Sphere / animation"),
            ("tutorial",  "Tutoriel / accueil",               "Tutorial / welcome"),
            ("storage",   "Gestionnaire de stockage",         "Storage manager"),
            ("battery",   "Batterie",                         "Battery"),
            ("disk",      "Disque dur / SSD",                 "Disk / SSD"),
            ("security",  "Protection antivirus",             "Antivirus protection"),
            ("update",    "Mises à jour Windows",             "Windows updates"),
            ("other",     "Autre",                            "Other")
        };

        /// <summary>
        /// Keys are the French category names with their accents, compared ordinally and
        /// case-sensitively, so "Energie" or "énergie" finds nothing. The same ten keys appear in
        /// _categoryColors, so every category with an emoji also has a color. The ⚙, 🛡 and 🖥
        /// entries add U+FE0F, the Unicode emoji presentation selector, because those base
        /// characters may otherwise show as plain text symbols. This initializer calls Add, so a
        /// repeated key throws ArgumentException while the type is being set up, which shows up as
        /// TypeInitializationException on first use of MainWindow.
        /// </summary>
        private static readonly Dictionary<string, string> _categoryEmojis = new Dictionary<string, string>
        {
            { "Matériel", "🧠" },
            { "Stockage", "💾" },
            { "Énergie", "🔋" },
            { "Système", "⚙\uFE0F" },
            { "Sécurité", "🛡\uFE0F" },
            { "Mises à jour", "🔄" },
            { "Démarrage", "🚀" },
            { "Affichage", "🖥\uFE0F" },
            { "Connectique", "🔌" },
            { "Réseau", "🌐" }
        };

        /// <summary>
        /// Uses the same ten French keys as _categoryEmojis, matched ordinally. FromRgb sets alpha
        /// to 255, so every color here is fully opaque. Three values also appear in the palette
        /// below: "Matériel" is OptAccent (34, 211, 238), "Stockage" is OptGreen (52, 211, 153) and
        /// "Démarrage" is OptAmber (245, 158, 11). Each pair is two separate values, so editing one
        /// leaves the other unchanged. Color is a struct, so a lookup returns a copy and cannot
        /// alter the stored entry. A duplicate key would throw during type initialization, as in
        /// _categoryEmojis.
        /// </summary>
        private static readonly Dictionary<string, Color> _categoryColors = new Dictionary<string, Color>
        {
            { "Matériel", Color.FromRgb(34, 211, 238) },
            { "Stockage", Color.FromRgb(52, 211, 153) },
            { "Énergie", Color.FromRgb(245, 200, 50) },
            { "Système", Color.FromRgb(192, 86, 255) },
            { "Sécurité", Color.FromRgb(239, 68, 68) },
            { "Mises à jour", Color.FromRgb(96, 165, 250) },
            { "Démarrage", Color.FromRgb(245, 158, 11) },
            { "Affichage", Color.FromRgb(236, 72, 153) },
            { "Connectique", Color.FromRgb(20, 184, 166) },
            { "Réseau", Color.FromRgb(129, 140, 248) }
        };

        /// <summary>
        /// Outlines in WPF path markup. M moves, L, H and V draw straight lines, A draws an
        /// elliptical arc (radii, rotation, large-arc flag, sweep flag, end point), C draws a cubic
        /// Bézier curve and Z closes the figure. Coordinates stay within a 24-unit square. Segments
        /// such as "M7,9 H17" in "office" are open lines that enclose no area, so they show only
        /// when stroked. In "storage", "M6.5,8 A0.5,0.5 0 1 0 7.5,8 A0.5,0.5 0 0 0 6.5,8 Z" builds
        /// a dot of radius 0.5 from two half arcs, because an arc that ends where it starts draws
        /// nothing.
        /// </summary>
        private static readonly Dictionary<string, string> IconPaths = new Dictionary<string, string>
        {
            ["office"] = "M5,5 H19 A1,1 0 0 1 20,6 V18 A1,1 0 0 1 19,19 H5 A1,1 0 0 1 4,18 V6 A1,1 0 0 1 5,5 Z M7,9 H17 M7,12 H17 M7,15 H13",
            ["media"] = "M4,5 H20 A1,1 0 0 1 21,6 V16 A1,1 0 0 1 20,17 H4 A1,1 0 0 1 3,16 V6 A1,1 0 0 1 4,5 Z M10,8 L14,11.5 L10,15 Z M9,20 H15",
            ["gaming"] = "M5,8 H19 A2,2 0 0 1 21,10 V14 A2,2 0 0 1 19,16 H17 L15,18 H9 L7,16 H5 A2,2 0 0 1 3,14 V10 A2,2 0 0 1 5,8 Z M7,12 H10 M8.5,10.5 V13.5 M14,10 A1,1 0 1 0 16,10 A1,1 0 0 0 14,10 Z M16,13 A1,1 0 1 0 18,13 A1,1 0 0 0 16,13 Z",
            ["pro"] = "M5,5 H19 A1,1 0 0 1 20,6 V16 A1,1 0 0 1 19,17 H5 A1,1 0 0 1 4,16 V6 A1,1 0 0 1 5,5 Z M8,20 H16 M12,17 V20 M9,9 L11,12 L9,15 M13,15 H16",
            ["slow"] = "M12,2 A10,10 0 1 0 22,12 A10,10 0 0 0 12,2 Z M12,7 V12 L8,15",
            ["hot"] = "M12,2 C13,5 15,6 15,9 C15,11 14,11 13,11 C14,12 16,13 16,16 A4,4 0 0 1 8,16 C8,14 9,13 10,12 C9,11 8,10 8,8 C8,5 10,3 12,2 Z M11,15 A1.5,1.5 0 0 0 13,15 A1.5,1.5 0 0 0 11,15 Z",
            ["battery"] = "M4.5,7 H17.5 A1.5,1.5 0 0 1 19,8.5 V15.5 A1.5,1.5 0 0 1 17.5,17 H4.5 A1.5,1.5 0 0 1 3,15.5 V8.5 A1.5,1.5 0 0 1 4.5,7 Z M20,10 V14 M5.5,9 H13.5 A0.5,0.5 0 0 1 14,9.5 V14.5 A0.5,0.5 0 0 1 13.5,15 H5.5 A0.5,0.5 0 0 1 5,14.5 V9.5 A0.5,0.5 0 0 1 5.5,9 Z",
            ["crash"] = "M12,3 L22,20 L2,20 Z M12,10 V14 M12,17 V17.01",
            ["boot"] = "M2,15 A6,6 0 0 0 14,15 A4,4 0 0 0 6,15 A2,2 0 0 0 10,15 M14,15 A3,3 0 0 0 18,18 L21,15 L20,5 L17,9 M21,5 L18,9",
            ["noise"] = "M3,9 H7 L12,5 V19 L7,15 H3 Z M15,9 A4,4 0 0 1 15,15 M18,7 A6,6 0 0 1 18,17",
            ["storage"] = "M5,6 H19 A1,1 0 0 1 20,7 V9 A1,1 0 0 1 19,10 H5 A1,1 0 0 1 4,9 V7 A1,1 0 0 1 5,6 Z M5,14 H19 A1,1 0 0 1 20,15 V17 A1,1 0 0 1 19,18 H5 A1,1 0 0 1 4,17 V15 A1,1 0 0 1 5,14 Z M6.5,8 A0.5,0.5 0 1 0 7.5,8 A0.5,0.5 0 0 0 6.5,8 Z M6.5,16 A0.5,0.5 0 1 0 7.5,16 A0.5,0.5 0 0 0 6.5,16 Z",
            ["memory"] = "M4,8 H20 A1,1 0 0 1 21,9 V16 A1,1 0 0 1 20,17 H4 A1,1 0 0 1 3,16 V9 A1,1 0 0 1 4,8 Z M6,8 V6 M10,8 V6 M14,8 V6 M18,8 V6 M6,17 V19 M18,17 V19 M7.5,11 H16.5 A0.5,0.5 0 0 1 17,11.5 V13.5 A0.5,0.5 0 0 1 16.5,14 H7.5 A0.5,0.5 0 0 1 7,13.5 V11.5 A0.5,0.5 0 0 1 7.5,11 Z",
            ["cpu"] = "M7,6 H17 A1,1 0 0 1 18,7 V17 A1,1 0 0 1 17,18 H7 A1,1 0 0 1 6,17 V7 A1,1 0 0 1 7,6 Z M9.5,9 H14.5 A0.5,0.5 0 0 1 15,9.5 V14.5 A0.5,0.5 0 0 1 14.5,15 H9.5 A0.5,0.5 0 0 1 9,14.5 V9.5 A0.5,0.5 0 0 1 9.5,9 Z",
            ["gpu"] = "M3,8 H21 A1,1 0 0 1 22,9 V16 A1,1 0 0 1 21,17 H3 A1,1 0 0 1 2,16 V9 A1,1 0 0 1 3,8 Z M5.8,12.5 A2.2,2.2 0 1 0 10.2,12.5 A2.2,2.2 0 0 0 5.8,12.5 Z",
            ["temperature"] = "M12,3 V14 M9,17 A3,3 0 1 0 15,17 A3,3 0 0 0 9,17 Z M14,6 H16 M14,9 H16 M14,12 H16",
            ["updates"] = "M4,12 A8,8 0 0 1 18,7 M20,12 A8,8 0 0 1 6,17 M14,3 L18,7 L14,11 M10,21 L6,17 L10,13",
            ["startup"] = "M4,12 A8,8 0 1 0 20,12 A8,8 0 0 0 4,12 Z M12,4 V12 M9,2.5 H15"
        };

        /// <summary>
        /// FromRgb sets alpha to 255, so this light cyan is opaque. OptSoft and OptMuted below use
        /// FromArgb instead, whose first argument is alpha. These fields are Color values, not
        /// brushes, so drawing with one needs a brush made from it, for example new
        /// SolidColorBrush(OptInk).
        /// </summary>
        private static readonly Color OptInk = Color.FromRgb(197, 242, 251);
        /// <summary>
        /// FromArgb takes alpha first. Here 220 of 255 gives about 86% opacity over red 198, green
        /// 230 and blue 240, so whatever is behind shows through a little. Reading the arguments in
        /// FromRgb order would wrongly treat 220 as the red channel.
        /// </summary>
        private static readonly Color OptSoft = Color.FromArgb(220, 198, 230, 240);
        /// <summary>
        /// Alpha 140 of 255 gives about 55% opacity. Each color channel (150, 180, 198) is also
        /// lower than in OptSoft, so this color shows less strongly over a dark background than
        /// OptSoft does.
        /// </summary>
        private static readonly Color OptMuted = Color.FromArgb(140, 150, 180, 198);
        /// <summary>
        /// Same RGB as the "Matériel" entry in _categoryColors, so the two currently match, but
        /// each is a separate value and editing one leaves the other unchanged.
        /// </summary>
        private static readonly Color OptAccent = Color.FromRgb(34, 211, 238);
        /// <summary>
        /// Same RGB as the "Stockage" entry in _categoryColors; the two values are separate, so an
        /// edit to one does not carry over to the other.
        /// </summary>
        private static readonly Color OptGreen = Color.FromRgb(52, 211, 153);
        /// <summary>
        /// Same RGB as the "Démarrage" entry in _categoryColors; they stay equal only as long as
        /// both are edited together.
        /// </summary>
        private static readonly Color OptAmber = Color.FromRgb(245, 158, 11);
        /// <summary>
        /// Opaque and close to black: no channel goes above 13 of 255.
        /// </summary>
        private static readonly Color OptDeep = Color.FromRgb(4, 7, 13);

        /// <summary>
        /// Indexer-style initialization assigns the entries in order, so a key set twice keeps its
        /// last text without any error. "sym_hot" is first set to "PC chaud" and then to "PC
        /// chauffe", so the dictionary holds "PC chauffe", and the other five "sym_" keys are
        /// likewise replaced by their second text. Some texts carry composite-format placeholders
        /// filled by string.Format. In "scanNotAvailableThirdParty", {0} appears twice and both
        /// take the same argument. A literal brace in any formatted text would have to be doubled.
        /// Lookups are ordinal and case-sensitive, so a text needed in both languages has to be
        /// added here and to StrEn.
        /// </summary>
        private static readonly Dictionary<string, string> StrFr = new Dictionary<string, string>
        {
            ["booting"] = "INITIALISATION",
            ["bootSub"] = "Bonjour. Préparation de votre diagnostic",
            ["scanning"] = "ANALYSE EN COURS",
            ["online"] = "EN LIGNE",
            ["session"] = "SESSION",
            ["scanLast"] = "DERNIER SCAN",
            ["moments"] = "à l'instant",
            ["rescan"] = "Relancer un scan",
            ["rescanning"] = "Analyse en cours…",
            ["advanced"] = "Mode avancé",
            ["healthIndex"] = "INDICE DE SANTÉ",
            ["onTen"] = "sur 100",
            ["allGood"] = "Tout va bien. Ton PC est en pleine forme.",
            ["allGoodSub"] = "Aucun problème détecté. Tu peux travailler tranquillement.",
            ["minorWarning"] = "Quelques petites choses à régler, sans urgence.",
            ["minorWarningSub"] = "Rien de grave, mais un peu d'entretien ferait du bien à ton PC.",
            ["serious"] = "Ton PC a besoin de ton attention.",
            ["seriousSub"] = "Plusieurs points importants à régler. On t'explique tout, étape par étape.",
            ["modulesTitle"] = "COMPOSANTS SURVEILLÉS",
            ["okLabel"] = "Va bien",
            ["warnLabel"] = "À surveiller",
            ["critLabel"] = "Important",
            ["unknownLabel"] = "Non mesuré",
            ["okPrebuyLabel"] = "Excellent",
            ["warnPrebuyLabel"] = "Adapté",
            ["critPrebuyLabel"] = "Insuffisant",
            ["closeBtn"] = "Fermer",
            ["recommend"] = "CE QU'ON TE CONSEILLE",
            ["techSpecs"] = "DÉTAILS TECHNIQUES",
            ["whatIs"] = "C'EST QUOI ?",
            ["symCauses"] = "CAUSES POSSIBLES",
            ["historyTitle"] = "ÉVOLUTION SUR 30 JOURS",
            ["advancedOn"] = "AVANCÉ",
            ["advancedOff"] = "ÉTAT DE SANTÉ",
            ["prebuy"] = "PERFORMANCE",
            ["replayIntro"] = "Rejouer l'intro",
            ["symptomsTitle"] = "TU AS REMARQUÉ QUELQUE CHOSE ?",
            ["symptomsCta"] = "Tu as remarqué quelque chose ?",
            ["symptomsSub"] = "Clique sur un symptôme : on croise ton ressenti avec ce qu'on a mesuré.",
            ["symptomsClose"] = "Fermer",
            ["symptomNone"] = "Aucun symptôme sélectionné",
            ["moreMenu"] = "Plus d'options",
            ["exportReport"] = "Exporter le rapport complet",
            ["exportSub"] = "HTML · Rapport complet",
            ["copyId"] = "Copier l'ID de session",
            ["aboutDiag"] = "À propos de DiagHub",
            ["pcInfo"] = "Infos du PC",
            ["pcInfoSub"] = "Carte mère, CPU, GPU, RAM, stockage, Windows",
            ["advancedTools"] = "Outils avancés",
            ["advancedToolsSub"] = "Diagnostic profond par composant",
            ["glossary"] = "Glossaire",
            ["glossarySub"] = "Tous les termes techniques expliqués simplement",
            ["glossaryTitle"] = "GLOSSAIRE",
            ["glossarySearchHint"] = "Rechercher un terme…",
            ["glossaryAllCategories"] = "Tout",
            ["glossaryNoResults"] = "Aucun terme ne correspond.",
            ["glossarySelectHint"] = "Choisis un terme dans la liste pour voir son explication.",
            ["glossaryBreadcrumbHome"] = "Accueil",
            ["glossaryWhySection"] = "POURQUOI DIAGHUB TE LE MONTRE",
            ["glossaryCareSection"] = "ASTUCES POUR EN PRENDRE SOIN",
            ["glossaryMythSection"] = "MYTHES À ÉVITER",
            ["learnLabel"] = "Apprendre",
            ["learnSub"] = "Encyclopédie des composants & astuces de soin",
            ["symptomsNavHint"] = "Clic = sélection · Maintien = analyse",
            ["closeOverlay"] = "FERMER",
            ["prebuyIndex"] = "INDICE DE PUISSANCE",
            ["mod_slow"] = "PC lent",
            ["mod_hot"] = "PC chauffe",
            ["mod_battery"] = "Batterie",
            ["mod_crash"] = "PC qui plante",
            ["mod_boot"] = "Démarrage lent",
            ["mod_noise"] = "Bruit inhabituel",
            ["mod_office"] = "Bureautique",
            ["mod_media"] = "Multimédia",
            ["mod_gaming"] = "Jeux vidéo",
            ["mod_pro"] = "Création",
            ["explain_prebuy_office"] = "Word, Excel, mails, navigation web, visioconférence. C'est l'usage de base que toute machine doit pouvoir faire confortablement.",
            ["explain_prebuy_media"] = "Regarder des films, écouter de la musique, traiter des photos basiques, streamer en HD. Demande un peu plus que la bureautique.",
            ["explain_prebuy_gaming"] = "Jouer à des jeux récents en qualité décente. Demande une carte graphique dédiée et au moins 16 Go de RAM.",
            ["explain_prebuy_pro"] = "Montage vidéo, modélisation 3D, machine learning, développement lourd. Demande beaucoup de RAM, un CPU rapide, idéalement un GPU dédié.",
            ["mod_storage"] = "Stockage",
            ["mod_memory"] = "Mémoire (RAM)",
            ["mod_cpu"] = "Processeur",
            ["mod_gpu"] = "GPU",
            ["mod_temperature"] = "Température",
            ["sym_slow"] = "PC lent",
            ["sym_hot"] = "PC chaud",
            ["sym_battery"] = "Batterie courte",
            ["sym_crash"] = "PC plante",
            ["sym_boot"] = "Démarre lent",
            ["sym_noise"] = "PC bruyant",
            ["mod_updates"] = "Mises à jour",
            ["mod_startup"] = "Démarrage",
            ["explain_sym_slow"] = "Quand ton PC met du temps à répondre, ouvrir des programmes ou changer d'onglet. Souvent dû à un disque saturé, peu de mémoire vive, ou un disque dur mécanique vieillissant.",
            ["explain_sym_hot"] = "Si ton ventilateur tourne fort en permanence ou que ton PC est chaud au toucher, c'est qu'il a du mal à évacuer sa chaleur. À la longue, ça abîme les composants.",
            ["explain_sym_battery"] = "Comme la batterie d'un téléphone, celle de ton portable s'use avec le temps. La 'santé' indique combien d'énergie elle peut encore stocker par rapport à neuve.",
            ["explain_sym_crash"] = "Quand ton PC se fige, redémarre tout seul ou affiche un écran bleu. Souvent causé par des pilotes en erreur ou des mises à jour Windows critiques manquantes.",
            ["explain_sym_boot"] = "Si ton PC met plus d'une minute à devenir utilisable après l'allumage, c'est anormal. Souvent dû à trop de programmes lancés au démarrage ou un disque dur mécanique.",
            ["explain_sym_noise"] = "Cliquetis, ronflement, vibrations inhabituelles. Ça ne se mesure pas par notre logiciel, mais on peut t'aider à identifier la source probable.",
            ["explain_storage"] = "C'est comme l'armoire de ton PC : c'est là que sont rangés tes fichiers, photos et programmes. Quand elle est trop pleine, ton PC ralentit.",
            ["explain_memory"] = "C'est l'espace de travail temporaire de ton PC. Plus il y en a, plus ton PC peut faire de choses en même temps sans ramer.",
            ["explain_cpu"] = "C'est le cerveau de ton PC. Plus il est puissant, plus tout va vite : ouvrir des programmes, naviguer, regarder des vidéos.",
            ["explain_gpu"] = "C'est la puce qui dessine tout ce que tu vois à l'écran. Très utile pour les jeux, les vidéos et le montage.",
            ["explain_battery"] = "Comme la batterie d'un téléphone : elle s'use avec le temps. Sa \"santé\" indique combien d'énergie elle peut encore stocker.",
            ["explain_temperature"] = "Ton PC chauffe quand il travaille. S'il est trop chaud trop longtemps, ça abîme les composants à la longue.",
            ["explain_updates"] = "Microsoft envoie régulièrement des correctifs pour Windows. Les installer protège ton PC et corrige les bugs.",
            ["explain_startup"] = "Les programmes qui se lancent automatiquement quand tu allumes ton PC. Trop nombreux = démarrage lent.",
            ["sym_slow"] = "PC lent",
            ["sym_hot"] = "PC chauffe",
            ["sym_battery"] = "Batterie faible",
            ["sym_crash"] = "PC qui plante",
            ["sym_boot"] = "Démarrage lent",
            ["sym_noise"] = "Bruit inhabituel",
            ["symdesc_slow"] = "Tout met du temps à répondre",
            ["symdesc_hot"] = "Le ventilateur tourne fort",
            ["symdesc_battery"] = "Se décharge trop vite",
            ["symdesc_crash"] = "Écrans bleus ou freezes",
            ["symdesc_boot"] = "Long à s'allumer",
            ["symdesc_noise"] = "Cliquetis, ronflement, vibrations",
            ["securityProtected"] = "Protégé",
            ["securityActivityRecent"] = "Protégé · activité récente",
            ["securityWatchSignatures"] = "Signatures à mettre à jour",
            ["securityWatchScan"] = "Analyse à planifier",
            ["securityWatchActivity"] = "Activité suspecte récente",
            ["securityDisabled"] = "Protection désactivée",
            ["securityNone"] = "Aucune protection détectée",
            ["securityPill_protected"] = "ACTIVE",
            ["securityPill_activityRecent"] = "ACTIVE · NETTOYÉE",
            ["securityPill_watchSignatures"] = "MAJ SIGNATURES",
            ["securityPill_watchScan"] = "SCAN RECOMMANDÉ",
            ["securityPill_watchActivity"] = "À SURVEILLER",
            ["securityPill_disabled"] = "DÉSACTIVÉE",
            ["securityPill_none"] = "AUCUNE",
            ["securityStatusSection"] = "ÉTAT",
            ["securityRecentSection"] = "ACTIVITÉ RÉCENTE : 30 JOURS ({0})",
            ["securityActionSection"] = "ACTION",
            ["securityRealtimeOn"] = "Protection en temps réel",
            ["securitySignaturesUpToDate"] = "Signatures antivirus à jour",
            ["securityLastScan"] = "Dernière analyse",
            ["securityScanRecent"] = "récente",
            ["securityScanDaysAgo"] = "il y a {0} jours",
            ["securityScanLongAgo"] = "il y a {0} jours",
            ["securityNoScan"] = "Aucune analyse récente",
            ["securityNoThreats"] = "Aucune menace détectée ces 30 derniers jours.",
            ["securityScanBtn"] = "⏵ Lancer une analyse rapide",
            ["securityScanBtnHint"] = "Defender · ~2-5 minutes",
            ["sigUpdateBtn"] = "↻ Mettre à jour les définitions",
            ["sigUpdateBtnHint"] = "Defender · ~30 secondes en arrière-plan",
            ["sigUpdateStartedTitle"] = "Mise à jour lancée",
            ["sigUpdateStartedBody"] = "Les définitions antivirus se mettent à jour en arrière-plan. Tu peux continuer à utiliser DiagHub, ça prend environ 30 secondes.",
            ["sigUpdateFailedTitle"] = "Mise à jour impossible",
            ["sigUpdateFailedBody"] = "DiagHub n'a pas pu lancer la mise à jour. Ouvre Sécurité Windows et lance la mise à jour manuellement.",
            ["sigUpdateUnavailableTitle"] = "Defender introuvable",
            ["sigUpdateUnavailableBody"] = "DiagHub n'a pas trouvé MpCmdRun.exe sur ce PC. Ouvre Sécurité Windows pour mettre à jour manuellement.",
            ["changelogTitle"] = "QUOI DE NEUF",
            ["changelogSubtitle"] = "Les nouveautés de DiagHub, version par version.",
            ["changelogMenuItem"] = "Quoi de neuf",
            ["changelogMenuSubNew"] = "Nouveau · clique pour voir",
            ["changelogMenuSubSeen"] = "Historique des versions de DiagHub",
            ["changelogHintBubble"] = "Il y a du nouveau sur DiagHub",
            ["changelogHintAction"] = "Clique sur ··· pour voir",
            ["changelogVersionLabel"] = "Version {0}",
            ["changelogHighlightsLabel"] = "Nouveautés principales",
            ["changelogDetailsLabel"] = "Détails",
            ["scanStarting"] = "Démarrage…",
            ["scanRunning"] = "Analyse en cours · {0} %",
            ["scanRunningIndet"] = "Analyse en cours…",
            ["scanCancelling"] = "Annulation…",
            ["scanCancelBtn"] = "✕ Annuler",
            ["scanResultClean"] = "✓ Analyse terminée : aucune menace",
            ["scanResultThreats"] = "⚠ Menaces détectées : voir l'activité ci-dessous",
            ["scanResultFailed"] = "Analyse échouée : ouvre Sécurité Windows",
            ["scanNotAvailableTitle"] = "Analyse rapide indisponible",
            ["scanNotAvailableThirdParty"] = "{0} est ton antivirus actif. Lance {0} pour scanner.",
            ["scanNotAvailableNoDefender"] = "Windows Defender n'est pas accessible sur ce PC.",
            ["scanOpenSecurityBtn"] = "Ouvrir Sécurité Windows →",
            ["securityScanV2Tooltip"] = "Lance une analyse rapide avec Windows Defender. Aucun changement permanent : DiagHub ne fait que déclencher le scan.",
            ["securityDisclaimer"] = "DiagHub vérifie l'état de votre protection Windows. Aucun antivirus ne détecte 100 % des menaces. Restez prudent sur les téléchargements et les emails.",
            ["securityNoneDetected"] = "Aucun antivirus actif",
            ["securityGoogle"] = "Rechercher",
            ["securityToday"] = "aujourd'hui",
            ["securityYesterday"] = "hier",
            ["securityDaysAgo"] = "il y a {0} jours",
            ["securityProtected_detail"] = "Protection active, aucune menace récente.",
            ["securityActivityRecent_detail"] = "Quelques menaces ont été traitées récemment. La protection a bien fait son travail.",
            ["securityWatchSignatures_detail"] = "Les définitions antivirus ont plus d'une semaine. Ouvre Sécurité Windows et lance une mise à jour.",
            ["securityWatchScan_detail"] = "Aucune analyse récente. Une analyse rapide hebdomadaire est recommandée.",
            ["securityWatchActivity_detail"] = "Plusieurs menaces ont été détectées récemment. Lance une analyse rapide pour vérifier que tout est nettoyé.",
            ["securityDisabled_detail"] = "La protection en temps réel est désactivée. Réactive-la dans Sécurité Windows.",
            ["securityNone_detail"] = "Aucun antivirus actif détecté. Ouvre Sécurité Windows pour vérifier : sans protection, ton PC est vulnérable.",
            ["updatesHeaderLabel"] = "MISES À JOUR",
            ["updatesHeroUpToDate"] = "Windows est à jour",
            ["updatesHeroAvailable"] = "{0} mise(s) à jour disponible(s)",
            ["updatesHeroSecurity"] = "{0} mise(s) à jour de sécurité en attente",
            ["updatesHeroOneBehind"] = "Version Windows en retard d'une version",
            ["updatesHeroBuildOutdated"] = "Version Windows obsolète",
            ["updatesHeroNotChecked"] = "Non vérifié récemment",
            ["updatesHeroUnknown"] = "État inconnu",
            ["updatesCtaVerify"] = "⏵  Vérifier maintenant",
            ["updatesCtaReverify"] = "Re-vérifier",
            ["updatesCtaHintPrimary"] = "Windows Update · ~20-30 s",
            ["updatesCtaHintGhost"] = "Déjà vérifié récemment : clique si tu veux relancer",
            ["updatesCtaScanning"] = "Recherche en cours…",
            ["updatesCtaCancel"] = "Annuler",
            ["updatesCtaCancelling"] = "Annulation en cours…",
            ["updatesCtaCompleteClean"] = "✓ Vérification terminée : aucune mise à jour en attente",
            ["updatesCtaCompleteHasUpdates"] = "⚠ Vérification terminée : mises à jour détectées",
            ["updatesCtaFailed"] = "La vérification a échoué",
            ["updatesCtaUnavailable"] = "Windows Update est indisponible sur ce PC",
            ["updatesCtaWsus"] = "Ce PC est piloté par un serveur d'entreprise (WSUS). Les mises à jour sont gérées par ton service informatique.",
            ["updatesCtaServiceOff"] = "Le service Windows Update est désactivé sur ce PC. Pour le réactiver : clique sur Démarrer, tape Services, ouvre l'application, cherche Windows Update et choisis Démarrer.",
            ["updatesCtaOpenSettings"] = "Ouvrir Windows Update",
            ["updatesCtaRetry"] = "Réessayer",
            ["updatesInstallAll"] = "Installer les mises à jour ({0})",
            ["updatesInstallDone"] = "✓ {0} mise(s) à jour installée(s)",
            ["updatesInstallReboot"] = "Redémarre ton PC pour terminer l'installation.",
            ["updatesInstallFailed"] = "L'installation a échoué",
            ["updatesInstallElevate"] = "Relancer DiagHub en administrateur",
            ["updatesStripBuild"] = "BUILD",
            ["updatesStripLastCheck"] = "DERNIÈRE VÉRIFICATION",
            ["updatesStripLastToday"] = "Aujourd'hui",
            ["updatesStripLastYesterday"] = "Hier",
            ["updatesStripLastDaysAgo"] = "Il y a {0} jours",
            ["updatesStripLastUnknown"] = "Inconnue",
            ["updatesStripSource"] = "SOURCE",
            ["updatesStripSourceDirect"] = "Microsoft Update",
            ["updatesStripSourceWsus"] = "WSUS entreprise",
            ["updatesStripSourceWsusHint"] = "Géré par ton entreprise",
            ["updatesBuildHintUpToDate"] = "Dernière version connue",
            ["updatesBuildHintOneBehind"] = "Une version de retard",
            ["updatesBuildHintTwoBehind"] = "Plusieurs versions de retard",
            ["updatesListTitle"] = "{0} MISE(S) À JOUR DÉTECTÉE(S)",
            ["updatesMoreItems"] = "autre(s)",
            ["updatesCatSecurity"] = "Sécurité",
            ["updatesCatCritical"] = "Critique",
            ["updatesCatCumulative"] = "Cumulatif",
            ["updatesCatDriver"] = "Pilote",
            ["updatesCatFeature"] = "Version",
            ["updatesCatOptional"] = "Optionnel",
            ["updatesCatOther"] = "Autre",
            ["updatesDisclaimer"] = "Source : Microsoft Update direct. En cas de gestion par un WSUS d'entreprise, les résultats peuvent différer. La vérification ne télécharge ni n'installe rien : c'est Windows Update natif qui s'en charge.",
            ["driversSectionTitle"] = "PILOTES",
            ["driversIntro"] = "Windows Update couvre certains pilotes, mais pas tous : notamment les pilotes graphiques (NVIDIA, AMD) et ceux propres à ton constructeur. DiagHub ne peut pas dire offline si tes pilotes sont à jour, mais il t'oriente vers le bon utilitaire pour vérifier.",
            ["driversOemDetected"] = "PC DÉTECTÉ : {0}",
            ["driversOemActionExplain"] = "Pour ton PC, l'outil officiel est {0}. Il maintient automatiquement les pilotes constructeur (chipset, Wifi, batterie, capteurs…) et propose les mises à jour quand elles sortent.",
            ["driversOemActionExplainInstalled"] = "{0} est déjà installé sur ton PC : l'outil officiel pour vérifier et mettre à jour les pilotes constructeur (chipset, Wifi, batterie, capteurs…). Lance-le pour voir les mises à jour disponibles.",
            ["driversOpenOemBtn"] = "Télécharger {0} (site officiel)  →",
            ["driversOpenOemBtnInstalled"] = "Ouvrir {0}  →",
            ["driversOemNotDetected"] = "Aucun constructeur grand public détecté : ton PC est probablement monté toi-même, ou de marque non listée. Pour les pilotes, passe par les sites des fabricants de tes composants : NVIDIA App pour la carte graphique, Intel/AMD pour le chipset, le site de ta carte mère pour l'audio et le réseau.",
            ["driversHintGpu"] = "Carte graphique",
            ["driversHintNet"] = "Wi-Fi / Réseau",
            ["driversGpuNvidia"] = "Installe « NVIDIA App » (ex GeForce Experience) : gratuit, met à jour Game Ready et Studio automatiquement.",
            ["driversGpuAmd"] = "Installe « AMD Software: Adrenalin Edition » : gratuit, met à jour les pilotes AMD automatiquement.",
            ["driversGpuIntel"] = "Utilise « Intel Driver & Support Assistant » ou laisse Windows Update gérer : Intel pousse régulièrement.",
            ["driversGpuOther"] = "Vérifie sur le site du fabricant de la carte graphique.",
            ["driversNetIntel"] = "« Intel Driver & Support Assistant » maintient les pilotes Wi-Fi et Ethernet Intel à jour.",
            ["driversNetKiller"] = "Pour Killer (Qualcomm) : installe « Killer Control Center » depuis le site Killer Networking.",
            ["driversNetRealtek"] = "Realtek ne distribue pas aux particuliers : passe par l'utilitaire de ton constructeur ou ton site fabricant de carte mère.",
            ["driversNetBroadcom"] = "Broadcom ne distribue pas aux particuliers : passe par l'utilitaire de ton constructeur.",
            ["driversNetMediatek"] = "Pour MediaTek : passe par l'utilitaire de ton constructeur ou Windows Update.",
            ["driversNetOther"] = "Vérifie via l'utilitaire du fabricant de ta carte réseau.",
            ["driversCtaDeviceManager"] = "Ouvrir le Gestionnaire de périphériques Windows",
            ["driversExternalHint"] = "Pour une comparaison automatique de tous tes pilotes avec les dernières versions disponibles, des sites externes comme TousLesDrivers.com proposent un scan en ligne. DiagHub ne s'en porte pas garant : vérifie leur fiabilité avant utilisation."
        };

        /// <summary>
        /// English counterpart of StrFr, matched by key. Duplicate keys behave the same way:
        /// "sym_hot" ends as "Runs hot", "sym_battery" as "Weak battery" and "sym_noise" as
        /// "Unusual noise". Placeholders let each language place the argument where it fits:
        /// "securityScanDaysAgo" is "{0} days ago" here and "il y a {0} jours" in French, so the
        /// caller passes only the number. "securityScanDaysAgo" and "securityScanLongAgo" hold the
        /// same text in each language. As a worked example, "scanRunning" with 42 formats to
        /// "Scanning · 42 %", keeping the space before the percent sign.
        /// </summary>
        private static readonly Dictionary<string, string> StrEn = new Dictionary<string, string>
        {
            ["booting"] = "INITIALIZING",
            ["bootSub"] = "Hello there. Preparing your diagnostic",
            ["scanning"] = "SCAN IN PROGRESS",
            ["online"] = "ONLINE",
            ["session"] = "SESSION",
            ["scanLast"] = "LAST SCAN",
            ["moments"] = "just now",
            ["rescan"] = "Run a new scan",
            ["rescanning"] = "Scanning…",
            ["advanced"] = "Advanced mode",
            ["healthIndex"] = "HEALTH INDEX",
            ["onTen"] = "out of 100",
            ["allGood"] = "All good. Your PC is in great shape.",
            ["allGoodSub"] = "No issues detected. You can work peacefully.",
            ["minorWarning"] = "A few small things to take care of, no rush.",
            ["minorWarningSub"] = "Nothing serious, but a little maintenance would help.",
            ["serious"] = "Your PC needs your attention.",
            ["seriousSub"] = "Several important things to fix. We'll guide you, step by step.",
            ["modulesTitle"] = "MONITORED COMPONENTS",
            ["okLabel"] = "All good",
            ["warnLabel"] = "Watch this",
            ["critLabel"] = "Important",
            ["unknownLabel"] = "Not measured",
            ["okPrebuyLabel"] = "Excellent",
            ["warnPrebuyLabel"] = "Suitable",
            ["critPrebuyLabel"] = "Insufficient",
            ["closeBtn"] = "Close",
            ["recommend"] = "WHAT WE SUGGEST",
            ["symCauses"] = "POSSIBLE CAUSES",
            ["techSpecs"] = "TECHNICAL DETAILS",
            ["whatIs"] = "WHAT IS IT?",
            ["historyTitle"] = "30-DAY EVOLUTION",
            ["advancedOn"] = "ADVANCED",
            ["advancedOff"] = "HEALTH STATUS",
            ["prebuy"] = "PERFORMANCE",
            ["replayIntro"] = "Replay intro",
            ["symptomsTitle"] = "DID YOU NOTICE SOMETHING?",
            ["symptomsCta"] = "Did you notice something?",
            ["symptomsSub"] = "Tell us what you're feeling. We'll refine the diagnosis.",
            ["symptomsClose"] = "Close",
            ["symptomNone"] = "No symptom selected",
            ["moreMenu"] = "More options",
            ["exportReport"] = "Export full report",
            ["exportSub"] = "HTML · Full report",
            ["copyId"] = "Copy session ID",
            ["aboutDiag"] = "About DiagHub",
            ["pcInfo"] = "PC info",
            ["pcInfoSub"] = "Motherboard, CPU, GPU, RAM, storage, Windows",
            ["advancedTools"] = "Advanced tools",
            ["advancedToolsSub"] = "Deep diagnostic per component",
            ["glossary"] = "Glossary",
            ["glossarySub"] = "Every technical term explained simply",
            ["glossaryTitle"] = "GLOSSARY",
            ["glossarySearchHint"] = "Search a term…",
            ["glossaryAllCategories"] = "All",
            ["glossaryNoResults"] = "No matching term.",
            ["glossarySelectHint"] = "Pick a term in the list to see its explanation.",
            ["glossaryBreadcrumbHome"] = "Home",
            ["glossaryWhySection"] = "WHY DIAGHUB SHOWS YOU THIS",
            ["glossaryCareSection"] = "HOW TO TAKE CARE OF IT",
            ["glossaryMythSection"] = "MYTHS TO AVOID",
            ["learnLabel"] = "Learn",
            ["learnSub"] = "Encyclopedia of components & care tips",
            ["symptomsNavHint"] = "Click = select · Hold = analyze",
            ["closeOverlay"] = "CLOSE",
            ["prebuyIndex"] = "POWER INDEX",
            ["mod_slow"] = "Slow PC",
            ["mod_hot"] = "Overheating",
            ["mod_battery"] = "Battery",
            ["mod_crash"] = "Crashes",
            ["mod_boot"] = "Slow boot",
            ["mod_noise"] = "Unusual noise",
            ["mod_office"] = "Office",
            ["mod_media"] = "Media",
            ["mod_gaming"] = "Gaming",
            ["mod_pro"] = "Creator",
            ["explain_prebuy_office"] = "Word, Excel, email, web browsing, video calls. The base usage every machine should handle smoothly.",
            ["explain_prebuy_media"] = "Watching movies, listening to music, basic photo editing, HD streaming. A bit more than office.",
            ["explain_prebuy_gaming"] = "Playing recent games at decent quality. Needs a dedicated GPU and at least 16 GB of RAM.",
            ["explain_prebuy_pro"] = "Video editing, 3D modeling, machine learning, heavy development. Needs lots of RAM, a fast CPU, ideally a dedicated GPU.",
            ["mod_storage"] = "Storage",
            ["mod_memory"] = "Memory (RAM)",
            ["mod_cpu"] = "Processor",
            ["mod_gpu"] = "GPU",
            ["mod_temperature"] = "Temperature",
            ["mod_updates"] = "Updates",
            ["mod_startup"] = "Startup",
            ["sym_slow"] = "Slow PC",
            ["sym_hot"] = "Hot PC",
            ["sym_battery"] = "Short battery",
            ["sym_crash"] = "PC crashes",
            ["sym_boot"] = "Slow boot",
            ["sym_noise"] = "Noisy PC",
            ["explain_sym_slow"] = "When your PC takes time to respond, open apps or switch tabs. Often caused by a full drive, low RAM, or an aging mechanical hard drive.",
            ["explain_sym_hot"] = "If your fan runs loud all the time or your PC feels hot, it's struggling to dissipate heat. Long-term, that damages components.",
            ["explain_sym_battery"] = "Like a phone battery, your laptop's wears down over time. 'Health' tells you how much energy it can still hold compared to new.",
            ["explain_sym_crash"] = "When your PC freezes, reboots on its own, or shows a blue screen. Often caused by faulty drivers or missing critical Windows updates.",
            ["explain_sym_boot"] = "If your PC takes more than a minute to become usable after startup, that's unusual. Often due to too many startup programs or a mechanical drive.",
            ["explain_sym_noise"] = "Clicking, humming, unusual vibrations. We can't measure noise in software, but we can help you identify the likely source.",
            ["explain_storage"] = "It's like your PC's closet: where your files, photos and programs live. When it's too full, your PC slows down.",
            ["explain_memory"] = "It's your PC's temporary workspace. The more there is, the more things it can do at once without lagging.",
            ["explain_cpu"] = "It's the brain of your PC. The more powerful, the faster everything runs: opening apps, browsing, watching videos.",
            ["explain_gpu"] = "It's the chip that draws everything you see on screen. Very useful for games, videos and editing.",
            ["explain_battery"] = "Like a phone battery: it wears down over time. Its \"health\" tells you how much energy it can still hold.",
            ["explain_temperature"] = "Your PC heats up when it works. If it's too hot for too long, it slowly damages the components.",
            ["explain_updates"] = "Microsoft regularly sends fixes for Windows. Installing them protects your PC and fixes bugs.",
            ["explain_startup"] = "Programs that launch automatically when you turn on your PC. Too many = slow boot.",
            ["sym_slow"] = "Slow PC",
            ["sym_hot"] = "Runs hot",
            ["sym_battery"] = "Weak battery",
            ["sym_crash"] = "PC crashes",
            ["sym_boot"] = "Slow boot",
            ["sym_noise"] = "Unusual noise",
            ["symdesc_slow"] = "Everything takes time to respond",
            ["symdesc_hot"] = "Fan spinning loudly",
            ["symdesc_battery"] = "Drains too fast",
            ["symdesc_crash"] = "Blue screens or freezes",
            ["symdesc_boot"] = "Takes a long time to start",
            ["symdesc_noise"] = "Clicking, buzzing, vibrations",
            ["securityProtected"] = "Protected",
            ["securityActivityRecent"] = "Protected · recent activity",
            ["securityWatchSignatures"] = "Signatures need updating",
            ["securityWatchScan"] = "Scan recommended",
            ["securityWatchActivity"] = "Recent suspicious activity",
            ["securityDisabled"] = "Protection disabled",
            ["securityNone"] = "No protection detected",
            ["securityPill_protected"] = "ACTIVE",
            ["securityPill_activityRecent"] = "ACTIVE · CLEANED",
            ["securityPill_watchSignatures"] = "UPDATE SIGS",
            ["securityPill_watchScan"] = "SCAN DUE",
            ["securityPill_watchActivity"] = "WATCHLIST",
            ["securityPill_disabled"] = "DISABLED",
            ["securityPill_none"] = "MISSING",
            ["securityStatusSection"] = "STATUS",
            ["securityRecentSection"] = "RECENT ACTIVITY : 30 DAYS ({0})",
            ["securityActionSection"] = "ACTION",
            ["securityRealtimeOn"] = "Real-time protection",
            ["securitySignaturesUpToDate"] = "Antivirus signatures up to date",
            ["securityLastScan"] = "Last scan",
            ["securityScanRecent"] = "recent",
            ["securityScanDaysAgo"] = "{0} days ago",
            ["securityScanLongAgo"] = "{0} days ago",
            ["securityNoScan"] = "No recent scan",
            ["securityNoThreats"] = "No threats detected in the last 30 days.",
            ["securityScanBtn"] = "⏵ Run a quick scan",
            ["securityScanBtnHint"] = "Defender · ~2-5 minutes",
            ["sigUpdateBtn"] = "↻ Update definitions",
            ["sigUpdateBtnHint"] = "Defender · ~30 seconds in background",
            ["sigUpdateStartedTitle"] = "Update started",
            ["sigUpdateStartedBody"] = "Antivirus definitions are updating in the background. You can keep using DiagHub, it takes about 30 seconds.",
            ["sigUpdateFailedTitle"] = "Update failed",
            ["sigUpdateFailedBody"] = "DiagHub couldn't start the update. Open Windows Security and update manually.",
            ["sigUpdateUnavailableTitle"] = "Defender not found",
            ["sigUpdateUnavailableBody"] = "DiagHub couldn't find MpCmdRun.exe on this PC. Open Windows Security to update manually.",
            ["changelogTitle"] = "WHAT'S NEW",
            ["changelogSubtitle"] = "What's new in DiagHub, version by version.",
            ["changelogMenuItem"] = "What's new",
            ["changelogMenuSubNew"] = "New · click to see",
            ["changelogMenuSubSeen"] = "DiagHub version history",
            ["changelogHintBubble"] = "Something new on DiagHub",
            ["changelogHintAction"] = "Click ··· to view",
            ["changelogVersionLabel"] = "Version {0}",
            ["changelogHighlightsLabel"] = "Main highlights",
            ["changelogDetailsLabel"] = "Details",
            ["scanStarting"] = "Starting…",
            ["scanRunning"] = "Scanning · {0} %",
            ["scanRunningIndet"] = "Scanning…",
            ["scanCancelling"] = "Cancelling…",
            ["scanCancelBtn"] = "✕ Cancel",
            ["scanResultClean"] = "✓ Scan complete : no threats",
            ["scanResultThreats"] = "⚠ Threats detected : see activity below",
            ["scanResultFailed"] = "Scan failed : open Windows Security",
            ["scanNotAvailableTitle"] = "Quick scan unavailable",
            ["scanNotAvailableThirdParty"] = "{0} is your active antivirus. Run {0} to scan.",
            ["scanNotAvailableNoDefender"] = "Windows Defender is not accessible on this PC.",
            ["scanOpenSecurityBtn"] = "Open Windows Security →",
            ["securityScanV2Tooltip"] = "Runs a quick scan with Windows Defender. DiagHub only triggers the scan : no permanent changes.",
            ["securityDisclaimer"] = "DiagHub reads the state of your Windows protection. No antivirus detects 100% of threats. Stay cautious with downloads and emails.",
            ["securityNoneDetected"] = "No active antivirus",
            ["securityGoogle"] = "Search",
            ["securityToday"] = "today",
            ["securityYesterday"] = "yesterday",
            ["securityDaysAgo"] = "{0} days ago",
            ["securityProtected_detail"] = "Protection active, no recent threats.",
            ["securityActivityRecent_detail"] = "A few threats were handled recently. Protection did its job.",
            ["securityWatchSignatures_detail"] = "Antivirus definitions are more than a week old. Open Windows Security and run an update.",
            ["securityWatchScan_detail"] = "No recent scan. A weekly quick scan is recommended.",
            ["securityWatchActivity_detail"] = "Multiple threats were detected recently. Run a quick scan to make sure everything is clean.",
            ["securityDisabled_detail"] = "Real-time protection is disabled. Re-enable it in Windows Security.",
            ["securityNone_detail"] = "No active antivirus detected. Open Windows Security to check : without protection, your PC is vulnerable.",
            ["updatesHeaderLabel"] = "UPDATES",
            ["updatesHeroUpToDate"] = "Windows is up to date",
            ["updatesHeroAvailable"] = "{0} update(s) available",
            ["updatesHeroSecurity"] = "{0} security update(s) pending",
            ["updatesHeroOneBehind"] = "Windows version one release behind",
            ["updatesHeroBuildOutdated"] = "Windows version outdated",
            ["updatesHeroNotChecked"] = "Not checked recently",
            ["updatesHeroUnknown"] = "Unknown state",
            ["updatesCtaVerify"] = "⏵  Check now",
            ["updatesCtaReverify"] = "Check again",
            ["updatesCtaHintPrimary"] = "Windows Update · ~20-30 s",
            ["updatesCtaHintGhost"] = "Already checked recently : click to re-run",
            ["updatesCtaScanning"] = "Searching…",
            ["updatesCtaCancel"] = "Cancel",
            ["updatesCtaCancelling"] = "Cancelling…",
            ["updatesCtaCompleteClean"] = "✓ Check complete : no updates pending",
            ["updatesCtaCompleteHasUpdates"] = "⚠ Check complete : updates detected",
            ["updatesCtaFailed"] = "Check failed",
            ["updatesCtaUnavailable"] = "Windows Update is unavailable on this PC",
            ["updatesCtaWsus"] = "This PC is managed by an enterprise server (WSUS). Updates are handled by your IT department.",
            ["updatesCtaServiceOff"] = "The Windows Update service is disabled on this PC. To re-enable it: click Start, type Services, open the app, find Windows Update and choose Start.",
            ["updatesCtaOpenSettings"] = "Open Windows Update",
            ["updatesCtaRetry"] = "Retry",
            ["updatesInstallAll"] = "Install updates ({0})",
            ["updatesInstallDone"] = "✓ {0} update(s) installed",
            ["updatesInstallReboot"] = "Restart your PC to finish the installation.",
            ["updatesInstallFailed"] = "The installation failed",
            ["updatesInstallElevate"] = "Restart DiagHub as administrator",
            ["updatesStripBuild"] = "BUILD",
            ["updatesStripLastCheck"] = "LAST CHECK",
            ["updatesStripLastToday"] = "Today",
            ["updatesStripLastYesterday"] = "Yesterday",
            ["updatesStripLastDaysAgo"] = "{0} days ago",
            ["updatesStripLastUnknown"] = "Unknown",
            ["updatesStripSource"] = "SOURCE",
            ["updatesStripSourceDirect"] = "Microsoft Update",
            ["updatesStripSourceWsus"] = "Enterprise WSUS",
            ["updatesStripSourceWsusHint"] = "Managed by your enterprise",
            ["updatesBuildHintUpToDate"] = "Latest known version",
            ["updatesBuildHintOneBehind"] = "One version behind",
            ["updatesBuildHintTwoBehind"] = "Several versions behind",
            ["updatesListTitle"] = "{0} UPDATE(S) DETECTED",
            ["updatesMoreItems"] = "more",
            ["updatesCatSecurity"] = "Security",
            ["updatesCatCritical"] = "Critical",
            ["updatesCatCumulative"] = "Cumulative",
            ["updatesCatDriver"] = "Driver",
            ["updatesCatFeature"] = "Version",
            ["updatesCatOptional"] = "Optional",
            ["updatesCatOther"] = "Other",
            ["updatesDisclaimer"] = "Source: direct Microsoft Update. If your PC is managed by an enterprise WSUS, results may differ. Checking does not download or install anything : Windows Update handles that natively.",
            ["driversSectionTitle"] = "DRIVERS",
            ["driversIntro"] = "Windows Update covers some drivers but not all : particularly GPU drivers (NVIDIA, AMD) and manufacturer-specific ones. DiagHub can't tell offline whether your drivers are up to date, but it points you to the right utility to check.",
            ["driversOemDetected"] = "PC DETECTED: {0}",
            ["driversOemActionExplain"] = "For your PC, the official tool is {0}. It maintains manufacturer drivers automatically (chipset, Wi-Fi, battery, sensors…) and offers updates as they ship.",
            ["driversOemActionExplainInstalled"] = "{0} is already installed on your PC : the official tool to check and update manufacturer drivers (chipset, Wi-Fi, battery, sensors…). Launch it to see available updates.",
            ["driversOpenOemBtn"] = "Download {0} (official site)  →",
            ["driversOpenOemBtnInstalled"] = "Open {0}  →",
            ["driversOemNotDetected"] = "No mainstream manufacturer detected : your PC is probably custom-built or from a less common brand. For drivers, use each component manufacturer's site: NVIDIA App for the graphics card, Intel/AMD for the chipset, and your motherboard's site for audio and network.",
            ["driversHintGpu"] = "Graphics card",
            ["driversHintNet"] = "Wi-Fi / Network",
            ["driversGpuNvidia"] = "Install \"NVIDIA App\" (formerly GeForce Experience) : free, keeps Game Ready and Studio drivers up to date.",
            ["driversGpuAmd"] = "Install \"AMD Software: Adrenalin Edition\" : free, updates AMD drivers automatically.",
            ["driversGpuIntel"] = "Use \"Intel Driver & Support Assistant\" or let Windows Update handle it : Intel ships often.",
            ["driversGpuOther"] = "Check your graphics card manufacturer's website.",
            ["driversNetIntel"] = "\"Intel Driver & Support Assistant\" keeps Intel Wi-Fi and Ethernet drivers current.",
            ["driversNetKiller"] = "For Killer (Qualcomm): install \"Killer Control Center\" from Killer Networking.",
            ["driversNetRealtek"] = "Realtek doesn't distribute to consumers: use your PC manufacturer's utility or your motherboard vendor's site.",
            ["driversNetBroadcom"] = "Broadcom doesn't distribute to consumers: use your PC manufacturer's utility.",
            ["driversNetMediatek"] = "For MediaTek: use your PC manufacturer's utility or Windows Update.",
            ["driversNetOther"] = "Check with your network card manufacturer's utility.",
            ["driversCtaDeviceManager"] = "Open Windows Device Manager",
            ["driversExternalHint"] = "For an automatic comparison of all your drivers against the latest available versions, external websites like TousLesDrivers.com offer an online scan. DiagHub doesn't vouch for them : verify their trustworthiness before use."
        };

        /// <summary>
        /// Ranks six module keys; "gpu" and "updates" are not in it. Array.IndexOf on this array
        /// returns -1 for those two keys, so an ascending sort by index would put them ahead of
        /// "storage" at index 0 unless -1 is handled. The order differs from AllSanteKeys:
        /// "battery" and "temperature" rank above "cpu" and "memory" here.
        /// </summary>
        private static readonly string[] CardPriorityOrder = { "storage", "battery", "temperature", "cpu", "memory", "startup" };

        /// <summary>
        /// Points to DiagHub\tutorial.flag inside the current user's roaming application data
        /// folder. For a profile whose roaming folder is &lt;profile&gt;\AppData\Roaming, the
        /// result is &lt;profile&gt;\AppData\Roaming\DiagHub\tutorial.flag. The path is computed
        /// once during type initialization and stays fixed afterwards. Path.Combine only joins
        /// text: it neither creates the DiagHub folder nor checks that the file exists, so writing
        /// the flag needs Directory.CreateDirectory on that folder first. Each Windows user account
        /// gets its own file.
        /// </summary>
        private static readonly string TutorialFlagFileFallback =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DiagHub", "tutorial.flag");

        /// <summary>
        /// Lives in the same DiagHub folder as TutorialFlagFileFallback but uses the file name
        /// tutorial-admin.flag, so the two flags are independent and setting one leaves the other
        /// absent. An elevated process running under the same account resolves the same roaming
        /// folder. A different administrator account resolves its own folder instead.
        /// </summary>
        private static readonly string TutorialFlagFileFallbackAdmin =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DiagHub", "tutorial-admin.flag");
    }
}

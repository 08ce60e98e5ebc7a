/*
 * Holds the release notes as a fixed, newest-first array of entries and answers version questions
 * against it. GetNewerThan normalizes a last-seen version string supplied by the caller. It then
 * returns, in array order, every entry whose own version parses and is strictly greater.
 * HasNewVersionSince instead compares the running assembly's version, read through CurrentVersion,
 * with the last-seen string, and does not consult the entries at all. Both paths go through
 * NormalizeVersion so that short strings such as "2.3" compare on the same footing as three-part
 * ones. Nothing is cached between calls, and no call order is required.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Static and stateless apart from the read-only array reference. Every public answer is
    /// recomputed from that array or from the assembly metadata on each call.
    /// </summary>
    internal static class ChangelogService
    {
        /// <summary>
        /// One release's notes. Version is the only field this class interprets. Date, Highlights
        /// and Details are carried through untouched for whatever displays them.
        /// </summary>
        internal class VersionEntry
        {
            /// <summary>
            /// Compared only after NormalizeVersion and Version.TryParse. An entry whose string
            /// fails to parse is silently left out of GetNewerThan rather than causing an error.
            /// </summary>
            public string Version { get; set; }
            /// <summary>
            /// Kept as plain text and never parsed or compared here. Entries are ordered by their
            /// position in the array, not by this value, and several entries can share the same
            /// date.
            /// </summary>
            public string Date { get; set; }
            /// <summary>
            /// Short summary lines for the release. Every entry shown supplies at least one.
            /// </summary>
            public string[] Highlights { get; set; }
            /// <summary>
            /// Longer explanatory lines. An entry with nothing to add uses an empty array rather
            /// than null, so callers can iterate Details without a null check.
            /// </summary>
            public string[] Details { get; set; }
        }

        /// <summary>
        /// Ordered newest first. GetNewerThan keeps this order, so its result also lists the most
        /// recent release first. Reordering the array changes the display order but not which
        /// entries are selected.
        /// </summary>
        private static readonly VersionEntry[] Versions = new[]
        {
            new VersionEntry
            {
                // The top entry's version is independent of CurrentVersion, which comes from the
                // assembly. The running build can therefore be newer than, older than, or equal to
                // anything listed here.
                Version = "2.8.6",
                Date = "2026-07-15",
                Highlights = new[]
                {
                    "Les diagnostics ciblés « Ça chauffe » et « Ça plante » affichent enfin leur analyse détaillée",
                    "Scores plus justes : matériel récent mieux reconnu, un seul score global Préachat partout",
                    "Capteurs plus fiables et surveillance arrière-plan plus légère"
                },
                Details = new[]
                {
                    "Les symptômes « chauffe » et « plantages » n'affichaient jamais l'analyse détaillée écrite pour eux (un croisement de clés internes) : réparé",
                    "Les processeurs Ryzen AI (laptops 2024-2025) étaient traités comme du matériel de 2018 dans le score : corrigé",
                    "Le score global Préachat est désormais la moyenne des 4 profils, partout : la sphère et le Rapport de puissance racontent le même chiffre",
                    "La consommation du GPU (watts) ne peut plus être confondue avec une température ; la température GPU est lue par la même voie que le Gestionnaire des tâches, plus légère et plus fiable",
                    "En surveillance arrière-plan, DiagHub ne sollicite plus le GPU chaque minute : batterie et chaleur préservées",
                    "L'usure SSD passe bien en rouge au-delà de 95 % (elle restait orange par erreur) et la température disque a son palier critique",
                    "Quand une mesure est impossible (espace disque), DiagHub le dit honnêtement au lieu d'afficher « bonne santé »",
                    "Le panneau interne de démonstration ne peut plus être ouvert par un tiers pour afficher un faux état de santé"
                },
            },
            new VersionEntry
            {
                Version = "2.8.5",
                Date = "2026-07-15",
                Highlights = new[]
                {
                    "Tes réponses au questionnaire de fermeture sont maintenant bien transmises",
                    "Rapports de plantage anonymisés avant envoi : aucun chemin personnel ne quitte ton PC",
                    "Fermeture et mode surveillance fiabilisés"
                },
                Details = new[]
                {
                    "Les réponses au questionnaire « Avant de te quitter » pouvaient se perdre au moment de la fermeture : l'application attend maintenant leur envoi (2,5 secondes maximum) avant de s'arrêter, fenêtre déjà masquée pour que la fermeture reste instantanée à l'œil",
                    "Le commentaire saisi dans le questionnaire n'est plus perdu : transmis même sans note d'étoiles, et conservé même en quittant sans cliquer « Envoyer »",
                    "Les rapports de plantage sont anonymisés avant l'envoi ; le journal local sur ton PC reste complet pour le dépannage",
                    "Ton choix sur les remontées anonymes est strictement respecté, même si le fichier de préférence devient illisible",
                    "Alt+F4 sur le questionnaire ne bloque plus la fermeture ; entrée et sortie du mode surveillance (barre de notification) plus robustes"
                },
            },
            new VersionEntry
            {
                Version = "2.8.4",
                Date = "2026-06-29",
                Highlights = new[]
                {
                    "Correction d'affichage : les cartes ne sont plus coupées sur les petits écrans et en fenêtre réduite",
                    "En fenêtre réduite, tout se met à l'échelle ensemble, sans bandes noires sur les côtés"
                },
                Details = new[]
                {
                    "Sur un écran peu haut ou en fenêtre réduite, les cartes des composants pouvaient être tronquées, surtout quand un conseil d'attention apparaissait sous le diagnostic : l'affichage se met maintenant à l'échelle pour rester entièrement visible et remplir la largeur",
                    "Correction d'un cas où déplacer la fenêtre réduite pouvait avaler un clic près du bouton des symptômes"
                },
            },
            new VersionEntry
            {
                Version = "2.8.3",
                Date = "2026-06-18",
                Highlights = new[]
                {
                    "Menu ··· plus court, rangé en sections claires",
                    "Symptômes : un seul bouton, puis un choix en cartes",
                    "L'aide arrive au bon moment, sous le diagnostic (fini les boutons flottants)"
                },
                Details = new[]
                {
                    "Le menu ··· est réorganisé en 3 sections (Ce PC / Surveillance / Aide & réglages), plus compact",
                    "Les symptômes passent par un seul bouton « Tu as remarqué quelque chose ? » qui ouvre un choix en cartes, puis le diagnostic ciblé dans la même fenêtre",
                    "Les boutons flottants Apprendre/Astuces sont retirés : quand un composant mérite ton attention, son explication et quoi faire apparaissent directement sous le diagnostic, avec un lien « En savoir plus »",
                    "Glossaire et astuces restent accessibles depuis le menu ··· → Apprendre",
                    "Correction : la sphère et les cartes sont à nouveau alignées après l'analyse"
                },
            },
            new VersionEntry
            {
                Version = "2.8.2",
                Date = "2026-06-18",
                Highlights = new[]
                {
                    "Tu peux revenir en arrière dans le questionnaire de fin pour corriger une réponse",
                    "Plus de SSD NVMe Gen4 (PCIe 4.0) correctement reconnus : moins de disques rapides sous-notés",
                    "Message plus clair quand Windows Update est désactivé"
                },
                Details = new[]
                {
                    "Le questionnaire « Avant de te quitter » a un bouton Retour pour corriger une réponse précédente",
                    "Score de stockage : plus de SSD NVMe PCIe 4.0 reconnus (Kingston OEM, Crucial T-series, WD SN, Lexar NM790, ADATA Legend...) — ils ne sont plus plafonnés au niveau Gen3",
                    "Quand Windows Update est désactivé, DiagHub explique comment le réactiver en quelques clics, sans passer par services.msc",
                    "Plusieurs notes de versions précédentes reformulées pour être comprises sans bagage technique"
                },
            },
            new VersionEntry
            {
                Version = "2.8.1",
                Date = "2026-06-16",
                Highlights = new[]
                {
                    "Les termes techniques s'expliquent au survol : passe la souris sur un mot souligné pour sa définition, clique pour la fiche",
                    "Conseils reformulés en français plus clair (moins d'anglicismes)",
                    "Glossaire enrichi de plus de 20 nouveaux termes"
                },
                Details = new[]
                {
                    "Dans le diagnostic et le mode performance, les termes techniques (SSD, NVMe, CUDA, IDE, secteurs...) sont soulignés : survole pour l'explication, clique pour la fiche complète",
                    "Conseils d'entretien et d'optimisation reformulés en français plus clair",
                    "Labels batterie clarifiés : Tension électrique, Type de batterie",
                    "Glossaire enrichi (CUDA, OpenCL, Quadro, CAO, IDE, AAA, Storage Sense, Diagnostic mémoire Windows, et plus)"
                },
            },
            new VersionEntry
            {
                Version = "2.8.0", Date = "2026-06-16",
                Highlights = new[]
                {
                    "Un bouton « Optimiser ton PC » bien visible après le diagnostic",
                    "Surveillance en arrière-plan : DiagHub veille sur la température, le disque et la sécurité même fenêtre fermée",
                    "Un widget flottant pour garder un œil sur ton PC (processeur, mémoire, température, réseau)",
                    "La fenêtre se redimensionne librement et retient sa taille, sans éléments qui se chevauchent"
                },
                Details = new[]
                {
                    "Nouveau bouton « Optimiser ton PC » sous la sphère, en mode santé, après un scan",
                    "Mode surveillance en arrière-plan : icône colorée et alerte si la température, le disque ou l'antivirus posent problème",
                    "Widget de surveillance flottant (processeur, mémoire, température, ping, débit) avec une pastille de santé",
                    "Fenêtre redimensionnable et mémorisée d'une fois sur l'autre, tout s'adapte sans chevauchement ni rognage",
                    "Choix du dossier où sont rangées les captures d'écran",
                    "Bouton « Noter DiagHub » dans le tableau de bord",
                    "DiagHub ne redemande plus l'autorisation à chaque lancement",
                    "L'onglet santé des disques ne fige plus l'application sur un PC lent",
                    "En mode performance, une ligne explique pourquoi un composant est en orange et quoi faire",
                    "Textes relus et glossaire enrichi pour plus de clarté"
                },
            },
            new VersionEntry
            {
                Version = "2.7.0", Date = "2026-06-08",
                Highlights = new[]
                {
                    "Capture d'écran aussi avec la touche Impr. écran, et un guide pas à pas pour la joindre à un retour",
                    "Les outils avancés sont présentés à la première ouverture : tu sais à quoi sert chacun",
                    "Analyse de performance plus juste sur le stockage et les cartes graphiques intégrées"
                },
                Details = new[]
                {
                    "Le module « Optimiser mon PC » défile jusqu'au bout, même sur un petit écran",
                    "La touche Impr. écran capture l'écran, comme F12",
                    "Un guide explique comment faire une capture et l'ajouter à un retour",
                    "Le bouton retour des sections Astuces et Apprendre est plus visible (pastille avec flèche)",
                    "À la première ouverture des outils avancés, un mini-tutoriel explique à quoi ils servent (réaccessible par le « ? »)",
                    "Mesure de performance affinée : le type de disque (NVMe ou SATA) est correctement pris en compte, et les PC sans carte graphique dédiée ne sont plus surévalués pour le jeu"
                },
            },
            new VersionEntry
            {
                Version = "2.6.0", Date = "2026-06-04",
                Highlights = new[]
                {
                    "L'interface s'adapte à toutes les tailles de fenêtre : fini les éléments qui se chevauchent",
                    "Capture d'écran avec la touche F12 : pratique pour illustrer un retour",
                    "Programmes au démarrage : un (?) explique ce qu'est chaque programme"
                },
                Details = new[]
                {
                    "Tu peux maintenant redimensionner la fenêtre librement : tout se réorganise proprement, sans superposition",
                    "F12 capture l'écran affiché (même un panneau ou un outil) dans Documents\\DiagHub\\Captures, et le copie pour le coller directement dans un retour",
                    "Dans « Optimiser mon PC », survole le (?) à côté d'un programme de démarrage pour savoir ce que c'est",
                    "Correction de la légende du mode Performance (les niveaux S+ et S étaient affichés pareil)"
                },
            },
            new VersionEntry
            {
                Version = "2.5.0", Date = "2026-06-03",
                Highlights = new[]
                {
                    "« Optimiser mon PC » : un assistant qui te guide pas à pas après un scan",
                    "« Astuces » : conseils d'entretien, et des astuces au bon moment dans les fiches",
                    "« Apprendre » enrichi : survole une valeur pour comprendre ce qu'elle veut dire"
                },
                Details = new[]
                {
                    "Optimiser mon PC : espace disque, programmes au démarrage et mises à jour, étape par étape : tu valides chaque action, rien ne se fait sans toi",
                    "Démarrage : le vrai éditeur de chaque programme est affiché, et les désactivations sont réversibles à tout moment",
                    "Espace disque : barre de remplissage qui passe du vert à l'orange au rouge selon l'état réel du disque",
                    "Nouvelle section Astuces (mini-guide d'entretien) + bloc « Pour l'entretenir » dans les fiches matériel",
                    "La sphère ne lance plus l'analyse automatiquement à l'ouverture : tu la lances toi-même (clic sphère ou bouton)",
                    "La carte Température ne signale plus un échauffement quand le PC passe en mode économie d'énergie ou sur batterie",
                    "Diagnostic ciblé sain : grand « Tout va bien » clair, sans détails inutiles",
                    "Ouverture de DiagHub plus rapide"
                },
            },
            new VersionEntry
            {
                Version = "2.3.4", Date = "2026-05-27",
                Highlights = new[]
                {
                    "Plus aucun fichier laissé sur le Bureau ou à côté de l'EXE",
                    "Mode Performance disponible aussi sur PC fixe",
                    "Saccades réduites sur l'encyclopédie et les modals"
                },
                Details = new[]
                {
                    "Données internes regroupées dans %LOCALAPPDATA%\\DiagHub (cache, historique, logs)",
                    "Rapports HTML désormais dans Documents\\DiagHub\\rapports (faciles à retrouver et partager)",
                    "Nettoyage automatique des fichiers laissés à côté de l'EXE par les versions précédentes",
                    "Mode Performance retiré du masquage forcé sur PC fixe : pertinent pour l'achat d'occasion",
                    "Animations Encyclopédie allégées : retrait de l'animation du flou des emojis (re-rasterize GPU coûteux)",
                    "Progress bars des MAJ Windows et dot pulse du diagnostic vivant : arrêt propre à la fermeture (plus d'animations orphelines)",
                }
            },
            new VersionEntry
            {
                Version = "2.3.3", Date = "2026-05-26",
                Highlights = new[]
                {
                    "Encyclopédie repensée : grille de catégories ludique, navigation visuelle",
                    "Mots techniques cliquables partout dans DiagHub → fiche directe",
                    "Mini-questionnaire à la fermeture pour améliorer DiagHub (1×/semaine max)",
                    "Note moyenne ★ visible dans le menu + sur la page web"
                },
                Details = new[]
                {
                    "Encyclopédie : modal élargie (1100×720), grille catégories cliquables avec emoji, vue catégorie + fiche détail séparées, breadcrumb « ← Accueil »",
                    "Auto-jargon dans les fiches : les autres termes du glossaire mentionnés deviennent des liens, navigation transversale fluide",
                    "Tooltip survol : header emoji 48px + fonts agrandies + délai 150ms (vs 250ms)",
                    "Esc en encyclopédie : retour Home progressif (Search → vue → Home → fermer)",
                    "Exit-survey : 3 questions ressenti + note 5 étoiles + commentaire optionnel",
                    "Partage de données désactivé par défaut (réactivable via le menu)"
                }
            },
            new VersionEntry
            {
                Version = "2.3.2", Date = "2026-05-26",
                Highlights = new[]
                {
                    "Santé thermique recalibrée : la sphère ne chute plus à cause de la chaleur ambiante",
                    "Encyclopédie « Apprendre » : 117 termes + astuces d'entretien vérifiées",
                    "Modal de ressenti après scan Performance pour affiner le scoring sur ton retour",
                    "Scoring puissance assoupli : 8 Go de RAM ne plafonne plus la bureautique"
                },
                Details = new[]
                {
                    "Détection de surchauffe : la sphère ne réagit qu'aux ralentissements durables, pas aux pics ponctuels",
                    "Bouton flottant « Apprendre » : encyclopédie + mode grand public + astuces vérifiées Apple/Dell/Microsoft/Samsung",
                    "Meilleure reconnaissance de 24 cartes graphiques Intel HD et AMD pour les PC portables 2014-2018",
                    "Score du mode Pro plafonné à 50 si la carte graphique a moins de 4 Go de mémoire vidéo dédiée",
                    "Rapport de scan enrichi : environ 25 infos matériel + ressenti (anonyme, désactivable)",
                    "Versioning PcHistory : disclaimer ambre sur scans pré-refonte thermique"
                }
            },
            new VersionEntry
            {
                Version = "2.3.1", Date = "2026-05-24",
                Highlights = new[]
                {
                    "Correctif chauffe : le panneau Capteurs ne maintient plus le GPU en activité",
                    "Étiquette « Zone thermique » plus claire que l'ancien « Ambiante (chassis) »",
                    "Mode fenêtré : taille minimale ajustée pour éviter le chevauchement des onglets"
                },
                Details = new[]
                {
                    "Capteurs : lecture moins fréquente pour ne pas solliciter inutilement la carte graphique",
                    "Rafraîchissement du panneau Capteurs passé de 2 Hz à 1.5 s",
                    "Fenêtre par défaut 1440×900 (au lieu de 1280×720), minimum 1280×800"
                },
            },
            new VersionEntry
            {
                Version = "2.3.0", Date = "2026-05-22",
                Highlights = new[]
                {
                    "Mode Préachat : notation S+ → E avec badge et sphère colorés par niveau",
                    "Scores de puissance recalibrés sur le parc PC grand public 2026",
                    "Sous-scores métier (Vidéo, 3D, Développement, IA) en Préachat",
                    "Modal de retour : note de 1 à 5 étoiles + email optionnel"
                },
                Details = new[]
                {
                    "Barème 6 paliers unifié et légende de notation visible",
                    "Note de puissance affinée : tous les cœurs du processeur et la mémoire vidéo sont pris en compte",
                    "Dialogues redessinés (profondeur, signature DiagHub)",
                    "Coins métalliques sur les cartes, correctifs cartes santé",
                    "Remontée anonyme du rapport de scan Performance"
                }
            },
            new VersionEntry
            {
                Version = "2.2.0", Date = "2026-05-18",
                Highlights = new[]
                {
                    "Mode Préachat : pastille score ronde (67/100) dans chaque modal usage",
                    "Mise à jour automatique via GitHub Releases (plus de blocage réseau)",
                    "Modal Préachat : titre plus grand et lisible, label Score global",
                    "Points forts / Points faibles traduits selon la langue active"
                },
                Details = new[]
                {
                    "Score pill colorée selon le niveau (vert ≥75, ambre 45-74, rouge <45)",
                    "Infrastructure auto-update migrée de ancien-site.example vers raw.githubusercontent.com",
                    "Déploiement landing Cloudflare Pages corrigé (branche main vs master)"
                }
            },
            new VersionEntry
            {
                Version = "2.1.2", Date = "2026-05-18",
                Highlights = new[]
                {
                    "Tutoriel revu et enrichi (6 étapes, highlights animés)",
                    "Modal administrateur amélioré (dialog personnalisé)",
                    "Slide Performance dans le tutoriel Préachat",
                    "Correctifs diagnostic disque et batterie"
                },
                Details = new string[] { }
            },
            new VersionEntry
            {
                Version = "2.0.1", Date = "2026-05-12",
                Highlights = new[]
                {
                    "Système de remontée de bug intégré (menu ··· → Signaler un problème)",
                    "Mise à jour des définitions Defender directement depuis DiagHub",
                    "Batterie : seuils ajustés par fabricant (Apple ×2 vs standard)",
                    "Tableau de bord plus lisible (suppression « EN LIGNE » + « SESSION »)"
                },
                Details = new[]
                {
                    "Demande d'autorisation Windows réécrite en « Profondeur du diagnostic » (plus claire)",
                    "Disque : message clair quand le firmware ne renvoie pas de données SMART",
                    "Storage Visualizer : durée du scan affichée en permanence après analyse",
                    "Envoi automatique des erreurs : optionnel, désactivé par défaut (activable dans le menu ···)",
                    "Tutoriel séparé entre 1er lancement utilisateur et 1er lancement administrateur"
                }
            },
            new VersionEntry
            {
                Version = "2.0.0", Date = "2026-05-11",
                Highlights = new[]
                {
                    "Identité Pulse : nouveau logo ECG animé cyan, intro relookée",
                    "Protection antivirus active : scan Defender lancé depuis DiagHub",
                    "Glossaire jargon intégré (22 termes : CPU, SMART, NVMe, throttle…)",
                    "Tutoriel onboarding complet (intro + tour rapide ou complet en 6 étapes)"
                },
                Details = new[]
                {
                    "Refonte 2 modes : « État de santé » + « Préachat » (mode Avancé absorbé)",
                    "Outils avancés réorganisés en grille 2×3 (Disque, Process, Capteurs, Démarrage, Batterie, Stockage)",
                    "Storage Visualizer : carte visuelle de l'espace disque en plein écran, avec les 10 dossiers les plus lourds",
                    "Rapport HTML refondu aux couleurs Pulse, exportable en un clic",
                    "Compatibilité responsive jusqu'à 1366×768 (couvre la grande majorité des PC)"
                }
            }
        };

        /// <summary>
        /// Exposes the running assembly's version as "Major.Minor.Build". On any failure it falls
        /// back to "0.0.0" instead of throwing, so callers always receive a parseable three-part
        /// string.
        /// </summary>
        internal static string CurrentVersion
        {
            get
            {
                // Lit la version depuis l'assembly compilée.
                try
                {
                    // Uses the assembly that contains this code, so the value follows whatever
                    // version metadata this assembly was built with.
                    var assy = Assembly.GetExecutingAssembly();
                    var v = assy.GetName().Version;
                    // A missing Version is mapped to the same "0.0.0" fallback used by the catch
                    // block, so both failure paths look identical to callers.
                    if (v == null) return "0.0.0";
                    // Version() retourne Major.Minor.Build.Revision. On expose
                    // Major.Minor.Build.
                    return $"{v.Major}.{v.Minor}.{v.Build}";
                }
                catch { return "0.0.0"; }
            }
        }

        /// <summary>
        /// Returns the backing array itself rather than a copy, typed as read-only. The entries
        /// keep their public setters, so they are shared instances.
        /// </summary>
        internal static IReadOnlyList<VersionEntry> GetAll() => Versions;

        /// <summary>
        /// Example: lastSeen "2.8.4" yields the 2.8.6 and 2.8.5 entries, in that order. lastSeen
        /// "2.8" normalizes to "2.8.0" and yields the six entries from 2.8.6 down to 2.8.1. The
        /// 2.8.0 entry itself is excluded because the test is strictly greater.
        /// </summary>
        internal static IReadOnlyList<VersionEntry> GetNewerThan(string lastSeenVersion)
        {
            // A null or empty last-seen value produces an empty list, not the full history. A
            // caller that wants every entry must use GetAll instead.
            if (string.IsNullOrEmpty(lastSeenVersion)) return Array.Empty<VersionEntry>();
            Version lastV;
            // An unparseable last-seen string is treated the same as a missing one and returns
            // nothing. Garbage input therefore never floods the caller with the whole changelog.
            if (!Version.TryParse(NormalizeVersion(lastSeenVersion), out lastV))
                return Array.Empty<VersionEntry>();

            // A new list is built on each call, so callers may modify the result without affecting
            // the backing array.
            var result = new List<VersionEntry>();
            // Linear scan that re-parses every entry each time. That cost is acceptable because
            // the array is a small fixed set.
            foreach (var v in Versions)
            {
                Version thisV;
                if (Version.TryParse(NormalizeVersion(v.Version), out thisV) && thisV > lastV)
                    result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Pads one- or two-part strings to three parts. Version.TryParse rejects a single
        /// component, and a two-part version has Build -1, so "2.3" would otherwise compare lower
        /// than "2.3.0". After padding, both become 2.3.0 and compare equal.
        /// </summary>
        private static string NormalizeVersion(string v)
        {
            // Accepte "2.3", "2.3.0", "2.3.1.5"
            if (string.IsNullOrEmpty(v)) return "0.0.0";
            // Splitting on every dot means a string with three or more segments is returned
            // unchanged. Whether it is valid is then left to the later TryParse call, which
            // rejects five or more parts or any non-numeric segment.
            var parts = v.Split('.');
            // Example: "2" becomes "2.0.0", which TryParse accepts as major 2.
            if (parts.Length == 1) return v + ".0.0";
            if (parts.Length == 2) return v + ".0";
            return v;
        }

        /// <summary>
        /// Compares the running assembly's version with the last-seen string. Example: assembly
        /// 2.8.6 with last-seen "2.8.5" gives true, and with "2.8.6" gives false. Null, empty or
        /// unparseable input gives false.
        /// </summary>
        internal static bool HasNewVersionSince(string lastSeenVersion)
        {
            if (string.IsNullOrEmpty(lastSeenVersion)) return false;
            Version current, last;
            // CurrentVersion falls back to "0.0.0", which always parses. In that case no valid
            // last-seen value can be lower, so a failed assembly read makes this method return
            // false.
            if (!Version.TryParse(NormalizeVersion(CurrentVersion), out current)) return false;
            if (!Version.TryParse(NormalizeVersion(lastSeenVersion), out last)) return false;
            // Strict greater-than, so seeing the same version again reports nothing new, and a
            // downgrade also reports false.
            return current > last;
        }
    }
}

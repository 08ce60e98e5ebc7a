/*
 * Holds a fixed, in-memory table of glossary entries keyed by lowercase strings and offers lookup,
 * membership, sorted listing and category listing over it. The static constructor runs before the
 * first call to any method and copies each dictionary key into its entry's Key property. Get trims
 * and lowercases the caller's key before an exact dictionary lookup, and Has is a null test on
 * Get. All and Categories each build a new sorted list on every call. The entries inside those
 * lists are the same settable objects held in the table, so a change made through one returned
 * entry is seen by every later caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Static registry of FR/EN terms shown as tooltips throughout DiagHub.
    /// </summary>
    internal static class GlossaryService
    {
        // ── Categories ────────────────────────────────────────────────────────
        public const string CatMateriel    = "Matériel";
        /// <summary>
        /// Entries refer to these constants rather than to literals, so each category string is
        /// spelled once. Categories() lists only the values used by at least one entry, so a
        /// constant that no entry uses never appears there or in the export.
        /// </summary>
        public const string CatStockage    = "Stockage";
        /// <summary>
        /// This is the only category that starts with a non-ASCII letter. Ordinal comparison, as
        /// used by the exporter, sorts it after every other category, while the culture-aware sort
        /// in Categories() can place it among words starting with E.
        /// </summary>
        public const string CatEnergie     = "Énergie";
        /// <summary>
        /// Under ordinal comparison "Système" sorts before "Sécurité" because 'y' (U+0079) is lower
        /// than 'é' (U+00E9). A culture-aware comparison, which weighs é close to e, typically
        /// gives the opposite order, with Sécurité before Système.
        /// </summary>
        public const string CatSysteme     = "Système";
        public const string CatSecurite    = "Sécurité";
        public const string CatMaj         = "Mises à jour";
        public const string CatDemarrage   = "Démarrage";
        /// <summary>
        /// Starts with A like no other category, so it comes first under both ordinal and
        /// culture-aware sorting.
        /// </summary>
        public const string CatAffichage   = "Affichage";
        public const string CatConnectique = "Connectique";
        public const string CatReseau      = "Réseau";

        /// <summary>
        /// Built with index initializers, which call the indexer setter, so a repeated key would
        /// silently replace the earlier entry instead of throwing. The dictionary uses the default
        /// case-sensitive ordinal comparer, and every key here is written in lower case, which is
        /// what Get's lowercasing relies on; a key containing a capital letter could never be
        /// found. Keys are lookup handles and may differ from the displayed Term: "task manager"
        /// shows "Gestionnaire des tâches". Each entry's Category property, not the banner comment
        /// above it, decides its grouping: "cuda" sits under the Affichage banner yet uses
        /// CatMateriel.
        /// </summary>
        private static readonly Dictionary<string, GlossaryEntry> _store =
            new Dictionary<string, GlossaryEntry>
        {
            // ── Matériel ──────────────────────────────────────────────────────
            ["cpu"] = new GlossaryEntry
            {
                Term       = "CPU",
                Category   = CatMateriel,
                IsEssential = true, Priority = 10, Icon = "🧠",
                Fr         = "Processeur : le cerveau du PC. Exécute toutes les instructions " +
                             "des programmes que tu lances.",
                En         = "Processor : the brain of the PC. Runs all instructions from the " +
                             "programs you launch.",
                WhyDiagHub = "Si DiagHub montre une utilisation CPU à 100% en idle, c'est qu'un " +
                             "programme tourne dans ton dos.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Maintenir la température sous 85°C en charge : au-delà, le processeur se bride pour se protéger.",
                                  Source = "Intel/AMD CPU Specifications" },
                    new CareTip { Fr = "Nettoyer le ventilateur et le radiateur du CPU tous les 3 à 6 mois : la poussière réduit le refroidissement de 20 à 40%.",
                                  Source = "PC Maintenance Best Practices" },
                    new CareTip { Fr = "Refaire la pâte thermique tous les 2-3 ans : elle sèche et se rétracte vers les bords.",
                                  Source = "Intel Thermal Guidelines" },
                    new CareTip { Fr = "Pâte thermique premium = 10-15°C de gain par rapport à une pâte standard.",
                                  Source = "Tests GamersNexus / Tom's Hardware", IsMyth = true },
                },
            },
            ["ram"] = new GlossaryEntry
            {
                Term       = "RAM",
                Category   = CatMateriel,
                IsEssential = true, Priority = 10, Icon = "💾",
                Fr         = "Mémoire vive : espace temporaire où Windows met ce qu'il utilise " +
                             "maintenant. Vidée à chaque redémarrage.",
                En         = "Working memory : temporary space where Windows keeps what it's " +
                             "currently using. Cleared on reboot.",
                WhyDiagHub = "Une RAM insuffisante ou saturée fait ramer Windows même sur un PC récent.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Toucher une surface métallique non peinte 5 secondes avant de manipuler des barrettes : décharge l'électricité statique qui les tuerait.",
                                  Source = "Dell ESD Precautions" },
                    new CareTip { Fr = "Tester la RAM avec MemTest86 en cas de crashs aléatoires : un module défectueux cause des écrans bleus imprévisibles.",
                                  Source = "Consensus dépannage PC" },
                    new CareTip { Fr = "La RAM se dégrade avec le temps comme une batterie.",
                                  Source = "Spécifications fabricants", IsMyth = true },
                },
            },
            ["gpu"] = new GlossaryEntry
            {
                Term       = "GPU",
                Category   = CatMateriel,
                IsEssential = true, Priority = 10, Icon = "🎮",
                Fr         = "Carte graphique : calcule les images affichées à l'écran. " +
                             "Critique pour les jeux et la vidéo.",
                En         = "Graphics chip : computes everything shown on screen. Critical for " +
                             "games and video.",
                WhyDiagHub = "Le score GPU détermine ce que ton PC peut faire en jeu, montage vidéo " +
                             "ou IA générative.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Maintenir les températures sous 85°C en jeu : au-delà, le GPU se bride pour se protéger.",
                                  Source = "NVIDIA / AMD GPU Specifications" },
                    new CareTip { Fr = "Dépoussiérer le ventilateur GPU tous les 3-6 mois : l'accumulation de poussière fait grimper la température de 10-15°C.",
                                  Source = "Consensus gaming hardware" },
                    new CareTip { Fr = "Refaire la pâte thermique GPU peut faire gagner 5-10°C : mais casse la garantie tant que la carte est sous garantie.",
                                  Source = "GamersNexus / JayzTwoCents" },
                },
            },
            ["throttle"] = new GlossaryEntry
            {
                Term    = "Throttle",
                Category = CatMateriel,
                Fr      = "« Bridage » : le PC ralentit volontairement le processeur pour éviter " +
                          "de chauffer. Pas un bug, une protection.",
                En      = "\"Throttling\" : the PC voluntarily slows the processor to avoid " +
                          "overheating. Not a bug, a safety measure.",
                WhyDiagHub = "Si DiagHub détecte du throttling fréquent, le PC chauffe trop : " +
                             "souvent un nettoyage ou une pâte thermique à refaire.",
            },
            ["ghz"] = new GlossaryEntry
            {
                Term    = "GHz",
                Category = CatMateriel,
                Fr      = "Vitesse du processeur. 3 GHz est très courant aujourd'hui. " +
                          "Plus c'est haut, plus les programmes répondent vite.",
                En      = "Processor speed. 3 GHz is very common today. Higher = programs " +
                          "respond faster.",
                WhyDiagHub = "Le score CPU combine fréquence (GHz) et nombre de cœurs pour " +
                             "estimer la puissance réelle.",
            },
            ["core"] = new GlossaryEntry
            {
                Term    = "Cœur",
                Category = CatMateriel,
                Fr      = "Un processeur moderne contient plusieurs cœurs qui travaillent en " +
                          "parallèle. Plus il y a de cœurs, plus le PC peut faire de choses " +
                          "en même temps.",
                En      = "A modern processor has several cores working in parallel. More cores " +
                          "= more things the PC can do simultaneously.",
                WhyDiagHub = "Le nombre de cœurs détermine si ton PC peut faire du multitâche " +
                             "lourd ou pas.",
            },
            ["tdp"] = new GlossaryEntry
            {
                Term    = "TDP",
                Category = CatMateriel,
                Fr      = "Quantité de chaleur que le processeur peut produire à pleine " +
                          "charge. Dimensionne le refroidissement nécessaire.",
                En      = "Amount of heat the processor can produce at full load. Used to size " +
                          "the cooling needed.",
                WhyDiagHub = "Un TDP élevé sur un portable fin = chauffe garantie sous charge soutenue.",
            },
            ["chipset"] = new GlossaryEntry
            {
                Term    = "Chipset",
                Category = CatMateriel,
                Fr      = "Composant qui fait passer les infos entre processeur, mémoire et " +
                          "disques. Détermine quels CPU et RAM la carte mère accepte.",
                En      = "Component that routes data between processor, memory and drives. " +
                          "Determines which CPUs and RAM the motherboard accepts.",
                WhyDiagHub = "Le chipset limite les évolutions possibles : tous les processeurs ou RAM ne sont pas compatibles.",
            },
            ["pâte thermique"] = new GlossaryEntry
            {
                Term       = "Pâte thermique",
                Category   = CatMateriel,
                Fr         = "Substance conductrice de chaleur appliquée entre le processeur " +
                             "et son radiateur. Sèche avec le temps et réduit le refroidissement : " +
                             "à renouveler tous les 3-5 ans.",
                En         = "Heat-conducting paste applied between the processor and its " +
                             "heatsink. Dries over time and reduces cooling : should be replaced " +
                             "every 3-5 years.",
                WhyDiagHub = "Si ton PC a plus de 3 ans et chauffe sous charge, refaire la pâte " +
                             "est l'intervention la plus rentable.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Appliquer un point central de la taille d'un petit pois : laisser la pression du radiateur étaler. Pas une ligne fine.",
                                  Source = "Intel Thermal Paste Application Guide" },
                    new CareTip { Fr = "Remplacer chaque fois qu'on retire le radiateur : même si elle a l'air bonne, les cycles chaud/froid l'ont dégradée.",
                                  Source = "Intel Guidelines" },
                    new CareTip { Fr = "Plus de pâte = meilleur transfert thermique.",
                                  Source = "Tests indépendants", IsMyth = true },
                },
            },
            ["ddr"] = new GlossaryEntry
            {
                Term    = "DDR",
                Category = CatMateriel,
                Fr      = "Génération de mémoire RAM. DDR3 (PC < 2015), DDR4 (2015-2022), " +
                          "DDR5 (depuis 2022). Pas interchangeables : chaque carte mère " +
                          "n'accepte qu'une génération.",
                En      = "RAM generation. DDR3 (PCs < 2015), DDR4 (2015-2022), DDR5 (since " +
                          "2022). Not interchangeable : each motherboard only accepts one " +
                          "generation.",
                WhyDiagHub = "Connaître la génération DDR est indispensable avant d'acheter de la RAM " +
                             "pour upgrader ton PC.",
            },
            ["vram"] = new GlossaryEntry
            {
                Term       = "VRAM",
                Category   = CatMateriel,
                IsEssential = true, Priority = 20, Icon = "🎨",
                Fr         = "Mémoire vidéo dédiée à la carte graphique. Critique pour les jeux " +
                             "récents et le travail 3D ou vidéo. Différente de la RAM système.",
                En         = "Video memory dedicated to the graphics card. Critical for recent " +
                             "games and 3D/video work. Different from system RAM.",
                WhyDiagHub = "8 Go de VRAM = minimum pour jouer confortablement en 1080p en 2025. " +
                             "En dessous, certains jeux refusent de se lancer.",
            },
            ["carte mère"] = new GlossaryEntry
            {
                Term       = "Carte mère",
                Category   = CatMateriel,
                IsEssential = true, Priority = 20, Icon = "🔧",
                Fr         = "Le grand circuit imprimé sur lequel tous les composants viennent " +
                             "se brancher : processeur, RAM, disques, carte graphique, ports.",
                En         = "The large circuit board where every component connects: " +
                             "processor, RAM, drives, graphics card, ports.",
                WhyDiagHub = "DiagHub affiche le modèle de ta carte mère car il détermine ce " +
                             "que tu peux upgrader sans la changer.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Inspecter les condensateurs (petits cylindres) : s'ils sont gonflés ou fuient, la carte va lâcher bientôt.",
                                  Source = "iFixit Capacitor Detection" },
                    new CareTip { Fr = "Remplacer la pile bouton (CR2032) tous les 5-10 ans : elle alimente l'horloge même PC éteint.",
                                  Source = "HP CMOS Battery Guide" },
                    new CareTip { Fr = "Nettoyer délicatement les connecteurs à l'alcool isopropylique 99% si oxydation visible.",
                                  Source = "Consensus maintenance électronique" },
                },
            },
            ["alimentation"] = new GlossaryEntry
            {
                Term       = "Alimentation",
                Category   = CatMateriel,
                IsEssential = true, Priority = 20, Icon = "🔌",
                Fr         = "Boîtier (souvent appelé PSU) qui transforme le courant de la " +
                             "prise murale en courant utilisable par les composants du PC. " +
                             "Sans elle, rien ne démarre.",
                En         = "Box (often called PSU) that converts wall power into power " +
                             "usable by the PC components. Without it, nothing boots.",
                WhyDiagHub = "Une alimentation sous-dimensionnée ou vieillissante cause des " +
                             "plantages aléatoires impossibles à diagnostiquer autrement.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Ne pas dépasser 60-80% de la capacité nominale en usage soutenu : au-delà, la stabilité devient imprévisible.",
                                  Source = "Power Supply Reliability Guide" },
                    new CareTip { Fr = "Dépoussiérer le ventilateur de l'alimentation tous les 6-12 mois : surchauffe = vieillissement accéléré.",
                                  Source = "Consensus maintenance PSU" },
                    new CareTip { Fr = "Une certification Gold ou Platinum double la durée de vie.",
                                  Source = "Tests 80PLUS", IsMyth = true },
                },
            },
            ["psu"] = new GlossaryEntry
            {
                Term    = "PSU",
                Category = CatMateriel,
                Fr      = "Power Supply Unit : le terme anglais pour « alimentation ». " +
                          "Boîtier qui convertit le 230V de la prise en tensions utilisables par le PC.",
                En      = "Power Supply Unit : the box that converts wall power into voltages " +
                          "usable by the PC.",
                WhyDiagHub = "Sur les forums et fiches techniques, on parle souvent de « PSU 650W » " +
                             "plutôt que d'alimentation.",
            },
            ["ventilateur"] = new GlossaryEntry
            {
                Term       = "Ventilateur",
                Category   = CatMateriel,
                Fr         = "Pièce qui aspire l'air chaud hors du PC pour éviter la surchauffe. " +
                             "Plusieurs par PC : sur le processeur, la carte graphique, le boîtier.",
                En         = "Component that moves hot air out of the PC to prevent overheating. " +
                             "Multiple per PC: on CPU, GPU, case.",
                WhyDiagHub = "DiagHub mesure la vitesse de chaque ventilateur : un ventilo arrêté " +
                             "laisse le composant cuire.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Nettoyer à l'air comprimé tous les 3-6 mois : mais tenir le ventilo pour qu'il ne tourne pas (sinon roulements abîmés).",
                                  Source = "PC Cooling Guide" },
                    new CareTip { Fr = "Remplacer dès que le bruit augmente nettement ou qu'il s'arrête : c'est un roulement en fin de vie.",
                                  Source = "Consensus maintenance PC" },
                },
            },
            ["rpm"] = new GlossaryEntry
            {
                Term    = "RPM",
                Category = CatMateriel,
                Fr      = "Tours par minute : vitesse de rotation d'un ventilateur. CPU au repos : " +
                          "800-1500 RPM. Sous charge : jusqu'à 2500-3000 RPM.",
                En      = "Revolutions per minute : fan rotation speed. Idle CPU: 800-1500 RPM. " +
                          "Under load: up to 2500-3000 RPM.",
                WhyDiagHub = "Si un ventilateur ne dépasse jamais 500 RPM sous charge, il est " +
                             "probablement bloqué ou en panne.",
            },
            ["écran"] = new GlossaryEntry
            {
                Term       = "Écran",
                Category   = CatMateriel,
                IsEssential = true, Priority = 10, Icon = "🖥",
                Fr         = "Le moniteur sur lequel s'affiche Windows. Caractérisé par sa taille " +
                             "(pouces), sa résolution (pixels) et son taux de rafraîchissement (Hz).",
                En         = "The monitor that displays Windows. Characterized by size (inches), " +
                             "resolution (pixels) and refresh rate (Hz).",
                WhyDiagHub = "DiagHub détecte la résolution de ton écran pour savoir si ta carte " +
                             "graphique tient la charge.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Régler la luminosité entre 50 et 70% pour usage quotidien : peut prolonger la durée de vie d'environ 30%.",
                                  Source = "Riverdi LCD Lifespan Studies" },
                    new CareTip { Fr = "Éviter d'afficher la même image fixe pendant plus de 2 heures : risque de marquage (« burn-in »), surtout sur OLED.",
                                  Source = "AG Neovo Anti Burn-in" },
                    new CareTip { Fr = "Nettoyer avec un chiffon doux et de l'eau déminéralisée : jamais d'alcool pur (abîme le revêtement antireflet).",
                                  Source = "Consensus maintenance moniteur" },
                },
            },
            ["socket cpu"] = new GlossaryEntry
            {
                Term    = "Socket CPU",
                Category = CatMateriel,
                Fr      = "Type de connecteur sur la carte mère qui accueille le processeur. " +
                          "Détermine quels processeurs sont compatibles (ex : LGA 1700, AM5).",
                En      = "Connector type on the motherboard that holds the processor. " +
                          "Determines which CPUs are compatible (e.g. LGA 1700, AM5).",
                WhyDiagHub = "Pour upgrader ton processeur sans changer de carte mère, le nouveau CPU " +
                             "doit avoir le même socket.",
            },
            ["igpu"] = new GlossaryEntry
            {
                Term    = "iGPU",
                Category = CatMateriel,
                Fr      = "Graphique intégré (« integrated GPU ») : carte graphique incluse " +
                          "dans le processeur. Plus économe mais bien moins puissante " +
                          "qu'un GPU dédié.",
                En      = "Integrated GPU: graphics chip bundled into the processor. More " +
                          "efficient but much less powerful than a dedicated GPU.",
                WhyDiagHub = "Un PC avec iGPU seul peut faire bureautique et vidéo, mais pas jeu récent ni montage 3D.",
            },
            ["overclocking"] = new GlossaryEntry
            {
                Term    = "Overclocking",
                Category = CatMateriel,
                Fr      = "Pousser un processeur ou une carte graphique au-delà de sa fréquence " +
                          "officielle pour gagner en performance. Génère plus de chaleur et d'usure.",
                En      = "Pushing a CPU or GPU beyond its rated frequency for extra performance. " +
                          "Produces more heat and wear.",
                WhyDiagHub = "Un PC overclocké demande un refroidissement renforcé : sinon throttling " +
                             "permanent qui annule le gain.",
            },
            ["undervolting"] = new GlossaryEntry
            {
                Term    = "Undervolting",
                Category = CatMateriel,
                Fr      = "Réduire la tension d'un processeur pour qu'il chauffe moins, sans " +
                          "perdre en performance. Technique utile sur les portables bruyants.",
                En      = "Lowering a processor's voltage so it runs cooler, without losing " +
                          "performance. Useful on noisy laptops.",
                WhyDiagHub = "Si DiagHub mesure des températures élevées en idle, l'undervolting peut " +
                             "résoudre sans changer de matériel.",
            },
            ["refroidissement liquide"] = new GlossaryEntry
            {
                Term    = "Refroidissement liquide",
                Category = CatMateriel,
                Fr      = "Système où un liquide circule dans des tubes pour évacuer la chaleur " +
                          "du processeur vers un radiateur. Plus efficace mais plus complexe qu'un " +
                          "ventilateur classique.",
                En      = "System where liquid circulates through tubes to move heat from the " +
                          "processor to a radiator. More efficient but more complex than a regular " +
                          "fan.",
                WhyDiagHub = "Sur un PC gaming haut de gamme, le refroidissement liquide est la norme " +
                             "pour les processeurs > 125 W TDP.",
            },
            ["marge thermique"] = new GlossaryEntry
            {
                Term    = "Marge thermique",
                Category = CatMateriel,
                Fr      = "Écart entre la température actuelle d'un composant et sa limite de " +
                          "sécurité. Plus la marge est grande, plus le composant a de la réserve.",
                En      = "Gap between a component's current temperature and its safety limit. " +
                          "The bigger the gap, the more headroom.",
                WhyDiagHub = "Une marge thermique < 10°C en idle = problème de refroidissement à régler " +
                             "avant que ça plante.",
            },

            // ── Stockage ──────────────────────────────────────────────────────
            ["ssd"] = new GlossaryEntry
            {
                Term       = "SSD",
                Category   = CatStockage,
                IsEssential = true, Priority = 10, Icon = "⚡",
                Fr         = "Disque à mémoire flash : pas de pièce mécanique, très rapide et " +
                             "silencieux. Durée de vie limitée par le nombre d'écritures.",
                En         = "Flash storage drive : no moving parts, very fast and silent. " +
                             "Lifespan limited by total writes.",
                WhyDiagHub = "Un SSD usé peut perdre tes données sans prévenir : DiagHub surveille " +
                             "sa santé via SMART.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Garder au moins 10-15% d'espace libre : sinon le contrôleur ne peut plus gérer l'usure équitable et le SSD ralentit nettement.",
                                  Source = "Samsung / Kingston SSD Guidelines" },
                    new CareTip { Fr = "Laisser Windows optimiser le SSD automatiquement (TRIM hebdo) : pas besoin de défragmenter.",
                                  Source = "Microsoft Windows Optimize Drives" },
                    new CareTip { Fr = "Défragmenter un SSD améliore les performances.",
                                  Source = "Kingston / Make Use Of", IsMyth = true },
                },
            },
            ["hdd"] = new GlossaryEntry
            {
                Term       = "HDD",
                Category   = CatStockage,
                IsEssential = true, Priority = 10, Icon = "💿",
                Fr         = "Disque dur classique avec plateaux et tête de lecture mécanique. " +
                             "Lent et bruyant mais robuste pour le stockage long terme.",
                En         = "Traditional hard drive with spinning platters and a read head. " +
                             "Slow and noisy but robust for long-term storage.",
                WhyDiagHub = "Si ton PC démarre en 2-3 minutes au lieu de 15 secondes, c'est " +
                             "probablement un HDD au lieu d'un SSD.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Ne pas dépasser 75% d'espace utilisé : au-delà, la fragmentation explose et le disque ralentit fortement.",
                                  Source = "Consensus industrie" },
                    new CareTip { Fr = "Défragmenter tous les 1-3 mois : Windows le fait normalement automatiquement.",
                                  Source = "Microsoft Disk Optimization" },
                    new CareTip { Fr = "Éviter les chocs et vibrations : les têtes mécaniques sont fragiles et peuvent rayer les plateaux.",
                                  Source = "Spécifications HDD Seagate/WD" },
                    new CareTip { Fr = "Remplacer dès que SMART rapporte des erreurs : défaillance imminente dans 85-90% des cas.",
                                  Source = "Étude Backblaze HDD Failure" },
                },
            },
            ["nvme"] = new GlossaryEntry
            {
                Term    = "NVMe",
                Category = CatStockage,
                Fr      = "Disque flash haute performance branché directement sur le processeur. " +
                          "5 à 10× plus rapide qu'un disque SATA classique.",
                En      = "High-performance flash drive connected directly to the processor. " +
                          "5-10× faster than a standard SATA drive.",
                WhyDiagHub = "Sur un PC récent équipé en NVMe, le démarrage Windows prend moins " +
                             "de 10 secondes.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Installer un dissipateur (heatsink) si le NVMe dépasse 70°C en continu : au-delà de 80°C, il se bride pour se protéger.",
                                  Source = "Kingston SSD Cooling Guide" },
                    new CareTip { Fr = "Utiliser un thermal pad 1.0-1.5 mm pour le heatsink : trop fin = mauvais contact, trop épais = mauvaise compression.",
                                  Source = "Kingston / NFION Thermal" },
                    new CareTip { Fr = "Tous les NVMe ont besoin d'un dissipateur.",
                                  Source = "Tests Kingston", IsMyth = true },
                },
            },
            ["sata"] = new GlossaryEntry
            {
                Term    = "SATA",
                Category = CatStockage,
                Fr      = "Câble standard pour brancher disques et SSD. Universel depuis 2003 " +
                          "mais 5 à 10× plus lent qu'un NVMe.",
                En      = "Standard cable to connect drives and SSDs. Universal since 2003 but " +
                          "5-10× slower than NVMe.",
                WhyDiagHub = "Un SSD SATA reste 20× plus rapide qu'un HDD : déjà une transformation " +
                             "majeure si tu pars d'un disque mécanique.",
            },
            ["smart"] = new GlossaryEntry
            {
                Term    = "SMART",
                Category = CatStockage,
                Fr      = "Self-Monitoring : les disques modernes savent dire d'eux-mêmes s'ils " +
                          "vont bientôt mourir. DiagHub lit ces signaux pour t'alerter.",
                En      = "Self-Monitoring: modern drives can tell on their own if they're about " +
                          "to fail. DiagHub reads those signals to warn you.",
                WhyDiagHub = "C'est ce qui permet à DiagHub de te prévenir avant que ton disque lâche, " +
                             "pas après.",
            },
            ["raid"] = new GlossaryEntry
            {
                Term    = "RAID",
                Category = CatStockage,
                Fr      = "Combinaison de plusieurs disques pour gagner en vitesse ou en " +
                          "sécurité. RAID 0 = vitesse, RAID 1 = duplication des données.",
                En      = "Combination of multiple drives for speed or safety. RAID 0 = speed, " +
                          "RAID 1 = data duplication.",
                WhyDiagHub = "Sur un RAID, un disque qui meurt peut tout entraîner ou rien : selon " +
                             "le type. DiagHub te dit lequel tu as.",
            },
            ["partition"] = new GlossaryEntry
            {
                Term    = "Partition",
                Category = CatStockage,
                Fr      = "Découpe logique d'un disque en plusieurs zones (C:, D:, etc.). " +
                          "Windows voit chaque partition comme un disque séparé alors qu'il n'y " +
                          "en a qu'un seul physiquement.",
                En      = "Logical split of a drive into multiple zones (C:, D:, etc.). Windows " +
                          "sees each partition as a separate drive even though there's only one " +
                          "physical disk.",
                WhyDiagHub = "Une partition C: pleine alors que D: est vide = mauvaise répartition, " +
                             "à rééquilibrer.",
            },
            ["m.2"] = new GlossaryEntry
            {
                Term    = "M.2",
                Category = CatStockage,
                Fr      = "Petit format de SSD qui se branche directement sur la carte mère, " +
                          "sans câble. Le plus courant aujourd'hui pour les disques rapides (NVMe).",
                En      = "Small SSD form factor that plugs directly into the motherboard, no " +
                          "cable needed. Most common today for fast drives (NVMe).",
                WhyDiagHub = "Pour upgrader le stockage d'un portable, vérifier d'abord si tu as un " +
                             "emplacement M.2 libre.",
            },
            ["tbw"] = new GlossaryEntry
            {
                Term    = "TBW",
                Category = CatStockage,
                Fr      = "Terabytes Written : quantité totale de données qu'un SSD peut écrire " +
                          "avant d'atteindre sa fin de vie estimée. Souvent 150-600 To pour un SSD " +
                          "grand public.",
                En      = "Terabytes Written : total amount of data an SSD can write before " +
                          "reaching its estimated end of life. Typically 150-600 TB for a consumer " +
                          "SSD.",
                WhyDiagHub = "DiagHub compare le TBW déjà écrit à la valeur garantie pour estimer " +
                             "la durée de vie restante.",
            },
            ["usure ssd"] = new GlossaryEntry
            {
                Term    = "Usure SSD",
                Category = CatStockage,
                Fr      = "Mesure de combien d'écritures un SSD a déjà accumulées par rapport " +
                          "à sa limite. Affichée en % de santé restante.",
                En      = "Measure of how many writes an SSD has accumulated relative to its " +
                          "limit. Shown as % of remaining health.",
                WhyDiagHub = "À moins de 10% de santé restante, c'est le moment de sauvegarder " +
                             "et de remplacer.",
            },
            ["espace libre"] = new GlossaryEntry
            {
                Term       = "Espace libre",
                Category   = CatStockage,
                IsEssential = true, Priority = 30, Icon = "📊",
                Fr         = "Place restante sur un disque. Sous 15% libre, Windows commence " +
                             "à ralentir ; sous 5%, les mises à jour échouent.",
                En         = "Remaining space on a drive. Below 15% free, Windows slows down; " +
                             "below 5%, updates fail.",
                WhyDiagHub = "DiagHub alerte dès que ton C: passe sous 15% libre : c'est la " +
                             "cause n°1 de PC qui rame.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Garder au moins 15-20% d'espace libre sur le disque système : Windows a besoin de place pour les mises à jour et les caches.",
                                  Source = "Microsoft Windows Best Practices" },
                    new CareTip { Fr = "Nettoyer les fichiers temporaires chaque mois avec « Nettoyage de disque » (Win+S → « nettoyage ») : peut libérer 1-10 Go.",
                                  Source = "Microsoft Disk Cleanup" },
                },
            },
            ["fragmentation"] = new GlossaryEntry
            {
                Term    = "Fragmentation",
                Category = CatStockage,
                Fr      = "Sur un HDD, les fichiers finissent éparpillés sur le disque, ce qui " +
                          "ralentit la lecture. La défragmentation regroupe les morceaux. Sans " +
                          "effet sur SSD.",
                En      = "On HDD, files end up scattered across the drive, slowing reads. " +
                          "Defragmenting groups the pieces back. No effect on SSD.",
                WhyDiagHub = "Si DiagHub détecte un HDD très fragmenté, le défragmenter peut faire " +
                             "gagner 10-30% de réactivité.",
            },
            ["clé usb"] = new GlossaryEntry
            {
                Term    = "Clé USB",
                Category = CatStockage,
                Fr      = "Petit stockage flash amovible qui se branche sur un port USB. " +
                          "Pratique pour transporter des fichiers, mais pas adaptée comme " +
                          "stockage permanent.",
                En      = "Small removable flash storage that plugs into a USB port. Handy to " +
                          "carry files, but not meant for permanent storage.",
                WhyDiagHub = "DiagHub lui-même peut être lancé depuis une clé USB : c'est son mode " +
                             "de distribution principal.",
            },
            ["disque externe"] = new GlossaryEntry
            {
                Term    = "Disque externe",
                Category = CatStockage,
                Fr      = "Disque dur ou SSD dans un boîtier branché en USB. Idéal pour les " +
                          "sauvegardes hors machine.",
                En      = "Hard drive or SSD in an enclosure connected via USB. Ideal for " +
                          "off-machine backups.",
                WhyDiagHub = "Sauvegarder sur un disque externe, c'est ce qui te protège du " +
                             "chiffrement par ransomware.",
            },

            // ── Énergie ───────────────────────────────────────────────────────
            ["acpi"] = new GlossaryEntry
            {
                Term    = "ACPI",
                Category = CatEnergie,
                Fr      = "Gère quand le PC économise l'énergie : veille, batterie, ralentissement " +
                          "automatique du processeur.",
                En      = "Manages when the PC saves energy: sleep modes, battery, automatic CPU " +
                          "throttling.",
                WhyDiagHub = "Un ACPI mal configuré peut empêcher la mise en veille ou faire chauffer " +
                             "la batterie inutilement.",
            },
            ["mah"] = new GlossaryEntry
            {
                Term    = "mAh",
                Category = CatEnergie,
                Fr      = "Milliampère-heure : capacité d'une batterie. Plus c'est haut, plus " +
                          "la batterie tient longtemps.",
                En      = "Milliamp-hour : battery capacity. Higher = longer battery life.",
                WhyDiagHub = "DiagHub compare la capacité actuelle (mAh) à celle d'origine pour " +
                             "calculer l'usure de ta batterie.",
            },
            ["cycle"] = new GlossaryEntry
            {
                Term    = "Cycle de charge",
                Category = CatEnergie,
                Fr      = "Une charge complète comptée. 1 cycle = 100 % consommés au total " +
                          "(peu importe en combien de fois).",
                En      = "One complete charge counted. 1 cycle = 100% consumed in total " +
                          "(regardless of how many partial charges).",
                WhyDiagHub = "Au-delà de 500-1000 cycles, la batterie commence à perdre " +
                             "nettement en capacité.",
            },
            ["watt"] = new GlossaryEntry
            {
                Term    = "Watt",
                Category = CatEnergie,
                Fr      = "Unité de consommation électrique instantanée. Un PC portable consomme " +
                          "15-60 W selon la charge. Plus le chiffre est haut, plus la batterie se " +
                          "vide vite.",
                En      = "Unit of instantaneous power draw. A laptop uses 15-60 W depending on " +
                          "load. The higher the number, the faster the battery drains.",
                WhyDiagHub = "Si DiagHub mesure 50 W en idle, quelque chose consomme anormalement : " +
                             "souvent un GPU dédié qui ne se met pas en veille.",
            },
            ["batterie"] = new GlossaryEntry
            {
                Term       = "Batterie",
                Category   = CatEnergie,
                IsEssential = true, Priority = 10, Icon = "🔋",
                Fr         = "Source d'énergie portable d'un laptop. Se dégrade naturellement " +
                             "avec le temps (perte de capacité après 2-4 ans). Technologie " +
                             "Lithium-Ion sur tous les PC modernes.",
                En         = "Portable power source of a laptop. Naturally degrades over time " +
                             "(capacity loss after 2-4 years). Lithium-Ion on all modern PCs.",
                WhyDiagHub = "DiagHub compare la capacité actuelle à celle d'origine pour te dire " +
                             "combien il te reste d'autonomie réelle.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Limiter la charge à 80% au lieu de 100% : l'effort fourni pour aller jusqu'à 100% est ce qui use le plus la batterie. Beaucoup de portables ont un réglage pour ça.",
                                  Source = "Apple Battery Health Management / Dell Power Manager" },
                    new CareTip { Fr = "Ne pas la laisser descendre régulièrement sous 20% : les décharges complètes stressent les cellules Lithium-Ion.",
                                  Source = "Apple Batteries Guide" },
                    new CareTip { Fr = "Éviter les températures > 35°C ambiantes : ça peut endommager la capacité de façon permanente.",
                                  Source = "Apple Battery Maximizing Performance" },
                    new CareTip { Fr = "Activer le mode « Battery Health » ou « Conservation » si le PC reste branché tout le temps : limite la charge à 60-80%.",
                                  Source = "Apple Optimized Charging / Dell Custom Battery" },
                    new CareTip { Fr = "Décharger complètement la batterie chaque mois pour la « calibrer ».",
                                  Source = "Apple / Dell guides modernes", IsMyth = true },
                },
            },
            ["autonomie"] = new GlossaryEntry
            {
                Term       = "Autonomie",
                Category   = CatEnergie,
                IsEssential = true, Priority = 20, Icon = "⏱",
                Fr         = "Temps qu'un laptop tient sur batterie avant de devoir être rebranché. " +
                             "Dépend de la capacité batterie et de la consommation des composants.",
                En         = "Time a laptop runs on battery before needing to be plugged back in. " +
                             "Depends on battery capacity and component power draw.",
                WhyDiagHub = "DiagHub estime l'autonomie restante en fonction de la consommation " +
                             "mesurée : pas juste du % batterie.",
            },
            ["voltage"] = new GlossaryEntry
            {
                Term    = "Voltage",
                Category = CatEnergie,
                Fr      = "Tension électrique fournie par la batterie ou l'alimentation. Une " +
                          "batterie Lithium-Ion d'un PC portable est typiquement à 11,1 V ou 15,2 V.",
                En      = "Electrical voltage supplied by the battery or PSU. A laptop Lithium-Ion " +
                          "battery is typically 11.1 V or 15.2 V.",
                WhyDiagHub = "Une tension qui chute trop vite sous charge indique des cellules de " +
                             "batterie en fin de vie.",
            },
            ["battery saver"] = new GlossaryEntry
            {
                Term    = "Économiseur de batterie",
                Category = CatEnergie,
                Fr      = "Mode Windows qui désactive les notifications, ralentit les apps en " +
                          "arrière-plan et baisse la luminosité pour prolonger l'autonomie. Activé " +
                          "automatiquement sous 20% par défaut.",
                En      = "Windows mode that disables notifications, throttles background apps and " +
                          "dims the screen to extend battery life. Auto-enabled below 20% by default.",
                WhyDiagHub = "Activer ce mode plus tôt (sous 40-50%) peut t'offrir 30 minutes " +
                             "d'autonomie supplémentaires.",
            },
            ["profil puissance"] = new GlossaryEntry
            {
                Term    = "Profil de puissance",
                Category = CatEnergie,
                Fr      = "Réglage Windows qui détermine si le PC privilégie la performance " +
                          "maximale ou l'économie de batterie. 3 modes : Économie / Équilibré / " +
                          "Performance.",
                En      = "Windows setting that controls whether the PC favors max performance or " +
                          "battery saving. 3 modes: Saver / Balanced / Performance.",
                WhyDiagHub = "Un portable en profil « Performance » tout le temps use sa batterie " +
                             "2× plus vite qu'en « Équilibré ».",
            },

            // ── Système ───────────────────────────────────────────────────────
            ["bios"] = new GlossaryEntry
            {
                Term    = "BIOS",
                Category = CatSysteme,
                Fr      = "Logiciel de base qui démarre le PC avant Windows. Sur les machines " +
                          "récentes on parle d'UEFI (version plus moderne).",
                En      = "Base software that boots the PC before Windows. Modern machines use UEFI " +
                          "(a newer version).",
                WhyDiagHub = "Un BIOS obsolète peut empêcher l'installation de Windows 11 ou bloquer " +
                             "le démarrage sécurisé.",
            },
            ["uefi"] = new GlossaryEntry
            {
                Term    = "UEFI",
                Category = CatSysteme,
                Fr      = "Version moderne du BIOS : logiciel qui démarre le PC avant Windows. " +
                          "Supporte le démarrage sécurisé et les disques > 2 To.",
                En      = "Modern version of BIOS : software that boots the PC before Windows. " +
                          "Supports secure boot and drives > 2 TB.",
                WhyDiagHub = "Sans UEFI, pas de Windows 11 possible : c'est un prérequis matériel " +
                             "obligatoire depuis 2021.",
            },
            ["idle"] = new GlossaryEntry
            {
                Term    = "Idle",
                Category = CatSysteme,
                Fr      = "État de repos : quand le PC ne fait rien d'actif. Windows tourne " +
                          "mais aucun programme n'utilise le processeur.",
                En      = "Idle state : when the PC is not doing anything active. Windows is " +
                          "running but no program is using the CPU.",
                WhyDiagHub = "Une consommation élevée en idle signale qu'un programme tourne en " +
                             "arrière-plan sans que tu le saches.",
            },
            ["firmware"] = new GlossaryEntry
            {
                Term    = "Firmware",
                Category = CatSysteme,
                Fr      = "Mini-logiciel intégré à un composant matériel (disque, carte mère, " +
                          "etc.). Mis à jour parfois par le fabricant pour corriger des bugs.",
                En      = "Embedded software inside a hardware component (drive, motherboard, " +
                          "etc.). Sometimes updated by the manufacturer to fix bugs.",
                WhyDiagHub = "Un firmware SSD obsolète peut causer des plantages aléatoires que rien " +
                             "d'autre n'expliquerait.",
            },
            ["pilote"] = new GlossaryEntry
            {
                Term       = "Pilote",
                Category   = CatSysteme,
                IsEssential = true, Priority = 30, Icon = "⚙",
                Fr         = "Petit programme qui permet à Windows de parler à un composant " +
                             "matériel (carte graphique, wifi, imprimante, etc.). Aussi appelé " +
                             "« driver » en anglais. Un pilote obsolète peut causer des bugs " +
                             "ou des plantages.",
                En         = "Small program that lets Windows talk to a hardware component " +
                             "(graphics card, wifi, printer, etc.). Also called \"driver\". An " +
                             "outdated driver can cause bugs or crashes.",
                WhyDiagHub = "DiagHub liste tes pilotes pour repérer ceux trop vieux qui causent " +
                             "souvent des écrans bleus.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Mettre à jour les pilotes graphiques 1×/mois : important pour le gaming et la stabilité.",
                                  Source = "NVIDIA / AMD release schedules" },
                    new CareTip { Fr = "Ne pas mettre à jour un pilote juste avant une session de travail critique : risque de régression 1-3%.",
                                  Source = "Consensus IT" },
                    new CareTip { Fr = "En cas de problème après une MAJ de pilote, faire un rollback via le Gestionnaire de périphériques.",
                                  Source = "Microsoft Windows Driver Management" },
                },
            },
            ["registre windows"] = new GlossaryEntry
            {
                Term    = "Registre Windows",
                Category = CatSysteme,
                Fr      = "Énorme base de données interne où Windows stocke tous ses réglages : " +
                          "programmes installés, préférences utilisateur, options système. À ne " +
                          "pas modifier sans savoir précisément ce qu'on fait.",
                En      = "Huge internal database where Windows stores all its settings: installed " +
                          "programs, user preferences, system options. Never edit without knowing " +
                          "exactly what you're doing.",
                WhyDiagHub = "Une corruption du registre peut empêcher Windows de démarrer : c'est " +
                             "l'un des problèmes les plus difficiles à réparer.",
            },
            ["fichier système"] = new GlossaryEntry
            {
                Term    = "Fichier système",
                Category = CatSysteme,
                Fr      = "Fichier critique de Windows nécessaire à son fonctionnement. Protégés par " +
                          "Windows : tenter de les supprimer manuellement est bloqué.",
                En      = "Critical Windows file required for its operation. Protected by Windows: " +
                          "trying to delete one manually is blocked.",
                WhyDiagHub = "Une commande à connaître : `sfc /scannow` répare automatiquement les " +
                             "fichiers système corrompus.",
            },
            ["défragmentation"] = new GlossaryEntry
            {
                Term    = "Défragmentation",
                Category = CatSysteme,
                Fr      = "Opération qui réorganise les fichiers d'un HDD pour qu'ils soient " +
                          "stockés en blocs contigus, ce qui accélère leur lecture. Inutile et " +
                          "même nocif sur SSD.",
                En      = "Operation that rearranges files on an HDD into contiguous blocks for " +
                          "faster reads. Useless and even harmful on SSD.",
                WhyDiagHub = "Windows fait automatiquement la défragmentation des HDD chaque " +
                             "semaine : pas besoin de l'outil tiers.",
            },
            ["trim"] = new GlossaryEntry
            {
                Term    = "TRIM",
                Category = CatSysteme,
                Fr      = "Commande envoyée par Windows aux SSD pour leur dire quels blocs sont " +
                          "libres. Maintient la vitesse du SSD dans le temps. Exécutée " +
                          "automatiquement chaque semaine.",
                En      = "Command sent by Windows to SSDs telling them which blocks are free. " +
                          "Keeps the SSD fast over time. Runs automatically each week.",
                WhyDiagHub = "Pas besoin d'outil tiers pour optimiser un SSD : TRIM tourne déjà " +
                             "en arrière-plan.",
            },
            ["fichier temporaire"] = new GlossaryEntry
            {
                Term    = "Fichier temporaire",
                Category = CatSysteme,
                Fr      = "Fichier créé par Windows ou une application pendant son usage (cache, " +
                          "installation, log). Devrait être supprimé après usage mais s'accumule " +
                          "souvent.",
                En      = "File created by Windows or an application during use (cache, install, " +
                          "log). Should be deleted after use but often accumulates.",
                WhyDiagHub = "Plusieurs Go de fichiers temporaires peuvent traîner sans que tu le " +
                             "saches : DiagHub peut les nettoyer.",
            },
            ["nettoyage disque"] = new GlossaryEntry
            {
                Term    = "Nettoyage de disque",
                Category = CatSysteme,
                Fr      = "Outil Windows intégré qui supprime les fichiers temporaires, le cache et " +
                          "les anciens fichiers système. Accessible via « Nettoyage de disque » " +
                          "dans la recherche Windows.",
                En      = "Built-in Windows tool that removes temporary files, cache and old system " +
                          "files. Available via \"Disk Cleanup\" in Windows search.",
                WhyDiagHub = "Peut libérer 1 à 10 Go d'espace en quelques minutes : souvent suffisant " +
                             "pour débloquer un PC saturé.",
            },
            ["mode sans-échec"] = new GlossaryEntry
            {
                Term    = "Mode sans échec",
                Category = CatSysteme,
                Fr      = "Mode de démarrage Windows minimal : seuls les pilotes essentiels sont " +
                          "chargés. Utile pour diagnostiquer ou réparer quand le PC plante au " +
                          "démarrage normal.",
                En      = "Minimal Windows boot mode : only essential drivers are loaded. Useful to " +
                          "diagnose or repair when the PC crashes on normal boot.",
                WhyDiagHub = "Si Windows ne démarre plus, démarrer en mode sans échec permet " +
                             "souvent de désinstaller le pilote ou la MAJ fautive.",
            },
            ["task manager"] = new GlossaryEntry
            {
                Term       = "Gestionnaire des tâches",
                Category   = CatSysteme,
                IsEssential = true, Priority = 40, Icon = "📋",
                Fr         = "Outil Windows (raccourci Ctrl+Shift+Échap) qui montre tous les " +
                             "programmes en cours, leur consommation CPU/RAM/disque, et permet " +
                             "d'en arrêter.",
                En         = "Windows tool (shortcut Ctrl+Shift+Esc) showing all running " +
                             "programs, their CPU/RAM/disk usage, and lets you kill them.",
                WhyDiagHub = "Si DiagHub mesure une utilisation CPU à 100%, le Gestionnaire des " +
                             "tâches dit lequel des programmes en est responsable.",
            },
            ["pid"] = new GlossaryEntry
            {
                Term       = "PID",
                Category   = CatSysteme,
                Priority   = 50, Icon = "🔢",
                Fr         = "Process Identifier : numéro unique attribué par Windows à chaque " +
                             "programme en cours. Sert à identifier précisément un processus, " +
                             "même si plusieurs portent le même nom.",
                En         = "Process Identifier: unique number Windows assigns to each running " +
                             "program. Pinpoints a specific process even when several share the " +
                             "same name.",
                WhyDiagHub = "Dans la liste des processus, le PID lève l'ambiguïté quand deux " +
                             "programmes portent le même nom.",
            },
            ["version windows"] = new GlossaryEntry
            {
                Term       = "Version Windows",
                Category   = CatSysteme,
                IsEssential = true, Priority = 40, Icon = "🪟",
                Fr         = "Numéro de version de Windows installé (ex : Windows 11 24H2, " +
                             "Windows 10 22H2). Détermine quelles MAJ tu reçois et quelles " +
                             "failles sont corrigées.",
                En         = "Installed Windows version number (e.g. Windows 11 24H2, " +
                             "Windows 10 22H2). Determines which updates you get and which " +
                             "flaws are patched.",
                WhyDiagHub = "Une version trop ancienne ne reçoit plus de correctifs de sécurité : " +
                             "risque majeur.",
            },
            ["32-bit 64-bit"] = new GlossaryEntry
            {
                Term    = "32-bit / 64-bit",
                Category = CatSysteme,
                Fr      = "Architecture du processeur et de Windows. Les PC modernes sont tous " +
                          "64-bit, ce qui permet de gérer plus de 4 Go de RAM. Le 32-bit est obsolète.",
                En      = "Processor and Windows architecture. Modern PCs are all 64-bit, which " +
                          "allows more than 4 GB of RAM. 32-bit is obsolete.",
                WhyDiagHub = "Si DiagHub détecte un Windows 32-bit sur un PC récent, c'est une " +
                             "installation à refaire : tu perds des performances.",
            },
            ["event viewer"] = new GlossaryEntry
            {
                Term    = "Observateur d'événements",
                Category = CatSysteme,
                Fr      = "Outil Windows qui consigne tous les événements système : démarrages, " +
                          "erreurs, plantages, alertes. Difficile à lire mais essentiel pour " +
                          "diagnostiquer un problème.",
                En      = "Windows tool that logs every system event: boots, errors, crashes, " +
                          "warnings. Hard to read but essential for diagnosing problems.",
                WhyDiagHub = "Quand un PC plante sans raison apparente, l'Observateur d'événements " +
                             "montre souvent la cause exacte.",
            },

            // ── Sécurité ──────────────────────────────────────────────────────
            ["antivirus"] = new GlossaryEntry
            {
                Term       = "Antivirus",
                Category   = CatSecurite,
                IsEssential = true, Priority = 20, Icon = "🛡",
                Fr         = "Programme qui scanne en continu fichiers et mémoire pour détecter " +
                             "virus, ransomwares et autres menaces.",
                En         = "Program that continuously scans files and memory to detect viruses, " +
                             "ransomware, and other threats.",
                WhyDiagHub = "Sans antivirus actif, ton PC est exposé : DiagHub vérifie qu'au " +
                             "moins un est en service.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Windows Defender intégré + protection temps réel suffit pour 95% des utilisateurs : pas besoin d'antivirus payant.",
                                  Source = "Microsoft Defender Best Practices" },
                    new CareTip { Fr = "Faire un scan rapide quelques fois par semaine (5-15 min), un scan complet 1×/semaine hors heures de travail.",
                                  Source = "Microsoft Defender Recommendations" },
                    new CareTip { Fr = "Ne jamais installer 2 antivirus en même temps : ils se voient mutuellement comme une menace et ralentissent le PC.",
                                  Source = "Consensus IT" },
                    new CareTip { Fr = "Un antivirus payant protège mieux qu'un gratuit.",
                                  Source = "Tests AV-Test 2024", IsMyth = true },
                },
            },
            ["defender"] = new GlossaryEntry
            {
                Term       = "Defender",
                Category   = CatSecurite,
                IsEssential = true, Priority = 30, Icon = "🛡",
                Fr         = "Microsoft Defender : l'antivirus intégré gratuitement à Windows. " +
                             "Suffisant pour un usage normal s'il est actif et à jour.",
                En         = "Microsoft Defender : the antivirus built into Windows for free. " +
                             "Sufficient for normal use if active and up to date.",
                WhyDiagHub = "Si aucun autre antivirus n'est installé, DiagHub vérifie que " +
                             "Defender est bien actif (il se désactive seul sinon).",
            },
            ["signature"] = new GlossaryEntry
            {
                Term    = "Signature",
                Category = CatSecurite,
                Fr      = "Empreinte numérique d'un virus connu. L'antivirus compare chaque " +
                          "fichier à sa base de signatures pour détecter les menaces.",
                En      = "Digital fingerprint of a known virus. The antivirus compares each " +
                          "file to its signature database to detect threats.",
                WhyDiagHub = "Des signatures qui datent de plus de 7 jours = ton antivirus ne " +
                             "reconnaît pas les virus récents.",
            },
            ["protection temps réel"] = new GlossaryEntry
            {
                Term    = "Protection temps réel",
                Category = CatSecurite,
                Fr      = "L'antivirus surveille chaque fichier ouvert ou téléchargé au moment où " +
                          "ça se passe, pas seulement lors des scans planifiés.",
                En      = "The antivirus watches every file opened or downloaded as it happens, not " +
                          "only during scheduled scans.",
                WhyDiagHub = "Sans protection temps réel, un virus peut s'installer entre 2 scans " +
                             "hebdomadaires : DiagHub vérifie qu'elle est active.",
            },
            ["menace"] = new GlossaryEntry
            {
                Term    = "Menace",
                Category = CatSecurite,
                Fr      = "Tout fichier ou comportement détecté comme dangereux : virus, " +
                          "ransomware, logiciel espion, exécutable suspect.",
                En      = "Any file or behavior flagged as dangerous: virus, ransomware, " +
                          "spyware, suspicious executable.",
                WhyDiagHub = "Si Defender a détecté des menaces récentes, DiagHub te le signale " +
                             "pour que tu vérifies ce qui s'est passé.",
            },
            ["administrateur"] = new GlossaryEntry
            {
                Term    = "Administrateur",
                Category = CatSecurite,
                Fr      = "Niveau de privilège maximum sur Windows : peut tout installer, modifier, " +
                          "supprimer. Les comptes admin par défaut sont une faille.",
                En      = "Highest privilege level on Windows: can install, change, delete anything. " +
                          "Default admin accounts are a security hole.",
                WhyDiagHub = "Si ton compte quotidien est admin, un virus qui s'exécute a " +
                             "immédiatement les pleins pouvoirs.",
            },
            ["secure boot"] = new GlossaryEntry
            {
                Term    = "Démarrage sécurisé",
                Category = CatSecurite,
                Fr      = "Vérification cryptographique faite par l'UEFI au démarrage : refuse de " +
                          "lancer Windows si le code de démarrage a été modifié par un malware. " +
                          "Prérequis Windows 11.",
                En      = "Cryptographic check done by UEFI at boot: refuses to launch Windows if " +
                          "boot code was tampered with by malware. Windows 11 prerequisite.",
                WhyDiagHub = "DiagHub vérifie que Secure Boot est actif : sinon ton PC est " +
                             "vulnérable aux rootkits qui s'installent avant Windows.",
            },
            ["bitlocker"] = new GlossaryEntry
            {
                Term    = "BitLocker",
                Category = CatSecurite,
                Fr      = "Système Windows qui chiffre le disque entier. Sans le mot de passe ou la " +
                          "clé de récupération, les données sont illisibles même si le disque est " +
                          "retiré du PC.",
                En      = "Windows system that encrypts the whole drive. Without the password or " +
                          "recovery key, data is unreadable even if the drive is pulled out of the PC.",
                WhyDiagHub = "Activer BitLocker te protège en cas de vol du PC : mais perdre la clé " +
                             "de récupération = données perdues définitivement.",
            },
            ["pare-feu"] = new GlossaryEntry
            {
                Term       = "Pare-feu",
                Category   = CatSecurite,
                IsEssential = true, Priority = 30, Icon = "🧱",
                Fr         = "Filtre réseau qui décide quelles connexions entrent et sortent du " +
                             "PC. Windows en a un intégré et actif par défaut.",
                En         = "Network filter that decides which connections enter and leave the " +
                             "PC. Windows has one built-in and active by default.",
                WhyDiagHub = "Si le pare-feu Windows est désactivé, ton PC est ouvert aux attaques " +
                             "venant du réseau local.",
            },
            ["tpm"] = new GlossaryEntry
            {
                Term    = "TPM",
                Category = CatSecurite,
                Fr      = "Trusted Platform Module : puce de sécurité soudée à la carte mère qui " +
                          "stocke les clés de chiffrement. Indispensable pour Windows 11 et BitLocker.",
                En      = "Trusted Platform Module : security chip soldered to the motherboard that " +
                          "stores encryption keys. Required for Windows 11 and BitLocker.",
                WhyDiagHub = "DiagHub vérifie la version TPM (1.2 ou 2.0) : Windows 11 exige TPM 2.0, " +
                             "sinon installation impossible.",
            },

            // ── Mises à jour ──────────────────────────────────────────────────
            ["windows update"] = new GlossaryEntry
            {
                Term       = "Windows Update",
                Category   = CatMaj,
                IsEssential = true, Priority = 20, Icon = "🔄",
                Fr         = "Service de Microsoft qui télécharge et installe automatiquement " +
                             "les mises à jour de sécurité et de fonctionnalités de Windows.",
                En         = "Microsoft service that automatically downloads and installs " +
                             "Windows security and feature updates.",
                WhyDiagHub = "Si Windows Update est désactivé, ton PC accumule les failles de " +
                             "sécurité connues : risque élevé.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Installer les MAJ mensuelles dès qu'elles arrivent (2e mardi du mois) : ce sont des correctifs de sécurité critiques.",
                                  Source = "Microsoft Update Policies" },
                    new CareTip { Fr = "Garder le PC branché pendant les mises à jour : une coupure peut corrompre Windows.",
                                  Source = "Microsoft Best Practices" },
                    new CareTip { Fr = "Ne pas mettre à jour juste avant une deadline : risque d'incompatibilité driver temporaire 1-5%.",
                                  Source = "Consensus IT" },
                    new CareTip { Fr = "Mieux vaut ne jamais faire les mises à jour pour éviter les problèmes.",
                                  Source = "Microsoft / CERT", IsMyth = true },
                },
            },
            ["wsus"] = new GlossaryEntry
            {
                Term    = "WSUS",
                Category = CatMaj,
                Fr      = "Windows Server Update Services : système utilisé en entreprise pour " +
                          "contrôler quelles mises à jour sont déployées sur les PC du parc.",
                En      = "Windows Server Update Services : system used in enterprises to control " +
                          "which updates are deployed to managed PCs.",
                WhyDiagHub = "Sur un PC perso, voir WSUS actif est anormal : souvent un reliquat " +
                             "d'un ancien PC pro qui bloque les vraies MAJ.",
            },
            ["maj critique"] = new GlossaryEntry
            {
                Term    = "MAJ critique",
                Category = CatMaj,
                Fr      = "Mise à jour qui corrige une faille de sécurité ou un bug majeur. À " +
                          "installer immédiatement, pas le mois prochain.",
                En      = "Update that fixes a security flaw or major bug. To install " +
                          "immediately, not next month.",
                WhyDiagHub = "Les MAJ critiques en attente depuis plus de 7 jours sont la cause " +
                             "n°1 d'infections évitables.",
            },
            ["maj cumulative"] = new GlossaryEntry
            {
                Term    = "MAJ cumulative",
                Category = CatMaj,
                Fr      = "Mise à jour mensuelle qui regroupe tous les correctifs sortis depuis " +
                          "la précédente. Publiée chaque 2e mardi du mois.",
                En      = "Monthly update that bundles every fix released since the previous one. " +
                          "Published the 2nd Tuesday of each month.",
                WhyDiagHub = "Ne pas avoir installé la dernière cumulative = être plusieurs mois " +
                             "en retard sur les correctifs de sécurité.",
            },
            ["maj de fonctionnalité"] = new GlossaryEntry
            {
                Term    = "MAJ de fonctionnalité",
                Category = CatMaj,
                Fr      = "Grosse mise à jour annuelle de Windows qui apporte de nouvelles " +
                          "fonctions (ex : Windows 11 23H2 → 24H2). Différente des MAJ de sécurité " +
                          "mensuelles.",
                En      = "Major yearly Windows update that brings new features (e.g. Windows 11 " +
                          "23H2 → 24H2). Different from monthly security updates.",
                WhyDiagHub = "Une version Windows trop ancienne ne reçoit plus de correctifs de " +
                             "sécurité après quelques années.",
            },
            ["kb"] = new GlossaryEntry
            {
                Term    = "KB",
                Category = CatMaj,
                Fr      = "Knowledge Base : chaque mise à jour Windows a un identifiant unique " +
                          "(ex : KB5034123) que Microsoft documente sur son site.",
                En      = "Knowledge Base : every Windows update has a unique ID (e.g. KB5034123) " +
                          "documented on Microsoft's website.",
                WhyDiagHub = "Si une MAJ pose problème, son numéro KB permet de la retrouver et " +
                             "la désinstaller précisément.",
            },
            ["bios update"] = new GlossaryEntry
            {
                Term    = "MAJ BIOS",
                Category = CatMaj,
                Fr      = "Mise à jour du logiciel de démarrage de la carte mère (BIOS/UEFI). " +
                          "Rare mais critique : corrige des bugs CPU et améliore la stabilité. " +
                          "Risquée si mal faite.",
                En      = "Update of the motherboard's boot software (BIOS/UEFI). Rare but critical: " +
                          "fixes CPU bugs and improves stability. Risky if done wrong.",
                WhyDiagHub = "À ne faire que si tu sais pourquoi (souvent pour un nouveau " +
                             "processeur ou une faille de sécurité documentée).",
            },
            ["déploiement échelonné"] = new GlossaryEntry
            {
                Term    = "Déploiement échelonné",
                Category = CatMaj,
                Fr      = "Microsoft ne pousse pas une MAJ Windows à tous les PC en même temps : " +
                          "elle est déployée par vagues sur plusieurs semaines pour limiter les bugs.",
                En      = "Microsoft doesn't push a Windows update to every PC at once : it's rolled " +
                          "out in waves over weeks to limit bugs.",
                WhyDiagHub = "Si ton PC voisin a une MAJ que toi tu n'as pas, c'est normal : " +
                             "patience ou forçage via Windows Update.",
            },

            // ── Démarrage ─────────────────────────────────────────────────────
            ["tâche planifiée"] = new GlossaryEntry
            {
                Term    = "Tâche planifiée",
                Category = CatDemarrage,
                Fr      = "Programme que Windows lance automatiquement à une heure précise, à " +
                          "intervalle régulier, ou au démarrage. Utilisé par les apps légitimes " +
                          "mais aussi par les malwares.",
                En      = "Program Windows runs automatically at a set time, on a schedule, or at " +
                          "startup. Used by legitimate apps but also by malware.",
                WhyDiagHub = "Des tâches planifiées inconnues peuvent être l'origine d'un " +
                             "ralentissement ou d'une activité suspecte.",
            },
            ["service windows"] = new GlossaryEntry
            {
                Term    = "Service Windows",
                Category = CatDemarrage,
                Fr      = "Programme qui tourne en arrière-plan sans interface (mise à jour, audio, " +
                          "réseau, etc.). Démarre généralement avec Windows.",
                En      = "Background program with no interface (update, audio, network, etc.). " +
                          "Generally starts with Windows.",
                WhyDiagHub = "Trop de services au démarrage = PC qui met longtemps à être réactif " +
                             "après le login.",
            },
            ["autorun"] = new GlossaryEntry
            {
                Term    = "Autorun",
                Category = CatDemarrage,
                Fr      = "Programme qui se lance automatiquement à l'ouverture de session " +
                          "Windows. Source n°1 de lenteur au démarrage.",
                En      = "Program that launches automatically when you log into Windows. Top " +
                          "cause of slow startup.",
                WhyDiagHub = "Désactiver les autoruns inutiles peut diviser par 2 le temps de " +
                             "démarrage de Windows.",
            },
            ["boot time"] = new GlossaryEntry
            {
                Term    = "Temps de démarrage",
                Category = CatDemarrage,
                Fr      = "Durée entre l'appui sur le bouton power et le moment où le PC est " +
                          "utilisable. Sur SSD : 10-30 secondes normal. Sur HDD : 1-3 minutes.",
                En      = "Time between pressing the power button and the PC being usable. On " +
                          "SSD: 10-30 seconds normal. On HDD: 1-3 minutes.",
                WhyDiagHub = "DiagHub mesure le temps de démarrage récent pour repérer une " +
                             "dégradation par accumulation d'autoruns.",
            },
            ["boot order"] = new GlossaryEntry
            {
                Term    = "Ordre de démarrage",
                Category = CatDemarrage,
                Fr      = "Liste des disques que le BIOS/UEFI essaie de démarrer dans l'ordre " +
                          "(ex : NVMe interne, USB, réseau). Réglable dans le BIOS.",
                En      = "List of drives the BIOS/UEFI tries to boot in order (e.g. internal " +
                          "NVMe, USB, network). Configured in BIOS.",
                WhyDiagHub = "Pour installer Windows depuis une clé USB, il faut souvent " +
                             "forcer l'USB en premier dans l'ordre de démarrage.",
            },
            ["bsod"] = new GlossaryEntry
            {
                Term    = "BSOD",
                Category = CatDemarrage,
                Fr      = "Blue Screen of Death : écran bleu qui s'affiche quand Windows plante " +
                          "de manière critique. Le PC redémarre, parfois avec un code d'erreur " +
                          "affiché.",
                En      = "Blue Screen of Death : blue screen shown when Windows crashes " +
                          "critically. The PC reboots, sometimes with an error code.",
                WhyDiagHub = "Un BSOD récurrent = problème matériel ou pilote : DiagHub croise " +
                             "les logs pour t'aider à identifier la cause.",
            },

            // ── Affichage ─────────────────────────────────────────────────────
            ["résolution"] = new GlossaryEntry
            {
                Term       = "Résolution",
                Category   = CatAffichage,
                IsEssential = true, Priority = 30, Icon = "📐",
                Fr         = "Nombre de pixels affichés à l'écran : 1920×1080 (Full HD), " +
                             "2560×1440 (QHD), 3840×2160 (4K). Plus c'est élevé, plus c'est " +
                             "net mais plus c'est exigeant pour la carte graphique.",
                En         = "Number of pixels shown on screen: 1920×1080 (Full HD), " +
                             "2560×1440 (QHD), 3840×2160 (4K). Higher = sharper but more " +
                             "demanding for the GPU.",
                WhyDiagHub = "DiagHub compare la résolution actuelle à la puissance du GPU pour " +
                             "estimer la fluidité en jeu.",
            },
            ["refresh rate"] = new GlossaryEntry
            {
                Term    = "Taux de rafraîchissement",
                Category = CatAffichage,
                Fr      = "Nombre de fois par seconde où l'écran rafraîchit l'image, mesuré " +
                          "en Hz. 60 Hz = standard, 144 Hz = gaming fluide, 240 Hz = compétition.",
                En      = "Number of times per second the screen refreshes the image, measured in " +
                          "Hz. 60 Hz = standard, 144 Hz = smooth gaming, 240 Hz = competitive.",
                WhyDiagHub = "Acheter un écran 144 Hz n'a d'intérêt que si ta carte graphique sort " +
                             "effectivement 144 FPS.",
            },
            ["fps"] = new GlossaryEntry
            {
                Term       = "FPS",
                Category   = CatAffichage,
                IsEssential = true, Priority = 30, Icon = "🎯",
                Fr         = "Frames Per Second : nombre d'images par seconde affichées par " +
                             "le PC. 30 FPS = jouable, 60 FPS = fluide, 144 FPS = compétitif.",
                En         = "Frames Per Second : number of frames per second the PC renders. " +
                             "30 FPS = playable, 60 FPS = smooth, 144 FPS = competitive.",
                WhyDiagHub = "Le score gaming de DiagHub estime combien de FPS ton PC peut " +
                             "tenir sur les jeux récents.",
            },
            ["hdr"] = new GlossaryEntry
            {
                Term       = "HDR",
                Category   = CatAffichage,
                Priority   = 40, Icon = "🌈",
                Fr         = "Plage dynamique étendue : technologie d'affichage qui élargit le " +
                             "contraste et les couleurs (noirs plus profonds, lumières plus " +
                             "vives) pour une image plus réaliste. Nécessite un écran compatible.",
                En         = "High Dynamic Range: display tech that widens contrast and colors " +
                             "(deeper blacks, brighter highlights) for a more lifelike image. " +
                             "Requires a compatible screen.",
                WhyDiagHub = "Lire ou jouer en HDR demande un écran compatible et un peu plus de " +
                             "ressources : DiagHub le mentionne dans le verdict multimédia.",
            },
            ["latence"] = new GlossaryEntry
            {
                Term    = "Latence",
                Category = CatAffichage,
                Fr      = "Délai entre une action (clic, mouvement souris) et son effet à " +
                          "l'écran. Mesurée en millisecondes. Sous 20 ms = imperceptible, au-delà " +
                          "= gênant.",
                En      = "Delay between an action (click, mouse move) and its on-screen effect. " +
                          "Measured in milliseconds. Under 20 ms = imperceptible, above = noticeable.",
                WhyDiagHub = "Une latence élevée en jeu = combinaison écran lent + GPU saturé + " +
                             "réseau lent. À diagnostiquer en parallèle.",
            },
            ["cuda"] = new GlossaryEntry
            {
                Term    = "CUDA",
                Category = CatMateriel,
                Fr      = "Technologie NVIDIA qui fait calculer la carte graphique à la place du " +
                          "processeur (montage vidéo, 3D, IA) : gros gain de vitesse. Équivalent " +
                          "ouvert : OpenCL.",
                En      = "NVIDIA technology that offloads heavy compute (video, 3D, AI) from the " +
                          "CPU to the graphics card for a big speed boost. Open equivalent: OpenCL.",
            },
            ["opencl"] = new GlossaryEntry
            {
                Term    = "OpenCL",
                Category = CatMateriel,
                Fr      = "Comme CUDA mais ouvert (NVIDIA, AMD, Intel) : fait accélérer les " +
                          "calculs lourds par la carte graphique.",
                En      = "Like CUDA but open (NVIDIA, AMD, Intel): offloads heavy compute to the " +
                          "graphics card.",
            },
            ["quadro"] = new GlossaryEntry
            {
                Term    = "Quadro",
                Category = CatMateriel,
                Fr      = "Gamme de cartes graphiques professionnelles NVIDIA, optimisées pour la " +
                          "création (CAO, 3D) plutôt que pour le jeu.",
                En      = "NVIDIA professional graphics card line, tuned for creative work (CAD, 3D) " +
                          "rather than gaming.",
            },
            ["multicœur"] = new GlossaryEntry
            {
                Term    = "Multicœur",
                Category = CatMateriel,
                Fr      = "Se dit d'un processeur à plusieurs cœurs travaillant en parallèle. " +
                          "Décisif pour le montage vidéo, la 3D et la compilation.",
                En      = "A processor with several cores working in parallel. Decisive for video " +
                          "editing, 3D and compilation.",
            },
            ["ide"] = new GlossaryEntry
            {
                Term    = "IDE",
                Category = CatSysteme,
                Fr      = "Environnement de développement : logiciel où l'on écrit et teste du code " +
                          "(Visual Studio, JetBrains...). Gourmand en processeur et en mémoire.",
                En      = "Integrated Development Environment: software to write and test code " +
                          "(Visual Studio, JetBrains...). Heavy on CPU and memory.",
            },
            ["cao"] = new GlossaryEntry
            {
                Term    = "CAO",
                Category = CatSysteme,
                Fr      = "Conception Assistée par Ordinateur : logiciels de dessin technique et de " +
                          "modélisation 3D (AutoCAD, SolidWorks). Exige une bonne carte graphique.",
                En      = "Computer-Aided Design (CAD): technical drawing and 3D modeling software " +
                          "(AutoCAD, SolidWorks). Needs a good graphics card.",
            },
            ["assets"] = new GlossaryEntry
            {
                Term    = "Assets",
                Category = CatSysteme,
                Fr      = "Ressources d'un projet (jeu, montage) : images, sons, modèles 3D, " +
                          "textures. Plus ils sont nombreux et lourds, plus il faut de mémoire.",
                En      = "Project resources (game, edit): images, sounds, 3D models, textures. The " +
                          "more and heavier they are, the more memory you need.",
            },
            ["aaa"] = new GlossaryEntry
            {
                Term    = "AAA",
                Category = CatAffichage,
                Fr      = "Jeu vidéo à très gros budget (Cyberpunk, GTA, Assassin's Creed...), parmi " +
                          "les plus exigeants graphiquement.",
                En      = "Very high-budget video game (Cyberpunk, GTA, Assassin's Creed...), among the " +
                          "most graphically demanding.",
            },
            ["raw"] = new GlossaryEntry
            {
                Term    = "RAW",
                Category = CatAffichage,
                Fr      = "Format photo ou vidéo brut, non compressé : qualité maximale mais fichiers " +
                          "très lourds, gourmands en mémoire et en stockage.",
                En      = "Raw, uncompressed photo or video format: maximum quality but very large " +
                          "files, heavy on memory and storage.",
            },
            ["viewport"] = new GlossaryEntry
            {
                Term    = "Viewport",
                Category = CatAffichage,
                Fr      = "Fenêtre d'aperçu 3D en temps réel dans un logiciel de création : ce que tu " +
                          "vois bouger pendant que tu travailles.",
                En      = "Real-time 3D preview window in creative software: what you see moving while " +
                          "you work.",
            },
            ["scrubbing"] = new GlossaryEntry
            {
                Term    = "Scrubbing",
                Category = CatAffichage,
                Fr      = "Faire défiler rapidement une vidéo en avant ou en arrière pour se repérer " +
                          "dans le montage. Fluide = stockage et carte graphique rapides.",
                En      = "Quickly dragging through a video back and forth to navigate the edit. " +
                          "Smooth = fast storage and graphics card.",
            },
            ["1080p"] = new GlossaryEntry
            {
                Term    = "1080p",
                Category = CatAffichage,
                Fr      = "Résolution Full HD (1920×1080 pixels) : le standard actuel des écrans et " +
                          "des jeux.",
                En      = "Full HD resolution (1920×1080 pixels): today's standard for screens and " +
                          "games.",
            },
            ["1440p"] = new GlossaryEntry
            {
                Term    = "1440p",
                Category = CatAffichage,
                Fr      = "Résolution QHD ou 2K (2560×1440 pixels) : plus fine que le Full HD, plus " +
                          "exigeante pour la carte graphique.",
                En      = "QHD / 2K resolution (2560×1440 pixels): sharper than Full HD, more " +
                          "demanding for the graphics card.",
            },
            ["storage sense"] = new GlossaryEntry
            {
                Term    = "Storage Sense",
                Category = CatStockage,
                Fr      = "Fonction Windows qui supprime automatiquement les fichiers temporaires et " +
                          "vide la Corbeille pour libérer de l'espace disque, sans intervention.",
                En      = "Windows feature that automatically deletes temporary files and empties the " +
                          "Recycle Bin to free disk space, hands-off.",
            },
            ["gestionnaire de périphériques"] = new GlossaryEntry
            {
                Term    = "Gestionnaire de périphériques",
                Category = CatSysteme,
                Fr      = "Outil Windows qui liste tous les composants du PC (réseau, audio, carte " +
                          "graphique...) et signale par un triangle jaune ceux dont le pilote pose " +
                          "problème.",
                En      = "Windows tool listing every PC component (network, audio, graphics...) and " +
                          "flagging those with a driver problem with a yellow triangle.",
            },
            ["démarrage rapide"] = new GlossaryEntry
            {
                Term    = "démarrage rapide",
                Category = CatDemarrage,
                Fr      = "Option Windows qui met le PC en veille profonde au lieu de l'éteindre " +
                          "complètement, pour un allumage plus rapide. À désactiver si un composant " +
                          "ne se réveille pas bien.",
                En      = "Windows option that puts the PC into deep sleep instead of fully shutting " +
                          "down, for faster startup. Disable it if a component fails to wake properly.",
            },
            ["diagnostic mémoire windows"] = new GlossaryEntry
            {
                Term    = "Diagnostic mémoire Windows",
                Category = CatSysteme,
                Fr      = "Outil intégré à Windows (mdsched.exe) qui teste la mémoire vive pour " +
                          "détecter un défaut matériel. Il redémarre le PC et affiche le résultat au " +
                          "retour.",
                En      = "Built-in Windows tool (mdsched.exe) that tests RAM for hardware faults. " +
                          "It reboots the PC and shows the result on return.",
            },
            ["sfc /scannow"] = new GlossaryEntry
            {
                Term    = "sfc /scannow",
                Category = CatSysteme,
                Fr      = "Commande Windows qui vérifie et répare automatiquement les fichiers " +
                          "système corrompus. À taper dans un Terminal ouvert en administrateur.",
                En      = "Windows command that checks and auto-repairs corrupted system files. Run " +
                          "it in a Terminal opened as administrator.",
            },
            ["geforce experience"] = new GlossaryEntry
            {
                Term    = "GeForce Experience",
                Category = CatMateriel,
                Fr      = "Application officielle NVIDIA qui met à jour les pilotes de la carte " +
                          "graphique et optimise les réglages des jeux en un clic.",
                En      = "Official NVIDIA app that updates graphics drivers and optimizes game " +
                          "settings in one click.",
            },
            ["adrenalin"] = new GlossaryEntry
            {
                Term    = "Adrenalin",
                Category = CatMateriel,
                Fr      = "Application officielle AMD (Adrenalin Edition) qui met à jour les pilotes " +
                          "de la carte graphique et règle les jeux.",
                En      = "Official AMD app (Adrenalin Edition) that updates graphics drivers and " +
                          "tunes games.",
            },
            ["macrium reflect"] = new GlossaryEntry
            {
                Term    = "Macrium Reflect",
                Category = CatStockage,
                Fr      = "Logiciel gratuit qui copie tout le contenu d'un disque vers un autre " +
                          "(clonage), pour changer de disque sans réinstaller Windows.",
                En      = "Free software that copies a whole drive to another one (cloning), to swap " +
                          "disks without reinstalling Windows.",
            },

            // ── Connectique ───────────────────────────────────────────────────
            ["usb"] = new GlossaryEntry
            {
                Term       = "USB",
                Category   = CatConnectique,
                IsEssential = true, Priority = 10, Icon = "🔗",
                Fr         = "Universal Serial Bus : le port universel pour brancher clavier, souris, " +
                             "clés, disques externes, imprimantes. Plusieurs versions et formats " +
                             "coexistent.",
                En         = "Universal Serial Bus : the universal port for keyboards, mice, USB " +
                             "sticks, external drives, printers. Several versions and form factors " +
                             "coexist.",
                WhyDiagHub = "DiagHub liste les ports USB et leur version (2.0/3.0/3.2) pour " +
                             "repérer ceux qui brident un disque externe rapide.",
                CareTips   = new List<CareTip>
                {
                    new CareTip { Fr = "Toujours tenir le connecteur, jamais tirer sur le câble : tirer à angle déforme les pins internes.",
                                  Source = "Syllucid USB Cable Care" },
                    new CareTip { Fr = "Un connecteur USB est conçu pour ~10 000 cycles de branchement : au-delà, le contact devient instable.",
                                  Source = "LRIPL USB Lifespan" },
                },
            },
            ["usb versions"] = new GlossaryEntry
            {
                Term    = "USB 2.0 / 3.0 / 3.2",
                Category = CatConnectique,
                Fr      = "Générations successives d'USB avec des débits très différents : USB 2.0 = " +
                          "480 Mbps, USB 3.0 = 5 Gbps, USB 3.2 = 20 Gbps. Le port est généralement " +
                          "coloré : noir (2.0), bleu (3.0), rouge (3.1+).",
                En      = "Successive USB generations with very different speeds: USB 2.0 = 480 Mbps, " +
                          "USB 3.0 = 5 Gbps, USB 3.2 = 20 Gbps. Port color usually shows the version: " +
                          "black (2.0), blue (3.0), red (3.1+).",
                WhyDiagHub = "Brancher un disque USB 3.2 sur un port USB 2.0 = il ne sort que 5% de " +
                             "sa vitesse réelle.",
            },
            ["usb-c"] = new GlossaryEntry
            {
                Term    = "USB-C",
                Category = CatConnectique,
                Fr      = "Format de connecteur USB ovale et réversible (pas de sens). Peut porter " +
                          "de l'USB, du DisplayPort, du Thunderbolt et même la charge selon le câble.",
                En      = "Oval and reversible USB connector (no wrong way). Can carry USB, DisplayPort, " +
                          "Thunderbolt and even power delivery depending on the cable.",
                WhyDiagHub = "Tous les USB-C ne se valent pas : un câble bas de gamme peut endommager " +
                             "un PC qui s'attendait à du Power Delivery.",
            },
            ["hdmi"] = new GlossaryEntry
            {
                Term       = "HDMI",
                Category   = CatConnectique,
                IsEssential = true, Priority = 10, Icon = "📺",
                Fr         = "High-Definition Multimedia Interface : câble standard qui transporte " +
                             "image et son entre PC et écran (ou TV). Plusieurs versions : HDMI 1.4 " +
                             "(4K 30Hz), 2.0 (4K 60Hz), 2.1 (4K 120Hz).",
                En         = "High-Definition Multimedia Interface : standard cable carrying image and " +
                             "sound between PC and screen (or TV). Versions: HDMI 1.4 (4K 30Hz), 2.0 " +
                             "(4K 60Hz), 2.1 (4K 120Hz).",
                WhyDiagHub = "Si tu joues en 4K 120 FPS mais que ton câble HDMI est en 1.4, tu " +
                             "seras limité à 30 FPS quoi que dise le PC.",
            },
            ["displayport"] = new GlossaryEntry
            {
                Term    = "DisplayPort",
                Category = CatConnectique,
                Fr      = "Alternative à HDMI pour brancher un écran. Souvent plus performant que " +
                          "HDMI sur les cartes graphiques récentes. Connecteur rectangulaire avec " +
                          "un coin chanfreiné.",
                En      = "Alternative to HDMI for connecting a monitor. Often more performant than " +
                          "HDMI on recent GPUs. Rectangular connector with a beveled corner.",
                WhyDiagHub = "Pour jouer en 1440p ou 4K à haute fréquence, DisplayPort est " +
                             "généralement le meilleur choix.",
            },
            ["thunderbolt"] = new GlossaryEntry
            {
                Term    = "Thunderbolt",
                Category = CatConnectique,
                Fr      = "Port haute vitesse (40 Gbps en Thunderbolt 3/4) qui passe par un " +
                          "connecteur USB-C. Sert pour disques externes très rapides, écrans 4K, " +
                          "eGPU (carte graphique externe).",
                En      = "High-speed port (40 Gbps on Thunderbolt 3/4) that uses a USB-C " +
                          "connector. Used for very fast external drives, 4K monitors, eGPUs.",
                WhyDiagHub = "Un port Thunderbolt te permet de brancher un boîtier disque NVMe " +
                             "externe quasi aussi rapide qu'un disque interne.",
            },
            ["ethernet"] = new GlossaryEntry
            {
                Term       = "Ethernet",
                Category   = CatConnectique,
                IsEssential = true, Priority = 30, Icon = "🌐",
                Fr         = "Connexion Internet par câble (connecteur RJ-45). Plus stable et plus " +
                             "rapide que le Wi-Fi pour le même PC.",
                En         = "Wired Internet connection (RJ-45 connector). More stable and faster " +
                             "than Wi-Fi on the same PC.",
                WhyDiagHub = "Si ton Wi-Fi rame, brancher un câble Ethernet 5 secondes te dit si " +
                             "le problème vient du PC ou du réseau.",
            },
            ["wifi 6"] = new GlossaryEntry
            {
                Term    = "Wi-Fi 6 / 6E / 7",
                Category = CatConnectique,
                Fr      = "Générations modernes du Wi-Fi. Wi-Fi 6 = 9,6 Gbps théoriques, Wi-Fi 6E " +
                          "ajoute la bande 6 GHz moins encombrée, Wi-Fi 7 = encore plus rapide. Le " +
                          "débit réel dépend de la box.",
                En      = "Modern Wi-Fi generations. Wi-Fi 6 = 9.6 Gbps theoretical, Wi-Fi 6E adds " +
                          "the less crowded 6 GHz band, Wi-Fi 7 = even faster. Real throughput " +
                          "depends on the router.",
                WhyDiagHub = "Avoir Wi-Fi 6 sur ton PC ne sert à rien si ta box est en Wi-Fi 5 : " +
                             "le débit s'aligne sur le moins rapide.",
            },
            ["wifi"] = new GlossaryEntry
            {
                Term       = "Wi-Fi",
                Category   = CatConnectique,
                IsEssential = true, Priority = 10, Icon = "📶",
                Fr         = "Connexion Internet sans fil. Pratique mais plus lente et plus instable " +
                             "que l'Ethernet, surtout à plusieurs mètres de la box.",
                En         = "Wireless Internet connection. Convenient but slower and less stable " +
                             "than Ethernet, especially several meters away from the router.",
                WhyDiagHub = "Si ton PC est lent en téléchargement, vérifier d'abord la force du " +
                             "signal Wi-Fi : souvent ça vient juste de là.",
            },
            ["bluetooth"] = new GlossaryEntry
            {
                Term    = "Bluetooth",
                Category = CatConnectique,
                Fr      = "Liaison sans fil courte portée (~10 m) pour brancher casque, souris, " +
                          "clavier, manette. Pas pour gros transferts de données.",
                En      = "Short-range (~10 m) wireless link for headsets, mice, keyboards, " +
                          "controllers. Not for large data transfers.",
                WhyDiagHub = "Un casque Bluetooth qui décroche en jeu = souvent un conflit avec " +
                             "le Wi-Fi 2,4 GHz au même moment.",
            },
            ["rj-45"] = new GlossaryEntry
            {
                Term    = "RJ-45",
                Category = CatConnectique,
                Fr      = "Le connecteur carré (avec un clip) au bout d'un câble Ethernet. Format " +
                          "standard depuis 1980 : tous les ports Ethernet l'acceptent.",
                En      = "The square (with a clip) connector at the end of an Ethernet cable. " +
                          "Standard format since 1980 : every Ethernet port accepts it.",
                WhyDiagHub = "Si le clip RJ-45 est cassé, le câble ne tient plus dans le port : " +
                             "bonne idée d'en racheter un.",
            },

            // ── Réseau ────────────────────────────────────────────────────────
            ["adresse ip"] = new GlossaryEntry
            {
                Term       = "Adresse IP",
                Category   = CatReseau,
                IsEssential = true, Priority = 40, Icon = "📡",
                Fr         = "Identifiant unique d'un appareil sur un réseau (ex : 192.168.1.42 " +
                             "chez toi, 82.13.45.78 sur Internet). Sans IP, pas d'Internet.",
                En         = "Unique identifier of a device on a network (e.g. 192.168.1.42 at home, " +
                             "82.13.45.78 on the Internet). No IP = no Internet.",
                WhyDiagHub = "Une IP « 169.254.x.x » signale que ton PC n'arrive pas à joindre la " +
                             "box : problème réseau local.",
            },
            ["adresse mac"] = new GlossaryEntry
            {
                Term    = "Adresse MAC",
                Category = CatReseau,
                Fr      = "Identifiant unique gravé dans une carte réseau (ex : A4:BB:6D:1E:33:5C). " +
                          "Permet à la box de reconnaître chaque appareil sur le réseau local.",
                En      = "Unique identifier burned into a network card (e.g. A4:BB:6D:1E:33:5C). " +
                          "Lets the router recognize each device on the local network.",
                WhyDiagHub = "Pour bloquer un voisin du Wi-Fi, filtrer son adresse MAC sur la box " +
                             "est plus efficace que changer le mot de passe.",
            },
            ["dns"] = new GlossaryEntry
            {
                Term       = "DNS",
                Category   = CatReseau,
                IsEssential = true, Priority = 40, Icon = "🔎",
                Fr         = "Domain Name System : annuaire qui traduit un nom (google.com) en " +
                             "adresse IP (142.250.179.142). Sans DNS, tu devrais taper les IP " +
                             "à la main.",
                En         = "Domain Name System : directory that translates a name (google.com) " +
                             "to an IP address (142.250.179.142). Without DNS, you'd type IPs by hand.",
                WhyDiagHub = "Si certains sites ne s'ouvrent pas alors que le Wi-Fi marche, c'est " +
                             "souvent un problème DNS : change pour 1.1.1.1 (Cloudflare) ou 8.8.8.8 " +
                             "(Google).",
            },
            ["dhcp"] = new GlossaryEntry
            {
                Term    = "DHCP",
                Category = CatReseau,
                Fr      = "Mécanisme qui distribue automatiquement une adresse IP à chaque " +
                          "appareil qui rejoint le réseau. Activé par défaut sur toutes les box.",
                En      = "Mechanism that automatically assigns an IP address to each device " +
                          "joining the network. Enabled by default on every router.",
                WhyDiagHub = "Si DHCP est désactivé et que tu n'as pas mis d'IP manuellement, ton " +
                             "PC ne se connecte pas : fréquent après un reset config.",
            },
            ["gateway"] = new GlossaryEntry
            {
                Term    = "Passerelle",
                Category = CatReseau,
                Fr      = "Adresse IP de l'appareil qui relie ton réseau local à Internet : " +
                          "typiquement ta box (ex : 192.168.1.1).",
                En      = "IP address of the device connecting your local network to the Internet : " +
                          "typically your router (e.g. 192.168.1.1).",
                WhyDiagHub = "Tu peux ouvrir l'interface de ta box en tapant l'adresse de la " +
                             "passerelle dans un navigateur.",
            },
            ["nat"] = new GlossaryEntry
            {
                Term    = "NAT",
                Category = CatReseau,
                Fr      = "Network Address Translation : la box masque les IP privées " +
                          "(192.168.x.x) de tes appareils derrière une seule IP publique vue " +
                          "d'Internet.",
                En      = "Network Address Translation : the router hides your devices' private " +
                          "IPs (192.168.x.x) behind a single public IP seen from the Internet.",
                WhyDiagHub = "Pour héberger un serveur de jeu accessible de l'extérieur, il faut " +
                             "ouvrir un port dans le NAT de la box.",
            },
            ["ping"] = new GlossaryEntry
            {
                Term    = "Ping",
                Category = CatReseau,
                Fr      = "Test basique de connectivité réseau : envoie un signal et mesure le " +
                          "temps de réponse. Sous 30 ms = bon. Au-delà de 100 ms = lag perceptible.",
                En      = "Basic network connectivity test : sends a signal and measures response " +
                          "time. Under 30 ms = good. Above 100 ms = noticeable lag.",
                WhyDiagHub = "Si un site rame, tester `ping google.com` te dit si c'est ta " +
                             "connexion ou le site qui pose problème.",
            },
            ["bande passante"] = new GlossaryEntry
            {
                Term    = "Bande passante",
                Category = CatReseau,
                Fr      = "Débit maximal d'une connexion réseau, mesuré en Mbps (méga-bits par " +
                          "seconde). Une fibre = 100-2000 Mbps, une 4G = 20-150 Mbps.",
                En      = "Maximum throughput of a network connection, measured in Mbps (megabits " +
                          "per second). Fiber = 100-2000 Mbps, 4G = 20-150 Mbps.",
                WhyDiagHub = "Pour du streaming 4K il te faut au moins 25 Mbps stables : vérifier " +
                             "sur speedtest.net.",
            },
        };

        /// <summary>
        /// Runs after the _store field initializer, so the dictionary is complete when this loop
        /// reads it. Copying each key into its entry lets an entry taken from All() be looked up
        /// again, and gives the exporter its "key" value. Key is the only property set after
        /// construction. Entries that omit Priority keep the default of 100 and sort after every
        /// entry given 10 to 50; entries without CareTips, Icon or WhyDiagHub keep null there.
        /// </summary>
        static GlossaryService()
        {
            // Each entry knows the dictionary key it is registered under.
            foreach (var pair in _store)
                pair.Value.Key = pair.Key;
        }

        /// <summary>Resolves a term by its dictionary key (case-insensitive, trimmed).</summary>
        public static GlossaryEntry Get(string termKey)
        {
            // Null or empty returns null at once. A whitespace-only key passes this check, trims
            // to an empty string and also ends with null, since no entry uses that key.
            if (string.IsNullOrEmpty(termKey)) return null;
            // Trimming and then ToLowerInvariant let " SSD " match "ssd" and "Écran" match
            // "écran", whatever the current culture. Inner spaces are kept, so "task  manager"
            // with two spaces does not match "task manager".
            var key = termKey.Trim().ToLowerInvariant();
            // TryGetValue avoids the KeyNotFoundException the indexer would throw. Unknown keys
            // give null, and so does a displayed Term that differs from its key, such as "Cycle de
            // charge" (key "cycle"); Has turns that null into false.
            return _store.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>True if the term exists in the glossary.</summary>
        public static bool Has(string termKey) => Get(termKey) != null;

        /// <summary>Snapshot of every term, sorted by Priority then alphabetically.</summary>
        public static IReadOnlyList<GlossaryEntry> All() =>
            _store.Values
                  .OrderBy(e => e.Priority)
                  .ThenBy(e => e.Term, StringComparer.CurrentCultureIgnoreCase)
                  .ToList();

        /// <summary>Distinct list of categories present in the glossary, alphabetical.</summary>
        public static IReadOnlyList<string> Categories() =>
            _store.Values
                  .Select(e => e.Category)
                  .Where(c => !string.IsNullOrEmpty(c))
                  .Distinct()
                  .OrderBy(c => c)
                  .ToList();
    }
}

/*
 * Runs a guided "optimize my PC" flow inside an overlay: a proposal screen, then three step
 * screens (cleaning, startup apps, Windows updates), then a summary screen. ShowOptimizeProposal
 * resets the shared counters (_optFreedBytes, _optStartupDisabled, _optUpdatesInstalled,
 * _optUpdatesReboot), and the button handlers on each step screen add to them. BuildBilanStep
 * reads them at the end. Steps are held as builder delegates in _optSteps and walked by
 * NextOptStep through _optStepIndex, so each screen is built only when it is reached. Update
 * search and install share one CancellationTokenSource; hiding the flow or starting new update
 * work cancels the earlier work, which then returns without touching the screen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        #region Optimisation guidee

        /// <summary>
        /// Applications de demarrage a proposer en desactivation sur l'ecran 2
        /// du flow : uniquement les entrees de registre reellement activees
        /// dont l'editeur (CompanyName lu dans les VersionInfo de l'executable)
        /// ne mentionne pas Microsoft, tries pour afficher les suspectes en
        /// premier, plafonnes a six.
        /// </summary>
        private List<OptStartupItem> ResolveStartupCandidates()
        {
            // This list is returned empty when the registry read throws, so the startup step then
            // shows its "nothing to lighten" text instead of an error.
            var result = new List<OptStartupItem>();
            List<StartupEntry> registry;
            // Any exception from the registry read, whatever its cause, ends the method with no
            // candidates.
            try { registry = StartupService.GetStartupRegistryOnly(); }
            catch { return result; }

            foreach (var entry in registry)
            {
                // Entries that are already off are skipped, because the row's only action is to
                // disable.
                if (!entry.IsEnabled) continue;
                // RunOnce values have no StartupApproved switch, so "Désactiver" could not reach
                // them; Windows deletes them after their one run.
                if (entry.Location.EndsWith("RunOnce", StringComparison.OrdinalIgnoreCase)) continue;
                // Both outputs come back as empty strings when the executable cannot be located or
                // read, and an empty publisher is never classed as Microsoft, so entries of
                // unknown origin are kept.
                string publisher, selfDesc;
                ResolveStartupMeta(entry.Command, out publisher, out selfDesc);
                // Microsoft se juge sur l'editeur REEL du fichier, pas sur le
                // nom affiche : libelle personnalise ou chemin traduit en
                // francais (ex: "Windows Defender notification icon")
                // masqueraient sinon des composants bien Microsoft.
                bool isMicrosoft = !string.IsNullOrEmpty(publisher) &&
                                   publisher.IndexOf("microsoft", StringComparison.OrdinalIgnoreCase) >= 0;
                // The match is a case-insensitive substring test on the publisher only, so
                // "Microsoft Corporation" is dropped while a third-party app whose display name
                // mentions Windows is kept.
                if (isMicrosoft) continue;
                // Suspicious is copied from the registry entry and later drives the warning badge,
                // the border colour and the sort order.
                result.Add(new OptStartupItem
                {
                    Name = entry.Name,
                    Publisher = publisher,
                    SelfDesc = selfDesc,
                    Suspicious = entry.IsSuspicious
                });
            }

            // The comparison is reversed (b against a), and true sorts above false for bool, so
            // suspicious items come first: [false, true, false] becomes [true, false, false].
            result.Sort((a, b) => b.Suspicious.CompareTo(a.Suspicious));
            // The cap is applied after the sort so suspicious entries survive it; with nine
            // candidates of which two are suspicious, both of those are kept plus four others.
            return result.Take(6).ToList();
        }

        /// <summary>
        /// Lit l'editeur et la description REELS d'une entree de demarrage
        /// depuis l'executable (CompanyName et FileDescription/ProductName),
        /// comme le fait l'onglet Demarrage. Retourne des chaines vides si
        /// le fichier est introuvable ou illisible.
        /// </summary>
        private static void ResolveStartupMeta(string command, out string publisher, out string selfDesc)
        {
            // Both out parameters are assigned before any early return, so every path, including
            // the catch, leaves them as empty strings rather than null.
            publisher = "";
            selfDesc = "";
            // A blank command gives an empty path here, which ends the method with both values
            // still empty.
            string exePath = ExtractExePath(command);
            if (string.IsNullOrEmpty(exePath)) return;
            try
            {
                // A missing file returns quietly; the row then shows the "Unknown publisher" text
                // and the hint falls back to a known or generic description.
                if (!File.Exists(exePath)) return;
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(exePath);
                // Version-info fields can be null, so each is coalesced to "" before trimming.
                publisher = (info.CompanyName ?? "").Trim();
                selfDesc = (info.FileDescription ?? "").Trim();
                // When FileDescription is blank, ProductName is used as the description instead.
                if (string.IsNullOrEmpty(selfDesc)) selfDesc = (info.ProductName ?? "").Trim();
            }
            catch { /* fichier en cours d'installation ou verrouille : non bloquant */ }
        }

        /// <summary>
        /// Extrait le chemin vers l'executable d'une ligne de commande de
        /// demarrage. Retire les guillemets entourant le chemin
        /// (ex: ""C:\Program Files\App\app.exe" /silent"). Sans guillemets,
        /// coupe au premier espace. Expanse les variables d'environnement
        /// (ex: %LOCALAPPDATA%), frequentes dans les seuls de
        /// demarrage utilisateur.
        /// </summary>
        private static string ExtractExePath(string command)
        {
            // Null, empty or whitespace-only commands yield "", which callers treat as "no
            // executable".
            if (string.IsNullOrWhiteSpace(command)) return "";
            command = command.Trim();
            string exePath;
            // Quoted form: the path is the text between the opening quote and the next quote, so
            // "\"C:\Program Files\App\app.exe\" /silent" yields C:\Program Files\App\app.exe.
            if (command.StartsWith("\""))
            {
                int endQuote = command.IndexOf('"', 1);
                // endQuote > 1 requires at least one character between the quotes; with no closing
                // quote (IndexOf gives -1) or an empty pair, the quotes are trimmed from the whole
                // command instead, so "\"C:\app.exe" gives C:\app.exe.
                exePath = endQuote > 1 ? command.Substring(1, endQuote - 1) : command.Trim('"');
            }
            else
            {
                // Unquoted form: the path ends at the first space, so "C:\Tools\tray.exe -min"
                // gives C:\Tools\tray.exe; because the command was trimmed, a found space is
                // always past index 0.
                int space = command.IndexOf(' ');
                exePath = space > 0 ? command.Substring(0, space) : command;
            }
            // Expands %VAR% references such as %LOCALAPPDATA%; variables that are not defined are
            // left as written, and if expansion throws the unexpanded path is returned.
            try { return Environment.ExpandEnvironmentVariables(exePath); }
            catch { return exePath; }
        }

        /// <summary>
        /// Ligne d'application de demarrage de l'ecran 2 : nom, editeur
        /// (a la place de la description) et bouton Desactiver qui passe en vert
        /// "Retire" sur le style des lignes de cleaner deja traitees.
        /// </summary>
        private Border BuildStartupCandidateRow(OptStartupItem item, bool fr)
        {
            // A star column for the text and an auto column for the button keep the button at its
            // natural width while long names are cut with an ellipsis.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The left stack holds the name line (name, help badge, optional warning) above the
            // publisher line.
            var left = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            var nameLine = new StackPanel { Orientation = Orientation.Horizontal };
            nameLine.Children.Add(new TextBlock
            {
                Text = item.Name,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 15,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(OptInk),
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            });
            // Point d'interrogation ("?") explicatif (tooltip sur la ligne) :
            // nom, editeur ET explication de ce que represente l'application.
            string startupHint = StartupAppHint(item.Name, item.Publisher, item.SelfDesc, fr);
            // The help badge carries the tooltip itself; a corner radius of 9 on a 17x17 border
            // makes it a circle.
            var qmark = new Border
            {
                Width = 17,
                Height = 17,
                CornerRadius = new CornerRadius(9),
                BorderBrush = new SolidColorBrush(Color.FromArgb(140, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                Background = new SolidColorBrush(Color.FromArgb(20, 34, 211, 238)),
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Cursor = Cursors.Help,
                ToolTip = ThemedTip(startupHint),
                Child = new TextBlock
                {
                    Text = "?",
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Color.FromArgb(220, 34, 211, 238)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            // Court delai fixe avant l'affichage de l'infobulle du point d'interrogation.
            ToolTipService.SetInitialShowDelay(qmark, 200);
            // The badge sits right after the name, on the same horizontal line.
            nameLine.Children.Add(qmark);
            // The warning text is added only for entries flagged suspicious by the registry scan.
            if (item.Suspicious)
            {
                nameLine.Children.Add(new TextBlock
                {
                    Text = fr ? "  ⚠ à surveiller" : "  ⚠ worth checking",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 12,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(OptAmber),
                    VerticalAlignment = VerticalAlignment.Center
                });
            }
            left.Children.Add(nameLine);
            // An empty publisher, which is what ResolveStartupMeta leaves when the file is
            // unreadable, is shown as "Unknown publisher".
            string pubText = string.IsNullOrEmpty(item.Publisher)
                ? (fr ? "Éditeur inconnu" : "Unknown publisher")
                : item.Publisher;
            // Kept in a variable because the click handler below rewrites this line with the
            // outcome of the disable attempt.
            var sub = new TextBlock
            {
                Text = pubText,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 12,
                Foreground = new SolidColorBrush(OptMuted),
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(0, 1, 0, 0)
            };
            left.Children.Add(sub);
            Grid.SetColumn(left, 0);
            grid.Children.Add(left);

            // No action is passed to FlowButton; the click is wired through MouseLeftButtonUp
            // below so the handler can reach the row's controls.
            var btn = FlowButton(fr ? "Désactiver" : "Disable", false, null);
            btn.Padding = new Thickness(16, 8, 16, 8);
            btn.MouseLeftButtonUp += (s, e) =>
            {
                // Marking the event handled stops it from bubbling to parent elements of the card.
                e.Handled = true;
                // IsHitTestVisible doubles as the "already done" flag: it is turned off after a
                // successful disable, so later clicks do nothing.
                if (!btn.IsHitTestVisible) return;
                string msg;
                bool ok;
                // false asks for the app to be disabled, looked up by its display name; an
                // exception is folded into the same failure path as a false return.
                try { ok = AutorunsService.TryToggleStartupApp(item.Name, false, out msg); }
                catch (Exception ex) { ok = false; msg = ex.Message; }
                if (ok)
                {
                    // This counter feeds the "Startup lightened" line of the summary screen.
                    _optStartupDisabled++;
                    // The label is reached through the button's Child, so it is updated only when
                    // that child is a TextBlock.
                    var btnLabel = btn.Child as TextBlock;
                    if (btnLabel != null)
                    {
                        btnLabel.Text = fr ? "Retiré ✓" : "Removed ✓";
                        btnLabel.Foreground = new SolidColorBrush(OptGreen);
                    }
                    // After this the button ignores clicks for the rest of the screen's life.
                    btn.IsHitTestVisible = false;
                    // These brushes are the same tint used for a finished cleaner row, so done
                    // actions look alike across steps.
                    btn.Background = new SolidColorBrush(Color.FromArgb(28, 52, 211, 153));
                    btn.BorderBrush = new SolidColorBrush(Color.FromArgb(150, 52, 211, 153));
                    // Drops whatever visual effect the button was built with, so the finished
                    // state looks flat.
                    btn.Effect = null;
                    btn.Cursor = Cursors.Arrow;
                    // The publisher line is replaced by the result, telling the user the change
                    // can be reversed.
                    sub.Text = fr ? "Désactivé · réactivable quand tu veux" : "Disabled · re-enable anytime";
                    sub.Foreground = new SolidColorBrush(OptGreen);
                }
                else
                {
                    // Every failure, whether a false return or an exception, shows the
                    // administrator-rights message; the button stays active so the user can try
                    // again.
                    sub.Text = fr ? "Nécessite les droits administrateur" : "Requires administrator rights";
                    sub.Foreground = new SolidColorBrush(OptAmber);
                }
            };
            // The button goes in the auto-width right column.
            Grid.SetColumn(btn, 1);
            grid.Children.Add(btn);

            // Suspicious rows get a different border colour; ordinary rows use the same border as
            // the cleaner rows.
            return new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(7, 14, 22)),
                BorderBrush = new SolidColorBrush(item.Suspicious
                    ? Color.FromArgb(90, 245, 158, 11)
                    : Color.FromArgb(46, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(16, 11, 12, 11),
                Margin = new Thickness(0, 0, 0, 8),
                Child = grid
            };
        }

        /// <summary>
        /// Infobulle stylisee aux couleurs de l'interface (cyan sur profond,
        /// police Inter), a la place du tooltip gris de Windows.
        /// </summary>
        private static ToolTip ThemedTip(string text)
        {
            // The text wraps at 300 pixels, so long hints form a narrow block instead of one wide
            // line.
            return new ToolTip
            {
                Background = new SolidColorBrush(Color.FromRgb(7, 14, 22)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(128, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(11, 9, 11, 9),
                Content = new TextBlock
                {
                    Text = text,
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 300,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 12,
                    Foreground = new SolidColorBrush(Color.FromRgb(197, 242, 251))
                }
            };
        }

        /// <summary>
        /// Information combinee pour l'infobulle d'une app de demarrage :
        /// ce qu'elle est (description connue par nom pour les plus
        /// courantes), son editeur reel, et le detail de ce que la
        /// desactiver change PRATIQUEMENT (rien de critique, l'app reste installee).
        /// </summary>
        private static string StartupAppHint(string name, string publisher, string selfDesc, bool fr)
        {
            // The name is lowercased with invariant rules because StartupKnownDesc matches
            // lowercase substrings; a null name becomes "" and simply matches nothing.
            string known = StartupKnownDesc((name ?? "").ToLowerInvariant(), fr);
            // A missing publisher is written out as "unknown" so the publisher line is never
            // blank.
            string pub = string.IsNullOrEmpty(publisher) ? (fr ? "inconnu" : "unknown") : publisher;
            // Description connue (utile pour les noms techniques) sinon la
            // description del'editeur lue dans l'executable.
            if (known == null && !string.IsNullOrEmpty(selfDesc)) known = selfDesc;
            // Order of choice: a description known from the name, then the description read from
            // the executable, then a generic sentence; "Spotify" therefore gets the built-in text
            // even when the file has its own description.
            string what = known ??
                (fr ? "Programme qui se lance tout seul au démarrage de Windows."
                    : "Program that starts automatically with Windows.");
            // The leading newline puts the publisher on its own line under the description, and
            // the double newline leaves a blank line before the explanation of what disabling
            // does.
            string why = fr
                ? "\nÉditeur : " + pub +
                  "\n\nLe désactiver = il ne se lance plus tout seul au démarrage. Le programme reste installé et fonctionnel : tu peux l'ouvrir quand tu veux, et la plupart se relancent d'eux-mêmes au moment où tu en as besoin. C'est réversible à tout moment."
                : "\nPublisher: " + pub +
                  "\n\nDisabling it = it just won't launch on its own at startup. The program stays installed and working: you can open it whenever you want, and most relaunch themselves when you actually need them. Reversible anytime.";
            // The result is the description followed by the publisher and explanation block, and
            // is used as the tooltip text.
            return what + why;
        }

        /// <summary>
        /// Expects a lowercased name, since Contains here is case-sensitive; the first matching
        /// test wins and null means "no known description", which makes the caller fall back.
        /// </summary>
        private static string StartupKnownDesc(string n, bool fr)
        {
            // Checks run in this order, so a name matching two keywords takes the earlier
            // description.
            if (n.Contains("spotify")) return fr ? "Lecteur de musique en streaming." : "Music streaming player.";
            if (n.Contains("discord")) return fr ? "Messagerie vocale et texte (communautés, jeux)." : "Voice & text chat.";
            if (n.Contains("steam")) return fr ? "Plateforme de jeux PC (bibliothèque, mises à jour)." : "PC games platform.";
            if (n.Contains("epic")) return fr ? "Lanceur de jeux Epic Games." : "Epic Games launcher.";
            if (n.Contains("onedrive")) return fr ? "Synchronisation de fichiers dans le cloud Microsoft." : "Microsoft cloud file sync.";
            if (n.Contains("dropbox")) return fr ? "Synchronisation de fichiers dans le cloud." : "Cloud file sync.";
            // Both words are required, so a name that only contains "drive" does not get the
            // Google Drive text.
            if (n.Contains("google") && n.Contains("drive")) return fr ? "Synchronisation de fichiers Google Drive." : "Google Drive file sync.";
            if (n.Contains("teams")) return fr ? "Visioconférence et messagerie Microsoft Teams." : "Microsoft Teams.";
            if (n.Contains("skype")) return fr ? "Appels et messagerie Skype." : "Skype calls & chat.";
            if (n.Contains("zoom")) return fr ? "Visioconférence Zoom." : "Zoom video meetings.";
            if (n.Contains("adobe") || n.Contains("acrobat")) return fr ? "Outils et mises à jour Adobe." : "Adobe tools & updates.";
            if (n.Contains("itunes")) return fr ? "Médiathèque et services Apple." : "Apple media & services.";
            if (n.Contains("nvidia") || n.Contains("geforce")) return fr ? "Pilotes et appli carte graphique NVIDIA." : "NVIDIA graphics app.";
            // Names containing "ramd" are excluded from the "amd" test, so "ramdisk" is not
            // described as an AMD graphics app while "AMD Software" still is.
            if (n.Contains("radeon") || (n.Contains("amd") && !n.Contains("ramd"))) return fr ? "Pilotes et appli carte graphique AMD." : "AMD graphics app.";
            if (n.Contains("razer")) return fr ? "Logiciel pour périphériques Razer (souris, clavier)." : "Razer peripherals software.";
            // The "logi " test needs a trailing space, so it matches "logi options" but not words
            // such as "login".
            if (n.Contains("logitech") || n.Contains("lghub") || n.Contains("logi ")) return fr ? "Logiciel pour périphériques Logitech." : "Logitech peripherals software.";
            if (n.Contains("corsair") || n.Contains("icue")) return fr ? "Logiciel périphériques Corsair (iCUE)." : "Corsair iCUE software.";
            if (n.Contains("ccleaner")) return fr ? "Outil de nettoyage système." : "System cleanup tool.";
            if (n.Contains("java")) return fr ? "Environnement Java (mises à jour)." : "Java runtime (updates).";
            if (n.Contains("cortana")) return fr ? "Assistant vocal de Windows." : "Windows voice assistant.";
            if (n.Contains("realtek")) return fr ? "Pilote audio Realtek." : "Realtek audio driver.";
            // No keyword matched: the caller then uses the executable's own description or the
            // generic sentence.
            return null;
        }

        // Bouton "Optimiser mon PC" sous la sphere : meme entree que le menu.
        private void BtnOptimizePc_Click(object sender, RoutedEventArgs e)
        {
            // The plan must be built first because the proposal screen reads _planHasProblems and
            // _planProblemCount from it.
            BuildHealthActionPlan();
            ShowOptimizeProposal();
        }

        /// <summary>
        /// Le bouton n'est propose qu'en affichage Simple, une fois le scan termine
        /// (meme regle que l'entree du menu).
        /// </summary>
        internal void UpdateOptimizeButtonVisibility()
        {
            // Returns quietly when the named button element is null.
            if (BtnOptimizePc == null) return;
            // Shown only when both conditions hold: Simple view mode and a finished scan.
            BtnOptimizePc.Visibility = _viewMode == "simple" && _scanComplete ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Apres un scan : propose le flux une seule fois (valeur HKCU\Software\DiagHub),
        /// en affichage Simple. Le drapeau est pose avant l'affichage, comme pour le tuto
        /// des outils avances ; une lecture en echec compte comme "pas encore vu".
        /// </summary>
        private void MaybeShowOptimizeProposal()
        {
            // The in-memory flag is checked first, so once the proposal has been shown in this
            // session no registry access happens again.
            if (_optimizeProposalShown || _viewMode != "simple" || !_scanComplete) return;
            try
            {
                // Any value under the name, whatever its content, means the proposal was already
                // offered in an earlier session; a failed read falls through and counts as "not
                // yet seen".
                using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(OptimizeRegistryKey))
                    if (k?.GetValue(OptimizeRegistryName) != null) return;
            }
            catch { }
            try
            {
                // The flag is written before the flow is shown; a failed write is ignored, so the
                // proposal still appears now and may appear again in a later session.
                using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(OptimizeRegistryKey))
                    k?.SetValue(OptimizeRegistryName, "1");
            }
            catch { }
            // Same two calls as the manual button, so the automatic and manual entries open an
            // identical flow.
            BuildHealthActionPlan();
            ShowOptimizeProposal();
        }

        /// <summary>
        /// Ouvre le flux sur l'ecran de proposition. Chaque ouverture repart d'un
        /// bilan vide ; l'index -1 place la proposition avant l'etape 1.
        /// </summary>
        internal void ShowOptimizeProposal()
        {
            // The overlay and its card are created once, on first use, and reused by every later
            // opening; CreateGuideOverlay hands back the card through its out parameter.
            if (_optimizeOverlay == null) _optimizeOverlay = CreateGuideOverlay(out _optimizeCard);
            // Setting the flag here means opening the flow by hand also stops the automatic
            // proposal for the rest of the session.
            _optimizeProposalShown = true;
            // All four summary values start from zero on each opening, so the summary only counts
            // what was done in this run of the flow.
            _optFreedBytes = 0;
            _optStartupDisabled = 0;
            _optUpdatesInstalled = 0;
            _optUpdatesReboot = false;
            // Step order is space, then startup, then updates; storing builders rather than built
            // screens means each step reads fresh data when it is reached.
            _optSteps = new Func<UIElement>[] { BuildSpaceStep, BuildStartupStep, BuildUpdatesStep };
            // -1 puts the proposal before the first step, so the first NextOptStep call lands on
            // index 0.
            _optStepIndex = -1;
            _optimizeCard.Child = BuildOptimizeProposal();
            // The card's new content is revealed through the shared guide-card routine.
            RevealGuideCard(_optimizeOverlay, _optimizeCard);
        }

        // Etape suivante, puis le bilan apres la derniere.
        private void NextOptStep()
        {
            // From the proposal the index goes 0 (space), 1 (startup), 2 (updates), then 3, which
            // equals _optSteps.Length and shows the summary.
            _optStepIndex++;
            // The step builder is called here, at display time; the summary footer calls
            // HideOptimizeFlow instead of NextOptStep, so the index does not go past the summary
            // through its buttons.
            _optimizeCard.Child = _optStepIndex < _optSteps.Length ? _optSteps[_optStepIndex]() : BuildBilanStep();
            // Each screen change goes through the same reveal call as the first opening.
            RevealGuideCard(_optimizeOverlay, _optimizeCard);
        }

        private void HideOptimizeFlow()
        {
            // Update work is cancelled before hiding, so any pending search or install returns
            // without writing to screens that are no longer visible.
            CancelUpdateSearch();
            // The overlay is only collapsed, not removed, so ShowOptimizeProposal can reuse it.
            if (_optimizeOverlay != null) _optimizeOverlay.Visibility = Visibility.Collapsed;
        }

        // Abandonne la recherche ou l'installation en cours : son resultat n'est plus affiche.
        private void CancelUpdateSearch()
        {
            // Exceptions from Cancel are swallowed so that hiding the flow cannot fail here.
            try { _optUpdateCts?.Cancel(); } catch { }
            // Clearing the field means a later cancel does nothing until new update work creates
            // another source.
            _optUpdateCts = null;
        }

        private UIElement BuildOptimizeProposal()
        {
            // Any language value other than "fr" gives the English texts.
            bool fr = _lang == "fr";
            var col = new StackPanel { Margin = new Thickness(36, 2, 36, 0) };
            col.Children.Add(FlowMascot());
            col.Children.Add(FlowKicker(fr ? "OPTIMISATION GUIDÉE" : "GUIDED OPTIMIZATION"));
            col.Children.Add(FlowBigTitle(fr ? "On donne un coup de frais à ton PC ?" : "Shall we freshen up your PC?"));
            // _planProblemCount vient de BuildHealthActionPlan, appele juste avant.
            col.Children.Add(FlowSoftText(_planHasProblems
                ? (fr ? "L'analyse a relevé " + _planProblemCount + (_planProblemCount > 1 ? " points à surveiller." : " point à surveiller.")
                      : "The scan flagged " + _planProblemCount + (_planProblemCount > 1 ? " points to watch." : " point to watch."))
                : (fr ? "L'analyse n'a rien relevé d'inquiétant." : "The scan found nothing worrying.")));
            col.Children.Add(FlowSoftText(fr
                ? "En trois étapes simples, on libère de l'espace, on allège le démarrage et on vérifie les mises à jour. Tu valides chaque geste : rien ne se fait sans toi."
                : "In three simple steps, we free up space, lighten startup and check for updates. You approve every move: nothing happens without you."));
            // The primary footer button starts step 1; "Later" closes the overlay without changing
            // anything.
            return BuildFlowShell(BuildFlowTopBar(null), col,
                BuildFlowFooter(fr ? "C'est parti  →" : "Let's go  →", NextOptStep, fr ? "Plus tard" : "Later", HideOptimizeFlow));
        }

        /// <summary>
        /// Ecran 1 du flux : jauge du disque systeme, puis les lignes de nettoyage
        /// (fichiers temporaires, corbeille). L'espace libere alimente le bilan.
        /// </summary>
        private UIElement BuildSpaceStep()
        {
            bool fr = _lang == "fr";
            var col = new StackPanel { Margin = new Thickness(36, 2, 36, 0) };
            // Each step screen opens with the step progress indicator, which the proposal and
            // summary screens do not have.
            col.Children.Add(BuildStepProgress());
            col.Children.Add(FlowMascot());
            col.Children.Add(FlowKicker(fr ? "ÉTAPE 1 · ESPACE" : "STEP 1 · SPACE"));
            col.Children.Add(FlowBigTitle(fr ? "On fait de la place" : "Let's make some room"));
            col.Children.Add(FlowSoftText(fr
                ? "Les fichiers temporaires et la corbeille prennent de la place pour rien. Tes documents, photos et programmes ne sont pas touchés."
                : "Temporary files and the recycle bin take up space for nothing. Your documents, photos and programs are left alone."));
            // The drive usage is read when the screen is built, i.e. each time the user reaches
            // this step.
            var (usedPct, freeGb, totalGb) = DiskService.GetSystemDriveUsage();
            // -1 : disque systeme illisible, la jauge est omise.
            if (usedPct >= 0)
            {
                // A missing system-info object or an unknown SSD flag is treated as "not SSD".
                bool ssd = _sysInfo?.HasSsd == true;
                // The disk state passed to the gauge is computed from the used percentage and the
                // SSD flag.
                col.Children.Add(BuildDiskBar(usedPct, freeGb, totalGb, ComputeDiskState(usedPct, ssd), ssd, fr));
            }
            // Each cleaner is passed as a Func<long> returning the bytes it freed, which the row
            // adds to the summary total.
            col.Children.Add(BuildCleanerRow(fr ? "Fichiers temporaires" : "Temporary files",
                fr ? "Plus de 7 jours" : "Older than 7 days", fr ? "Nettoyer" : "Clean", CleanupService.CleanTempFiles, fr));
            col.Children.Add(BuildCleanerRow(fr ? "Corbeille" : "Recycle bin",
                fr ? "Vidée définitivement" : "Emptied for good", fr ? "Vider" : "Empty", CleanupService.EmptyRecycleBin, fr));
            // "Skip" and "Continue" both just advance; skipping undoes nothing and does not touch
            // the counters.
            return BuildFlowShell(BuildFlowTopBar(null), col,
                BuildFlowFooter(fr ? "Continuer  →" : "Continue  →", NextOptStep, fr ? "Passer" : "Skip", NextOptStep));
        }

        /// <summary>
        /// Ligne de nettoyage : libelle, detail et bouton qui lance le nettoyage hors
        /// du fil UI puis passe au vert comme une app de demarrage retiree.
        /// </summary>
        private Border BuildCleanerRow(string label, string detail, string action, Func<long> clean, bool fr)
        {
            // Same two-column layout as the startup rows: stretchy text on the left, auto-width
            // button on the right.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var left = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            left.Children.Add(new TextBlock
            {
                Text = label,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 15,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(OptInk)
            });
            // Kept in a variable so the click handler can replace the detail with the amount
            // freed.
            var sub = new TextBlock
            {
                Text = detail,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 12,
                Foreground = new SolidColorBrush(OptMuted),
                Margin = new Thickness(0, 1, 0, 0)
            };
            left.Children.Add(sub);
            // No column is set on the left stack, so it sits in column 0 by default.
            grid.Children.Add(left);

            // No action is passed; the click is wired below so it can await the cleaning.
            var btn = FlowButton(action, false, null);
            btn.Padding = new Thickness(16, 8, 16, 8);
            // The handler is async so the window stays responsive while the cleaning runs.
            btn.MouseLeftButtonUp += async (s, e) =>
            {
                e.Handled = true;
                // The button is disabled before the await, so clicks during cleaning, and any
                // after it, are ignored.
                if (!btn.IsHitTestVisible) return;
                btn.IsHitTestVisible = false;
                long freed = 0;
                // Task.Run runs the cleaner on the thread pool; the await resumes on the UI
                // thread, so the control updates below run on the thread that owns them.
                try { freed = await Task.Run(clean); }
                catch { /* nettoyage partiel : ce qui a ete libere est perdu pour le bilan */ }
                // If the cleaner threw, freed is still 0 and nothing is added; the row still turns
                // green because the gesture was carried out.
                _optFreedBytes += freed;
                if (btn.Child is TextBlock t)
                {
                    t.Text = fr ? "Fait ✓" : "Done ✓";
                    t.Foreground = new SolidColorBrush(OptGreen);
                }
                btn.Background = new SolidColorBrush(Color.FromArgb(28, 52, 211, 153));
                btn.BorderBrush = new SolidColorBrush(Color.FromArgb(150, 52, 211, 153));
                btn.Cursor = Cursors.Arrow;
                // La corbeille n'est pas mesuree (0 octet) : seul le geste est confirme.
                if (freed > 0) sub.Text = StorageScanner.FormatBytes(freed) + (fr ? " libérés" : " freed");
                // When nothing was measured, the detail text stays as it was and only its colour
                // turns green.
                sub.Foreground = new SolidColorBrush(OptGreen);
            };
            Grid.SetColumn(btn, 1);
            grid.Children.Add(btn);

            return new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(7, 14, 22)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(46, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(16, 11, 12, 11),
                Margin = new Thickness(0, 0, 0, 8),
                Child = grid
            };
        }

        /// <summary>
        /// Ecran 2 du flux : les applications de demarrage a proposer
        /// (ResolveStartupCandidates), chacune avec son bouton Desactiver.
        /// </summary>
        private UIElement BuildStartupStep()
        {
            bool fr = _lang == "fr";
            // Candidates are resolved when this screen is built, so they reflect the registry at
            // the moment the user reaches step 2.
            var candidates = ResolveStartupCandidates();
            var col = new StackPanel { Margin = new Thickness(36, 2, 36, 0) };
            col.Children.Add(BuildStepProgress());
            col.Children.Add(FlowMascot());
            col.Children.Add(FlowKicker(fr ? "ÉTAPE 2 · DÉMARRAGE" : "STEP 2 · STARTUP"));
            col.Children.Add(FlowBigTitle(fr ? "On allège le démarrage" : "Let's lighten startup"));
            // The intro text depends on whether any candidate survived the filters and the cap of
            // six.
            col.Children.Add(FlowSoftText(candidates.Count > 0
                ? (fr ? "Ces programmes se lancent tout seuls avec Windows et le ralentissent. Retire ceux dont tu n'as pas besoin dès l'allumage : c'est réversible."
                      : "These programs start on their own with Windows and slow it down. Remove the ones you don't need right at boot: it's reversible.")
                : (fr ? "Aucun programme superflu ne se lance au démarrage. Rien à alléger ici !"
                      : "No unneeded program starts with Windows. Nothing to lighten here!")));
            var list = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
            // One row per candidate, in the order ResolveStartupCandidates returned them
            // (suspicious first).
            foreach (var item in candidates) list.Children.Add(BuildStartupCandidateRow(item, fr));
            col.Children.Add(list);
            return BuildFlowShell(BuildFlowTopBar(null), col,
                BuildFlowFooter(fr ? "Continuer  →" : "Continue  →", NextOptStep, fr ? "Passer" : "Skip", NextOptStep));
        }

        private UIElement BuildUpdatesStep()
        {
            bool fr = _lang == "fr";
            WindowsUpdateSummary summary;
            // When the summary read throws, a default summary is used, and the branches below then
            // follow that object's default values.
            try { summary = WindowsUpdateService.GetSummary(); }
            catch { summary = new WindowsUpdateSummary(); }

            var col = new StackPanel { Margin = new Thickness(36, 2, 36, 0) };
            col.Children.Add(BuildStepProgress());
            col.Children.Add(FlowMascot());
            col.Children.Add(FlowKicker(fr ? "ÉTAPE 3 · MISES À JOUR" : "STEP 3 · UPDATES"));
            col.Children.Add(FlowBigTitle(fr ? "On vérifie les mises à jour" : "Let's check for updates"));
            col.Children.Add(FlowSoftText(fr
                ? "Les mises à jour Windows corrigent les failles de sécurité et les bugs. Les garder à jour, c'est la meilleure protection, et c'est gratuit."
                : "Windows updates fix security holes and bugs. Keeping them current is the best protection, and it's free."));

            // Zone dynamique pour la recherche/installation.
            var dynZone = new StackPanel { Margin = new Thickness(0, 4, 0, 0) };
            // WSUS management is checked before service availability, so a managed PC always gets
            // the "handled by your organization" text and no button.
            if (summary.IsWsusManaged)
            {
                // Geree par l'organisation (WSUS) : on n'y touche pas.
                dynZone.Children.Add(FlowSoftText(fr
                    ? "Ton PC reçoit ses mises à jour via ton organisation (entreprise/école). Je n'y touche pas, c'est géré pour toi."
                    : "Your PC gets its updates through your organization. I won't touch it, it's managed for you."));
            }
            else if (!summary.ServiceAvailable)
            {
                // Service absent ou stoppe : pas de bouton, on explique.
                dynZone.Children.Add(FlowSoftText(fr
                    ? "Le service Windows Update n'est pas disponible en ce moment. Tu pourras vérifier plus tard dans les Paramètres Windows."
                    : "Windows Update service isn't available right now. You can check later in Windows Settings."));
            }
            else
            {
                // A negative value means the last check date is unknown, and the line is left out;
                // 0 and 1 use the singular, so 0 reads "0 day ago".
                if (summary.DaysSinceLastCheck >= 0)
                {
                    dynZone.Children.Add(FlowSoftText(fr
                        ? "Dernière vérification il y a " + summary.DaysSinceLastCheck + (summary.DaysSinceLastCheck > 1 ? " jours." : " jour.")
                        : "Last checked " + summary.DaysSinceLastCheck + (summary.DaysSinceLastCheck > 1 ? " days ago." : " day ago.")));
                }

                // The search button lives inside dynZone so the search can remove it and put its
                // results in the same place.
                var searchBtn = FlowButton(fr ? "Rechercher les mises à jour" : "Check for updates", true, null);
                searchBtn.Margin = new Thickness(0, 12, 0, 0);
                searchBtn.MouseLeftButtonUp += async (s, e) =>
                {
                    e.Handled = true;
                    // The hit-test flag is turned off at the start of RunUpdateSearch, so a second
                    // click while searching is ignored.
                    if (!searchBtn.IsHitTestVisible) return;
                    await RunUpdateSearch(searchBtn, dynZone, fr);
                };
                dynZone.Children.Add(searchBtn);
            }

            col.Children.Add(dynZone);
            return BuildFlowShell(BuildFlowTopBar(null), col,
                BuildFlowFooter(fr ? "Continuer  →" : "Continue  →", NextOptStep, fr ? "Passer" : "Skip", NextOptStep));
        }

        /// <summary>Recherche les mises a jour puis affiche le resultat et le bouton d'installation.</summary>
        private async Task RunUpdateSearch(Border searchBtn, StackPanel dynZone, bool fr)
        {
            // Disabled before anything else so the search cannot start twice.
            searchBtn.IsHitTestVisible = false;
            if (searchBtn.Child is TextBlock sb) sb.Text = fr ? "Recherche en cours…" : "Searching…";

            // This status line is added under the button and receives both the progress messages
            // and the final result.
            var status = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(OptMuted),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 10, 0, 0),
                TextWrapping = TextWrapping.Wrap
            };
            // It stays in dynZone after the search button is removed, holding the result text.
            dynZone.Children.Add(status);

            // Cancels any earlier search or install before a new source is created, so stale work
            // returns silently.
            CancelUpdateSearch();
            _optUpdateCts = new CancellationTokenSource();
            // The token is captured locally, so the check after the await refers to this search
            // even if the field is replaced later.
            var ct = _optUpdateCts.Token;
            // Progress<T> posts its callback to the thread that created it, here the UI thread, so
            // the status text can be set directly.
            var p = new Progress<string>(msg => { status.Text = msg; });

            WindowsUpdateDetails details = null;
            // A thrown exception leaves details null, which is shown as the "slow to respond"
            // message.
            try { details = await WindowsUpdateService.GetUpdateDetailsAsync(p, ct, 35); }
            catch { /* erreur COM : on traite comme service indisponible */ }
            // Once cancelled (flow hidden or newer update work started) the method leaves at once;
            // the search button stays disabled and no result is shown.
            if (ct.IsCancellationRequested) return;

            // Retire le bouton rechercher.
            dynZone.Children.Remove(searchBtn);

            // Treated as no answer when there is no result, a timeout, or a failure reason with
            // nothing found; a failure reason with, say, 2 updates found still goes on to list
            // them.
            if (details == null || details.TimedOut ||
                (!string.IsNullOrEmpty(details.FailureReason) && details.TotalCount == 0))
            {
                status.Text = fr
                    ? "Windows Update met du temps à répondre. Pas grave, tu pourras réessayer plus tard depuis les Paramètres."
                    : "Windows Update is slow to respond. No worries, you can retry later from Settings.";
                status.Foreground = new SolidColorBrush(OptSoft);
                return;
            }

            // A clean, successful search with zero updates is reported as up to date.
            if (details.TotalCount == 0)
            {
                status.Text = fr ? "✓  Tout est à jour. Rien à installer." : "✓  Everything's up to date. Nothing to install.";
                status.Foreground = new SolidColorBrush(OptGreen);
                return;
            }

            // The French text adds a security note when SecurityCount is above zero; the English
            // text gives only the count.
            status.Text = fr
                ? details.TotalCount + (details.TotalCount > 1 ? " mises à jour disponibles" : " mise à jour disponible") +
                  (details.SecurityCount > 0 ? (fr ? " · dont sécurité" : "") : "")
                : details.TotalCount + (details.TotalCount > 1 ? " updates available" : " update available");
            status.Foreground = new SolidColorBrush(OptInk);
            status.FontWeight = FontWeights.SemiBold;

            // The install button is created only after a search that found at least one update.
            var installBtn = FlowButton(fr ? "Installer maintenant" : "Install now", true, null);
            installBtn.Margin = new Thickness(0, 12, 0, 0);
            installBtn.MouseLeftButtonUp += async (s2, e2) =>
            {
                e2.Handled = true;
                // RunUpdateInstall disables the button first, so clicks during installation are
                // ignored.
                if (!installBtn.IsHitTestVisible) return;
                await RunUpdateInstall(installBtn, dynZone, fr);
            };
            dynZone.Children.Add(installBtn);
        }

        /// <summary>Installe les mises a jour, barre de progression, puis bilan.</summary>
        private async Task RunUpdateInstall(Border installBtn, StackPanel dynZone, bool fr)
        {
            // Disabled immediately so the install cannot start twice.
            installBtn.IsHitTestVisible = false;
            if (installBtn.Child is TextBlock ib) ib.Text = fr ? "Installation…" : "Installing…";

            var bar = BuildProgressBar();
            // Relies on BuildProgressBar returning a Border whose child is a Grid with the fill
            // bar at index 1; the casts throw if that layout is different.
            var fill = (Border)((Grid)bar.Child).Children[1];
            dynZone.Children.Add(bar);

            var stat = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(OptMuted),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 8, 0, 0),
                TextWrapping = TextWrapping.Wrap
            };
            dynZone.Children.Add(stat);

            // Same cancel-then-replace sequence as the search, so a pending search or earlier
            // install stops updating the screen.
            CancelUpdateSearch();
            _optUpdateCts = new CancellationTokenSource();
            var ct = _optUpdateCts.Token;
            // Each report carries a label and a percentage, which drive the status text and the
            // bar width.
            var p = new Progress<(string Label, int Pct)>(t =>
            {
                stat.Text = t.Label;
                // The percentage is clamped to 0 to 100 and scaled to the track width: 45 gives
                // 0.45 of ProgressTrackWidth, 130 gives the full width and -5 gives zero.
                double w = Math.Max(0, Math.Min(100, t.Pct)) / 100.0 * ProgressTrackWidth;
                fill.Width = w;
            });

            UpdateInstallResult res = null;
            try { res = await WindowsUpdateService.InstallUpdatesAsync(p, ct, null); }
            catch { /* erreur COM */ }
            // After cancellation the method returns without removing the bar or showing a result.
            if (ct.IsCancellationRequested) return;

            // The button and the bar are removed; only the status line stays, with the outcome.
            dynZone.Children.Remove(installBtn);
            dynZone.Children.Remove(bar);

            // On success the installed count is added to the summary total, and the reboot flag,
            // once set, stays set until the flow is opened again.
            if (res != null && res.Success)
            {
                _optUpdatesInstalled += res.InstalledCount;
                if (res.RebootRequired) _optUpdatesReboot = true;
                stat.Text = "✓  " + (fr
                    ? res.InstalledCount + (res.InstalledCount > 1 ? " mises à jour installées." : " mise à jour installée.") +
                      (res.RebootRequired ? " Un redémarrage finira l'installation." : "")
                    : res.InstalledCount + (res.InstalledCount > 1 ? " updates installed." : " update installed.") +
                      (res.RebootRequired ? " A restart will finish up." : ""));
                stat.Foreground = new SolidColorBrush(OptGreen);
                stat.FontWeight = FontWeights.Medium;
            }
            else if (res != null && res.NotElevated)
            {
                // A result flagged as not elevated gets a specific message pointing to running as
                // administrator or using Windows Settings.
                stat.Text = fr
                    ? "Pour installer les mises à jour, DiagHub doit être lancé en administrateur. Tu peux aussi le faire depuis les Paramètres Windows."
                    : "To install updates, DiagHub needs to run as administrator. You can also do it from Windows Settings.";
                stat.Foreground = new SolidColorBrush(OptAmber);
            }
            else
            {
                // Any other outcome, including a null result after an exception, gets the generic
                // retry message.
                stat.Text = fr
                    ? "L'installation n'a pas pu se terminer. Tu pourras réessayer depuis les Paramètres Windows."
                    : "The install couldn't complete. You can retry from Windows Settings.";
                stat.Foreground = new SolidColorBrush(OptSoft);
            }
        }

        /// <summary>
        /// Ecran de fin du flux : Bilan. Recapitule ce qui a ete fait en
        /// gestes humains (espace, demarrage, mises a jour) et invite vers les
        /// outils avances uniquement si l'utilisateur le souhaite.
        /// </summary>
        private UIElement BuildBilanStep()
        {
            bool fr = _lang == "fr";
            // Only the three counters count as "something done"; emptying the recycle bin adds 0
            // bytes, so emptying it alone leaves this false.
            bool didSomething = _optFreedBytes > 0 || _optStartupDisabled > 0 || _optUpdatesInstalled > 0;

            var col = new StackPanel { Margin = new Thickness(36, 2, 36, 0) };
            col.Children.Add(FlowMascot());

            // The title and body change with didSomething, so a run where every step was skipped
            // ends on the "good shape" wording.
            col.Children.Add(FlowBigTitle(didSomething
                ? (fr ? "Voilà, c'est plus léger !" : "There you go, lighter already!")
                : (fr ? "Ton PC est en forme" : "Your PC is in good shape")));

            if (didSomething)
            {
                col.Children.Add(FlowSoftText(fr
                    ? "Quelques gestes simples, et ton PC respire mieux. Voici ce qu'on a fait ensemble :"
                    : "A few simple moves, and your PC breathes easier. Here's what we did together:"));
                var list = new StackPanel { Margin = new Thickness(0, 8, 0, 4) };
                // Each summary line appears only when its counter is above zero.
                if (_optFreedBytes > 0)
                    list.Children.Add(BuildBilanLine(
                        fr ? "Espace récupéré" : "Space freed",
                        StorageScanner.FormatBytes(_optFreedBytes)));
                // Plural only above one, so a single disabled app reads "1 program removed".
                if (_optStartupDisabled > 0)
                    list.Children.Add(BuildBilanLine(
                        fr ? "Démarrage allégé" : "Startup lightened",
                        _optStartupDisabled + (fr
                            ? (_optStartupDisabled > 1 ? " programmes retirés" : " programme retiré")
                            : (_optStartupDisabled > 1 ? " programs removed" : " program removed"))));
                if (_optUpdatesInstalled > 0)
                    list.Children.Add(BuildBilanLine(
                        fr ? "Mises à jour" : "Updates",
                        _optUpdatesInstalled + (fr
                            ? (_optUpdatesInstalled > 1 ? " installées" : " installée")
                            : (_optUpdatesInstalled > 1 ? " installed" : " installed"))));
                col.Children.Add(list);
                // The restart reminder is added only inside this branch, after the list.
                if (_optUpdatesReboot)
                    col.Children.Add(FlowSoftText(fr
                        ? "Pense à redémarrer ton PC quand tu peux : ça finira d'installer les mises à jour."
                        : "Remember to restart your PC when you can: it'll finish installing the updates."));
            }
            else
            {
                col.Children.Add(FlowSoftText(fr
                    ? "On a fait le tour, et il n'y avait rien à corriger : espace, démarrage, mises à jour, tout est déjà au point. C'est plutôt une bonne nouvelle !"
                    : "We went through it all, and there was nothing to fix: space, startup, updates, all already in order. That's good news!"));
            }

            // Incitation vers les outils avances : bouton secondaire
            // (invitation, pas une action obligatoire).
            var toolsBtn = FlowButton(
                fr ? "Découvrir les outils avancés  →" : "Discover the advanced tools  →",
                false,
                () => { HideOptimizeFlow(); ShowAdvancedTools(null, false); ShowAdvToolsTuto(); });
            // The tools button hides the flow before opening the advanced tools and their
            // tutorial, so the overlay does not cover them.
            toolsBtn.Margin = new Thickness(0, 16, 0, 0);
            col.Children.Add(toolsBtn);

            // Le bilan reste un ecran a part entiere (pas d'etape dans la piste).
            return BuildFlowShell(BuildFlowTopBar(null), col,
                BuildFlowFooter(fr ? "Terminer" : "Done", HideOptimizeFlow, null, null));
        }

        #endregion
    }
}

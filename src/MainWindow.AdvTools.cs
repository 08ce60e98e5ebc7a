/*
 * Builds the advanced-tools area of the main window. It shows a grid of tool cards in a list view
 * and switches to a detail view that hosts one tool's content, built from its key. Shared styling
 * helpers (section headers, card frames, severity colors, the error panel) are used across the
 * tools. It also adds recommended-action buttons that open a tool only when clicked, and a
 * two-step tutorial overlay. Opening a tool or returning to the list always stops the previous
 * tool's timer and cancellation source first, and `_currentAdvTab` tracks which tool is shown. The
 * tutorial overlay is created once and reused, and whether it has been seen is stored as a value
 * under the current user's registry hive.
 */
using System;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DiagHubv2.Services;
using Microsoft.Win32;

namespace DiagHubv2;

public partial class MainWindow : Window
{
    /// <summary>
    /// Builds one clickable tile for the list view; clicking it calls ShowAdvTool with the same
    /// key. The side flags compare the key against AdvTabs entries 0 to 5, so AdvTabs must hold at
    /// least six entries or the indexer throws.
    /// </summary>
    private System.Windows.Controls.Border BuildToolCard(string key, string icon, string label, string description)
    {
        // Even indexes count as the left column and odd indexes as the right. For example, the key
        // at index 0 gets margin (0,0,8,12), the key at index 1 gets (8,0,0,12), and a key beyond
        // index 5 gets 8 on both sides.
        bool leftSide = key == AdvTabs[0].Key || key == AdvTabs[2].Key || key == AdvTabs[4].Key;
        bool rightSide = key == AdvTabs[1].Key || key == AdvTabs[3].Key || key == AdvTabs[5].Key;

        var card = new System.Windows.Controls.Border
        {
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x14, 0x22, 0xd3, 0xee)),
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x50, 0x22, 0xd3, 0xee)),
            BorderThickness = new System.Windows.Thickness(1),
            CornerRadius = new System.Windows.CornerRadius(6),
            Padding = new System.Windows.Thickness(18, 16, 18, 16),
            // Gap between cards : uniquement à l'intérieur de la colonne, pour
            // que les extrémités horizontales de la grille restent alignées.
            Margin = new System.Windows.Thickness(leftSide ? 0 : 8, 0, rightSide ? 0 : 8, 12),
            Cursor = System.Windows.Input.Cursors.Hand
        };

        var stack = new System.Windows.Controls.StackPanel();

        var header = new System.Windows.Controls.StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            Margin = new System.Windows.Thickness(0, 0, 0, 6)
        };
        header.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = icon,
            FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
            FontSize = 18,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0xd3, 0xee)),
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new System.Windows.Thickness(0, 0, 12, 0)
        });
        header.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = label,
            FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 15,
            FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xf0, 0xfc, 0xff)),
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        });

        stack.Children.Add(header);
        // The description element comes from BuildAdvToolDescription, but its foreground is
        // overwritten on the next line, so any color set there is replaced by this muted tone.
        var desc = BuildAdvToolDescription(key, description);
        desc.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xb4, 0xc6, 0xe6, 0xf0));
        stack.Children.Add(desc);

        card.Child = stack;

        // Hover raises the background alpha from 0x14 to 0x28 and makes the border fully opaque.
        // MouseLeave restores exactly the initializer's values, so any change to the idle colors
        // must be made in both places.
        card.MouseEnter += (s, e) =>
        {
            card.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x28, 0x22, 0xd3, 0xee));
            card.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0xd3, 0xee));
        };
        card.MouseLeave += (s, e) =>
        {
            card.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x14, 0x22, 0xd3, 0xee));
            card.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x50, 0x22, 0xd3, 0xee));
        };
        // The tool opens on button release, so pressing and then dragging off the card does not
        // trigger it.
        card.MouseLeftButtonUp += (s, e) => ShowAdvTool(key);

        return card;
    }

    /// <summary>
    /// Returns from a tool's detail view to the card grid. Timers are stopped before the body is
    /// cleared so a running tool cannot keep refreshing controls that are being discarded. Setting
    /// the key to null marks that no tool is open.
    /// </summary>
    private void ShowToolList()
    {
        StopAdvToolsTimers();
        _currentAdvTab = null;

        AdvToolsListView.Visibility = System.Windows.Visibility.Visible;
        AdvToolsDetailView.Visibility = System.Windows.Visibility.Collapsed;
        AdvToolsBody.Children.Clear();
        BtnAdvBack.Visibility = System.Windows.Visibility.Collapsed;

        AdvToolsHeaderTitle.Text = "OUTILS AVANCÉS";
        // Any `_lang` value other than "fr" gets the English subtitle.
        AdvToolsSubtitle.Text = _lang == "fr" ? "Diagnostic technique approfondi · données 100 % mesurées sur ton PC" : "Deep technical diagnostic · data 100% measured on your PC";
    }

    /// <summary>
    /// Swaps the detail view in for one tool. The module-open registration runs before any
    /// branching, so it also covers "storage". That key leaves the advanced-tools panel entirely
    /// for the storage visualizer and never sets `_currentAdvTab`.
    /// </summary>
    private void ShowAdvTool(string key)
    {
        DiagHubv2.Services.SessionContext.RegisterModuleOpen(key, "tool");
        if (key == "storage") { CloseAdvancedTools(); ShowStorageVisualizer(); return; }
        // Find tab info
        string frLabel = key, enLabel = key, frSub = "", enSub = "";
        foreach (var t in AdvTabs)
        {
            if (t.Key == key) { frLabel = t.FrLabel; enLabel = t.EnLabel; frSub = t.FrSubtitle; enSub = t.EnSubtitle; break; }
        }

        // The previous tool's timer and cancellation are stopped before the new key is recorded,
        // so its background work cannot outlive the switch.
        StopAdvToolsTimers();
        _currentAdvTab = key;

        AdvToolsListView.Visibility = System.Windows.Visibility.Collapsed;
        AdvToolsDetailView.Visibility = System.Windows.Visibility.Visible;
        BtnAdvBack.Visibility = System.Windows.Visibility.Visible;

        var fr = _lang == "fr";
        AdvToolsHeaderTitle.Text = (fr ? frLabel : enLabel).ToUpperInvariant();
        AdvToolsSubtitle.Text = fr ? frSub : enSub;
        AdvToolsBody.Children.Clear();

        // A key outside the five cases leaves content null and the body stays empty, with no error
        // panel. An exception thrown by a tab builder is caught and shown as an error panel
        // containing its message.
        FrameworkElement? content = null;
        try
        {
            switch (key)
            {
                case "disk":          content = BuildDiskHealthTab(); break;
                case "process":       content = BuildProcessTab(); break;
                case "sensors":       content = BuildSensorsTab(); break;
                case "autoruns":      content = BuildAutorunsTab(); break;
                case "battery":       content = BuildBatteryHealthTab(); break;
            }
        }
        catch (Exception ex)
        {
            content = BuildErrorPanel(ex.Message);
        }

        if (content != null) AdvToolsBody.Children.Add(content);
    }

    /// <summary>
    /// Each Stop or Cancel call is wrapped separately, so a failure in one still lets both fields
    /// be nulled. A tool opened next then starts from a clean state.
    /// </summary>
    private void StopAdvToolsTimers()
    {
        try { _advToolsTimer?.Stop(); } catch { /* ignored */ }
        _advToolsTimer = null;
        try { _advToolsCts?.Cancel(); } catch { /* ignored */ }
        _advToolsCts = null;
    }

    /// <summary>
    /// Builds the red notice used when a tab builder throws. The localized prefix is followed
    /// directly by the exception message.
    /// </summary>
    private FrameworkElement BuildErrorPanel(string message)
    {
        return new System.Windows.Controls.Border
        {
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x28, 0xef, 0x44, 0x44)),
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x78, 0xef, 0x44, 0x44)),
            BorderThickness = new System.Windows.Thickness(1),
            CornerRadius = new System.Windows.CornerRadius(3),
            Padding = new System.Windows.Thickness(16),
            Margin = new System.Windows.Thickness(0, 16, 0, 0),
            Child = new System.Windows.Controls.TextBlock
            {
                Text = (_lang == "fr" ? "Erreur lors du chargement de l'outil : " : "Error loading tool: ") + message,
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xff, 0xdc, 0xdc)),
                TextWrapping = System.Windows.TextWrapping.Wrap
            }
        };
    }

    // ═══════════════════════════════════════════════════════════════════
    // BuildAdvSectionHeader — clean section title
    // ═══════════════════════════════════════════════════════════════════
    internal FrameworkElement BuildAdvSectionHeader(string title, string? subtitle = null)
    {
        // The title is drawn in small cyan monospace. A subtitle line is added only when the text
        // is neither null nor empty, so calling with the title alone gives a single-line header.
        var stack = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(0, 0, 0, 14) };
        stack.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = title,
            FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
            FontSize = 11,
            FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0xd3, 0xee))
        });
        if (!string.IsNullOrEmpty(subtitle))
        {
            stack.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = subtitle,
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 12,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xb4, 0xc6, 0xe6, 0xf0)),
                Margin = new System.Windows.Thickness(0, 4, 0, 0),
                TextWrapping = System.Windows.TextWrapping.Wrap
            });
        }
        return stack;
    }

    /// <summary>
    /// This overload restyles a caller-owned TextBlock, overwriting its font, size, color, margin
    /// and wrapping, so the caller can keep the reference and change its Text later. The block must
    /// not already be in another panel, since WPF allows only one logical parent. A bare null
    /// second argument is ambiguous between the two overloads, so callers omit it or cast.
    /// </summary>
    internal FrameworkElement BuildAdvSectionHeader(string title, System.Windows.Controls.TextBlock? subtitleBlock)
    {
        var stack = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(0, 0, 0, 14) };
        stack.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = title,
            FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
            FontSize = 11,
            FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0xd3, 0xee))
        });
        if (subtitleBlock != null)
        {
            subtitleBlock.FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight");
            subtitleBlock.FontSize = 12;
            subtitleBlock.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xb4, 0xc6, 0xe6, 0xf0));
            subtitleBlock.Margin = new System.Windows.Thickness(0, 4, 0, 0);
            subtitleBlock.TextWrapping = System.Windows.TextWrapping.Wrap;
            stack.Children.Add(subtitleBlock);
        }
        return stack;
    }

    // Card wrapper
    internal System.Windows.Controls.Border BuildAdvCard(double padding = 16)
    {
        // Returns an empty bordered container for the caller to fill via Child. The gradient runs
        // at 135 degrees from a more opaque to a less opaque dark tone. The bottom margin of 12
        // spaces stacked cards.
        var grad = new System.Windows.Media.LinearGradientBrush(
            System.Windows.Media.Color.FromArgb(0x99, 0x0c, 0x16, 0x20),
            System.Windows.Media.Color.FromArgb(0x73, 0x08, 0x0e, 0x16),
            135);
        return new System.Windows.Controls.Border
        {
            Background = grad,
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x2e, 0x22, 0xd3, 0xee)),
            BorderThickness = new System.Windows.Thickness(1),
            CornerRadius = new System.Windows.CornerRadius(4),
            Padding = new System.Windows.Thickness(padding),
            Margin = new System.Windows.Thickness(0, 0, 0, 12)
        };
    }

    // Severity color map
    internal System.Windows.Media.Color SeverityColor(string severity)
    {
        // A null severity is treated as "ok" and matching ignores case. For example, "WARNING"
        // gives amber, null gives green, and an unlisted value such as "unknown" falls to the cyan
        // accent.
        switch ((severity ?? "ok").ToLowerInvariant())
        {
            case "crit": case "critical": case "bad": return System.Windows.Media.Color.FromRgb(0xef, 0x44, 0x44);
            case "warn": case "warning": case "caution": return System.Windows.Media.Color.FromRgb(0xf5, 0x9e, 0x0b);
            case "info": return System.Windows.Media.Color.FromRgb(0x60, 0xa5, 0xfa);
            case "good": case "healthy": case "ok": return System.Windows.Media.Color.FromRgb(0x34, 0xd3, 0x99);
            default:     return System.Windows.Media.Color.FromRgb(0x22, 0xd3, 0xee);
        }
    }

    // ═══════════════════════════════════════════════════════════════════
    // ✦ ACTIONS RECOMMANDÉES — bouton outil/module in-app par carte
    // (rien n'est fait sans clic)
    // ═══════════════════════════════════════════════════════════════════

    /// <summary>
    /// Bloc « Actions recommandées » d'une carte : un bouton par action, qui OUVRE
    /// l'outil / le module concerné (toujours sur clic de l'utilisateur).
    /// Retourne null s'il n'y a rien à montrer.
    /// </summary>
    internal UIElement? BuildAdviceNowSection(string cardKey)
    {
        // Asks AdviceService for the actions that match the card key and the current system info.
        // Returning null for no actions lets the caller skip the whole block rather than insert an
        // empty panel.
        var actions = AdviceService.GetAdvice(cardKey, _sysInfo);
        if (actions == null || actions.Count == 0) return null;
        var stack = new System.Windows.Controls.StackPanel();
        foreach (var a in actions) stack.Children.Add(BuildAdviceNowItem(a));
        return stack;
    }

    /// <summary>
    /// The arrow appended to the label marks the button as navigation. The button only calls
    /// DispatchInappAction; it performs no system change itself.
    /// </summary>
    private UIElement BuildAdviceNowItem(AdviceService.AdviceAction a)
    {
        var accent = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(235, 34, 211, 238));
        var label = new System.Windows.Controls.TextBlock
        {
            FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 15,
            FontWeight = System.Windows.FontWeights.Medium,
            Foreground = accent,
            Text = a.Label + " →",
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        };
        var btn = new System.Windows.Controls.Border
        {
            Padding = new System.Windows.Thickness(14, 9, 14, 9),
            CornerRadius = new System.Windows.CornerRadius(7),
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(28, 34, 211, 238)),
            BorderThickness = new System.Windows.Thickness(1),
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(95, 34, 211, 238)),
            Margin = new System.Windows.Thickness(0, 0, 0, 8),
            Cursor = Cursors.Hand,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            Child = label
        };
        // Both brushes are created once per item and shared by the hover handlers. The idle brush
        // repeats the initializer's background so leaving the button restores the original look.
        var bgIdle = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(28, 34, 211, 238));
        var bgHover = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(58, 34, 211, 238));
        btn.MouseEnter += (s, _) => btn.Background = bgHover;
        btn.MouseLeave += (s, _) => btn.Background = bgIdle;
        // Marking the event handled stops the bubbling routed event here, so handlers on the
        // enclosing card do not also react to this click.
        btn.MouseLeftButtonUp += (s, e) => { e.Handled = true; DispatchInappAction(a.Target); };

        // With a non-blank description, the button and a wrapped explanatory line are returned
        // together in a stack; otherwise the bare button is returned.
        if (!string.IsNullOrWhiteSpace(a.Description))
        {
            return new System.Windows.Controls.StackPanel { Children =
            {
                btn,
                new System.Windows.Controls.TextBlock
                {
                    Text = a.Description,
                    FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 13,
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(155, 197, 242, 251)),
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    LineHeight = 19,
                    Margin = new System.Windows.Thickness(2, 0, 0, 16)
                }
            } };
        }
        return btn;
    }

    /// <summary>Ouvre un outil/module depuis une carte : "storage" = visualiseur, "tool:xxx" = onglet outils avancés.</summary>
    private void DispatchInappAction(string? target)
    {
        // Blank targets are ignored. Only "storage" and the "tool:" prefix are recognised (both
        // case-insensitive); any other target does nothing.
        if (string.IsNullOrWhiteSpace(target)) return;
        try
        {
            if (target.Equals("storage", StringComparison.OrdinalIgnoreCase))
            {
                HideDetailPanel();
                HideUsageVerdict();
                ShowStorageVisualizer();
            }
            else if (target.StartsWith("tool:", StringComparison.OrdinalIgnoreCase))
            {
                // Drops the five-character prefix and trims the rest. For example, "tool: disk "
                // becomes "disk".
                var tab = target.Substring(5).Trim();
                HideDetailPanel();
                HideUsageVerdict();
                // The detail panel and usage verdict are hidden first in both branches so the
                // opened tool is not covered. The tutorial is requested automatically here.
                ShowAdvancedTools(tab, autoTuto: true);
            }
        }
        catch { /* une action de carte ne doit jamais planter l'app */ }
    }

    // ═══════════════════════════════════════════════════════════════════
    // TUTO OUTILS AVANCÉS — présenté au premier affichage, rejouable (bouton ?)
    // ═══════════════════════════════════════════════════════════════════
    internal void ShowAdvToolsTuto() { EnsureAdvTutoOverlay(); _advTutoCard.Child = BuildAdvTutoStep1(); RevealGuideCard(_advTutoOverlay, _advTutoCard); }
    /// <summary>
    /// Replaces the shared card's content with step 2 and replays the entrance animation. It is
    /// reached from step 1's footer, after EnsureAdvTutoOverlay has created the overlay.
    /// </summary>
    private void ShowAdvTutoStep2() { _advTutoCard.Child = BuildAdvTutoStep2(); RevealGuideCard(_advTutoOverlay, _advTutoCard); }
    /// <summary>
    /// Only collapses the overlay; it stays in RootGrid so later openings reuse it.
    /// </summary>
    internal void HideAdvToolsTuto() { if (_advTutoOverlay != null) _advTutoOverlay.Visibility = System.Windows.Visibility.Collapsed; }

    // Première ouverture des outils avancés : on propose le tuto (une fois seulement).
    private void MaybeOfferAdvToolsTuto()
    {
        // The tutorial is marked seen before it is shown, so dismissing it at once still counts as
        // seen. A failed registry read returns false, so the tutorial is offered, and a failed
        // write means it will be offered again next time.
        if (AdvToolsTutoSeen()) return;
        MarkAdvToolsTutoSeen();
        ShowAdvToolsTuto();
    }

    /// <summary>
    /// The help button replays the tutorial from step 1 regardless of the stored seen flag.
    /// </summary>
    private void BtnAdvToolsHelp_Click(object sender, System.Windows.RoutedEventArgs e) => ShowAdvToolsTuto();

    /// <summary>
    /// Step 1 shows the mascot, a 1/2 kicker, a title and two reassurance paragraphs. Its footer
    /// offers a primary button leading to step 2 and a close button; the top bar also closes.
    /// </summary>
    private UIElement BuildAdvTutoStep1()
    {
        bool fr = _lang == "fr";
        var content = new StackPanel { Margin = new System.Windows.Thickness(36, 2, 36, 0) };
        content.Children.Add(FlowMascot());
        content.Children.Add(FlowKicker(fr ? "OUTILS AVANCÉS · 1/2" : "ADVANCED TOOLS · 1/2"));
        content.Children.Add(FlowBigTitle(fr ? "C'est quoi, au juste ?" : "What are these?"));
        content.Children.Add(FlowSoftText(fr
            ? "Ces outils servent à aller plus loin si tu es curieux. Tu peux tout ouvrir et regarder : ils MONTRENT des informations, ils ne modifient rien tout seuls. Tu ne peux rien casser."
            : "These tools let you dig deeper if you're curious. You can open and look at anything: they SHOW information, they don't change anything on their own. You can't break a thing."));
        content.Children.Add(FlowSoftText(fr
            ? "Tout ce que tu vois est mesuré en direct sur TON PC. Rien n'est inventé, rien n'est envoyé."
            : "Everything you see is measured live on YOUR PC. Nothing is made up, nothing is sent."));
        return BuildFlowShell(
            BuildFlowTopBar(HideAdvToolsTuto),
            content,
            BuildFlowFooter(fr ? "Voir les outils  →" : "See the tools  →", ShowAdvTutoStep2, fr ? "Fermer" : "Close", HideAdvToolsTuto));
    }

    /// <summary>
    /// Step 2 has one row per AdvTabs entry, in AdvTabs order, using each tab's icon, its localized
    /// label and the plain-language line from AdvTutoPlain. Its footer only closes.
    /// </summary>
    private UIElement BuildAdvTutoStep2()
    {
        bool fr = _lang == "fr";
        var content = new StackPanel { Margin = new System.Windows.Thickness(36, 2, 36, 0) };
        content.Children.Add(FlowKicker(fr ? "OUTILS AVANCÉS · 2/2" : "ADVANCED TOOLS · 2/2"));
        content.Children.Add(FlowBigTitle(fr ? "Ce que tu trouves ici" : "What's in here"));
        content.Children.Add(FlowSoftText(fr ? "Chaque outil te montre une chose précise, en clair :" : "Each tool shows you one specific thing, in plain words:"));
        foreach (var t in AdvTabs)
        {
            content.Children.Add(BuildAdvTutoToolRow(t.Icon, fr ? t.FrLabel : t.EnLabel, AdvTutoPlain(t.Key, fr)));
        }
        return BuildFlowShell(
            BuildFlowTopBar(HideAdvToolsTuto),
            content,
            BuildFlowFooter(fr ? "J'ai compris" : "Got it", HideAdvToolsTuto));
    }

    /// <summary>
    /// The grid uses an auto-width icon column and a star text column. This lets the name and
    /// explanation wrap within the remaining width while the icon stays aligned to the top.
    /// </summary>
    private FrameworkElement BuildAdvTutoToolRow(string icon, string name, string plain)
    {
        var grid = new System.Windows.Controls.Grid { Margin = new System.Windows.Thickness(0, 0, 0, 12) };
        grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });
        grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
        var iconTb = new System.Windows.Controls.TextBlock
        {
            Text = icon,
            FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
            FontSize = 18,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0xd3, 0xee)),
            Margin = new System.Windows.Thickness(0, 1, 14, 0),
            VerticalAlignment = System.Windows.VerticalAlignment.Top
        };
        System.Windows.Controls.Grid.SetColumn(iconTb, 0);
        grid.Children.Add(iconTb);
        var text = new System.Windows.Controls.StackPanel();
        text.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = name,
            FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 15,
            FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = new System.Windows.Media.SolidColorBrush(OptInk)
        });
        text.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = plain,
            FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 13,
            Foreground = new System.Windows.Media.SolidColorBrush(OptSoft),
            TextWrapping = System.Windows.TextWrapping.Wrap,
            Margin = new System.Windows.Thickness(0, 2, 0, 0)
        });
        System.Windows.Controls.Grid.SetColumn(text, 1);
        grid.Children.Add(text);
        return grid;
    }

    /// <summary>
    /// Covers "storage" as well as the five detail-view keys, because the tutorial lists every
    /// AdvTabs entry. Any other key returns an empty string, leaving that row without an
    /// explanation.
    /// </summary>
    private static string AdvTutoPlain(string key, bool fr)
    {
        switch (key)
        {
            case "disk": return fr ? "L'état de santé de ton disque (est-il fatigué ?)." : "Your disk's health (is it tired?).";
            case "process": return fr ? "Ce qui tourne en ce moment et ce que ça consomme." : "What's running right now and what it uses.";
            case "sensors": return fr ? "Les températures de ton PC, en direct." : "Your PC's temperatures, live.";
            case "autoruns": return fr ? "Tout ce qui se lance quand tu allumes Windows." : "Everything that launches when you start Windows.";
            case "battery": return fr ? "L'usure de ta batterie et son autonomie." : "Your battery's wear and runtime.";
            case "storage": return fr ? "Une carte de ce qui prend de la place sur ton disque." : "A map of what takes up space on your disk.";
        }
        return "";
    }

    // Persistance du "tuto déjà vu" (HKCU\Software\DiagHub, valeur de registre)
    private bool AdvToolsTutoSeen()
    {
        // Only the presence of the value counts, not its content. A missing subkey gives a null
        // key and therefore false, as does any exception.
        try { using var k = Registry.CurrentUser.OpenSubKey(AdvTutoRegistryKey); return k?.GetValue(AdvTutoRegistryName) != null; }
        catch { return false; }
    }

    private void MarkAdvToolsTutoSeen()
    {
        // CreateSubKey opens the subkey, or creates it if absent, before the value "1" is written.
        // Failures are swallowed, so the tutorial simply stays unmarked.
        try { using var k = Registry.CurrentUser.CreateSubKey(AdvTutoRegistryKey); k?.SetValue(AdvTutoRegistryName, "1"); }
        catch { /* ignore */ }
    }

    /// <summary>
    /// Each call adds a new overlay to RootGrid, which is why EnsureAdvTutoOverlay creates it only
    /// once. The overlay starts collapsed, with a z-index of 30 to stack it above sibling elements
    /// in RootGrid that have a lower z-index. The full-page scrim is hit-testable, so clicks behind
    /// the tutorial are blocked while it is visible.
    /// </summary>
    private Grid CreateGuideOverlay(out System.Windows.Controls.Border card)
    {
        var overlay = new Grid { Visibility = System.Windows.Visibility.Collapsed };
        System.Windows.Controls.Panel.SetZIndex(overlay, 30);
        // Scrim sombre pleine page (bloque les clics derrière)
        overlay.Children.Add(new System.Windows.Shapes.Rectangle
        {
            Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xD2, 0x04, 0x07, 0x0D)),
            IsHitTestVisible = true
        });
        // Carte flottante (glass) centrée
        var gradBrush = new System.Windows.Media.RadialGradientBrush
        {
            GradientOrigin = new System.Windows.Point(0.5, 0.0), Center = new System.Windows.Point(0.5, 0.0), RadiusX = 1.1, RadiusY = 1.1
        };
        gradBrush.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(0x0b, 0x16, 0x22), 0.0));
        gradBrush.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(0x04, 0x07, 0x0d), 1.0));
        card = new System.Windows.Controls.Border
        {
            MaxHeight = 720,
            Background = gradBrush,
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x46, 0x22, 0xd3, 0xee)),
            BorderThickness = new System.Windows.Thickness(1),
            CornerRadius = new System.Windows.CornerRadius(12),
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = System.Windows.Media.Color.FromRgb(0x22, 0xd3, 0xee),
                BlurRadius = 36, ShadowDepth = 0, Opacity = 0.45
            }
        };
        // Cadre à 4 coins cyan — conteneur fixe (pas d'animation) pour un cadre net
        const double w = 540;
        // The frame is fixed at 540 wide and centered in both directions. The card's MaxHeight of
        // 720 caps its height, so the four corner brackets sit around the card's bounds.
        var frame = new System.Windows.Controls.Grid { Width = w, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
        frame.Children.Add(card);
        var cyan = System.Windows.Media.Color.FromRgb(0x22, 0xd3, 0xee);
        // The four true/false combinations of the two flags add one cyan bracket per corner, all
        // drawn in the same fixed-size frame as the card.
        frame.Children.Add(BuildCornerBracket(true, true, cyan));
        frame.Children.Add(BuildCornerBracket(true, false, cyan));
        frame.Children.Add(BuildCornerBracket(false, true, cyan));
        frame.Children.Add(BuildCornerBracket(false, false, cyan));
        overlay.Children.Add(frame);
        RootGrid.Children.Add(overlay);
        return overlay;
    }

    /// <summary>
    /// Makes the overlay visible, then resets the card to fully transparent with a fresh 0.96 scale
    /// on every call, so switching steps re-runs the entrance. Opacity fades in over 240 ms and the
    /// scale grows to 1 over 300 ms, both with cubic ease-out. One animation object drives both
    /// axes so they stay in step.
    /// </summary>
    private void RevealGuideCard(Grid overlay, System.Windows.Controls.Border card)
    {
        overlay.Visibility = System.Windows.Visibility.Visible;
        card.Opacity = 0;
        var scale = new System.Windows.Media.ScaleTransform(0.96, 0.96);
        card.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
        card.RenderTransform = scale;
        var fade = new System.Windows.Media.Animation.DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(240)))
            { EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut } };
        var grow = new System.Windows.Media.Animation.DoubleAnimation(0.96, 1, new Duration(TimeSpan.FromMilliseconds(300)))
            { EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut } };
        card.BeginAnimation(System.Windows.UIElement.OpacityProperty, fade);
        scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, grow);
        scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, grow);
    }

    private void EnsureAdvTutoOverlay()
    {
        // The overlay and card are built on first use and kept in fields, so later tutorial
        // openings only swap the card content.
        if (_advTutoOverlay != null) return;
        _advTutoOverlay = CreateGuideOverlay(out _advTutoCard);
    }
}

/*
 * Builds two panels of the advanced window: a browser for what Windows starts on its own, and a
 * battery report view. The startup panel reads startup apps, automatic or disabled services, and
 * scheduled tasks outside \Microsoft on a pool thread. Back on the UI thread it builds a
 * three-button tab bar whose clicks swap the content of a single ScrollViewer. Each row's button
 * leads through a confirm dialog to the AutorunsService call for its category. The battery panel
 * first shows a loading state, then re-renders the same Grid with the parsed powercfg report. Both
 * continuations drop their result when _currentAdvTab no longer names their tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using DiagHubv2.Services;
using System.ServiceProcess;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace DiagHubv2;

public partial class MainWindow : Window
{
    // =======================================================================
    // AUTORUNS TAB HELPERS
    // Onglets : services Windows, tâches planifiées et applications au
    // démarrage. Chaque item : Nom, Éditeur, État, Action (Désactiver / Activer).
    // L'item "essentiel" (critical) n'a pas de bouton d'action pour empêcher
    // l'utilisateur de désactiver un service Windows indispensable.
    // =======================================================================

    /// <summary>
    /// The three lists are read off the UI thread; once they are in, the tab bar and the list of
    /// the first tab replace the loading line. The list ScrollViewer must stay the grid's second
    /// child: SwitchAutorunsTab swaps its content.
    /// </summary>
    private FrameworkElement BuildAutorunsTab()
    {
        // fr is read once and captured by the continuation, so the lists keep the language this
        // build started with even if the language changes while they load.
        bool fr = _lang == "fr";
        // Evaluated once per build of the tab and passed down to every row, so rights gained later
        // show only after the tab is rebuilt.
        bool isAdmin = IsAdmin();
        var panel = new StackPanel();
        panel.Children.Add(BuildAdvSectionHeader(fr ? "DÉMARRAGE AVANCÉ" : "ADVANCED STARTUP",
            fr ? JargonRichLine(12, "Tout ce que Windows lance tout seul : applications au démarrage, ", ("services", "service windows"), " et ", ("tâches planifiées", "tâche planifiée"), ".")
               : JargonRichLine(12, "Everything Windows starts on its own: startup apps, ", ("services", "service windows"), " and ", ("scheduled tasks", "tâche planifiée"), ".")));
        // body holds the loading note until the continuation clears it and puts the tab grid in
        // its place, while the section header above it stays.
        var body = new Grid();
        body.Children.Add(BuildAdvNoteCard(fr ? "Lecture des éléments de démarrage…" : "Reading startup items…"));
        panel.Children.Add(body);

        // The three readers run one after another on one pool thread.
        // FromCurrentSynchronizationContext needs the synchronization context that the UI thread
        // has, so this method must run on the UI thread for the continuation to touch WPF
        // elements.
        Task.Run(() => (apps: ReadAutorunsApps(fr), services: ReadAutorunsServices(fr), tasks: ReadAutorunsTasks()))
            .ContinueWith(t =>
            {
                // If the user has moved to another advanced tab, the lists are dropped and body
                // keeps its loading note.
                if (_currentAdvTab != "autoruns") return;
                body.Children.Clear();
                // A fault from any reader lands here, for example from
                // ServiceController.GetServices, which sits outside the per-service try. The
                // loading note is then replaced by the innermost exception's message.
                if (t.IsFaulted)
                {
                    body.Children.Add(BuildErrorPanel(t.Exception.GetBaseException().Message));
                    return;
                }
                // These keys are the same strings as each entry's Category and as the cases of
                // ToggleAutorunItem's switch, so a new category needs all three.
                var tabs = new (string key, string label, List<Services.AutorunsEntry> items)[]
                {
                    ("apps", fr ? "Applications" : "Apps", t.Result.apps),
                    ("services", "Services", t.Result.services),
                    ("tasks", fr ? "Tâches planifiées" : "Scheduled tasks", t.Result.tasks)
                };
                var grid = new Grid();
                // Row 0 holds the tab bar and row 1 the ScrollViewer. SwitchAutorunsTab finds the
                // ScrollViewer as Children[1], which holds because bar is added to the grid first.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var bar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 14) };
                var tabButtons = new Dictionary<string, Border>();
                foreach (var (key, label, items) in tabs)
                {
                    // The count badge is each list's size at load time.
                    var btn = BuildAutorunsTabButton(label, items.Count, key, fr);
                    // key is a fresh variable on each iteration, so each handler switches to its
                    // own tab. tabs and tabButtons are complete before any click can arrive.
                    btn.MouseLeftButtonUp += (s, e) => SwitchAutorunsTab(key, tabs, grid, tabButtons, isAdmin);
                    tabButtons[key] = btn;
                    bar.Children.Add(btn);
                }
                grid.Children.Add(bar);
                var scroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
                Grid.SetRow(scroll, 1);
                grid.Children.Add(scroll);
                body.Children.Add(grid);
                // Apps is the tab shown first, and this call also gives its button the active
                // underline.
                SwitchAutorunsTab("apps", tabs, grid, tabButtons, isAdmin);
            }, TaskScheduler.FromCurrentSynchronizationContext());

        return panel;
    }

    /// <summary>
    /// Startup apps from StartupService, named as AutorunsService.TryToggleStartupApp looks them
    /// up: the Run value's name, or the Startup folder file's name without its extension.
    /// </summary>
    private static List<Services.AutorunsEntry> ReadAutorunsApps(bool fr)
    {
        var list = new List<Services.AutorunsEntry>();
        foreach (var e in StartupService.GetStartupEntries())
        {
            // RunOnce values have no StartupApproved switch, so no toggle could reach them;
            // Windows deletes them after their one run.
            if (e.Location.EndsWith("RunOnce", StringComparison.OrdinalIgnoreCase)) continue;
            // Only the self description is taken from the command here; the publisher comes from
            // StartupService's own entry.
            ResolveStartupMeta(e.Command, out _, out string selfDesc);
            // Example: a self description "Sync client" and the command C:\Apps\sync.exe /min give
            // "Sync client  ·  C:\Apps\sync.exe /min". Without a self description, the command
            // alone is shown.
            string desc = string.IsNullOrEmpty(selfDesc) ? e.Command : selfDesc + "  ·  " + e.Command;
            // A suspicious entry gets the unusual-location warning in front of the same
            // description text.
            list.Add(new Services.AutorunsEntry
            {
                Name = e.Name,
                Publisher = e.Publisher,
                Location = e.Location,
                IsEnabled = e.IsEnabled,
                Category = "apps",
                Description = e.IsSuspicious ? (fr ? "⚠ Emplacement inhabituel  ·  " : "⚠ Unusual location  ·  ") + desc : desc
            });
        }
        // Sorted by name with case ignored, so "alpha" comes before "Beta".
        return list.OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Services Windows starts by itself, and those turned off: a manual service starts on
    /// demand, not with Windows. Location holds the service name, which sc config takes.
    /// </summary>
    private static List<Services.AutorunsEntry> ReadAutorunsServices(bool fr)
    {
        var list = new List<Services.AutorunsEntry>();
        // GetServices returns one ServiceController per installed Windows service, device drivers
        // excluded. Each one is disposed by the using below, whether or not it is kept.
        foreach (var sc in ServiceController.GetServices())
        {
            using (sc)
            {
                // Reading StartType or Status can throw for a service removed after the list was
                // taken, and the catch drops only that service.
                try
                {
                    var start = sc.StartType;
                    // Manual, Boot and System start modes are skipped, so the tab shows only
                    // Automatic and Disabled services.
                    if (start != ServiceStartMode.Automatic && start != ServiceStartMode.Disabled) continue;
                    string image;
                    // The image path comes from the service's registry key. A missing key or value
                    // leaves an empty string, which ResolveStartupMeta receives as the command.
                    using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + sc.ServiceName))
                        image = key?.GetValue("ImagePath")?.ToString() ?? "";
                    ResolveStartupMeta(image, out string publisher, out _);
                    // IsEnabled is true for Automatic and false for Disabled, the only two modes
                    // left after the filter.
                    list.Add(new Services.AutorunsEntry
                    {
                        Name = sc.DisplayName,
                        Publisher = publisher,
                        Location = sc.ServiceName,
                        IsEnabled = start != ServiceStartMode.Disabled,
                        IsCritical = EssentialServices.Contains(sc.ServiceName),
                        Category = "services",
                        Description = sc.Status == ServiceControllerStatus.Running
                            ? (fr ? "En cours d'exécution" : "Running")
                            : (fr ? "Arrêté" : "Stopped")
                    });
                }
                catch { /* service supprimé entre la liste et la lecture */ }
            }
        }
        // Essential services go last: the ones a user may act on come first.
        return list.OrderBy(a => a.IsCritical).ThenBy(a => a.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>Services Windows cannot run without: shown, but with no action button.</summary>
    private static readonly HashSet<string> EssentialServices = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "AudioEndpointBuilder", "Audiosrv", "BFE", "BrokerInfrastructure", "CoreMessagingRegistrar", "CryptSvc",
        "DcomLaunch", "Dhcp", "Dnscache", "EventLog", "EventSystem", "gpsvc", "LanmanWorkstation", "LSM", "mpssvc",
        "NlaSvc", "nsi", "PlugPlay", "Power", "ProfSvc", "RpcEptMapper", "RpcSs", "SamSs", "Schedule",
        "SecurityHealthService", "SENS", "StateRepository", "SystemEventsBroker", "TimeBrokerSvc", "UserManager",
        "Wcmsvc", "WinDefend", "Winmgmt", "WlanSvc", "wscsvc", "wuauserv"
    };

    /// <summary>
    /// Scheduled tasks from the Task Scheduler's folders (COM Schedule.Service, late-bound as
    /// WindowsUpdateService does). Location holds the task's full path, which schtasks /TN takes.
    /// Windows' own tasks under \Microsoft are left out: they maintain Windows itself.
    /// </summary>
    private static List<Services.AutorunsEntry> ReadAutorunsTasks()
    {
        // list is created before the try, so tasks gathered before a failure are still returned,
        // sorted.
        var list = new List<Services.AutorunsEntry>();
        try
        {
            // Null when Schedule.Service is not registered, which gives an empty tab instead of an
            // error panel.
            var type = Type.GetTypeFromProgID("Schedule.Service");
            if (type == null) return list;
            // Calls on dynamic go through COM late binding. A missing member or a failing call
            // throws and lands in the catch below.
            dynamic scheduler = Activator.CreateInstance(type);
            scheduler.Connect();
            // The recursion starts at the root folder, written as a single backslash.
            AddAutorunsTasks(list, scheduler.GetFolder("\\"));
        }
        catch { /* planificateur indisponible : les tâches lues jusque-là restent */ }
        // Sorted by task name only, so tasks from different folders interleave; Location still
        // tells them apart.
        return list.OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    // Les collections du planificateur sont indexées à partir de 1.
    private static void AddAutorunsTasks(List<Services.AutorunsEntry> list, object taskFolder)
    {
        // Adds each task of this folder, then recurses into every subfolder except the root-level
        // \Microsoft.
        dynamic folder = taskFolder;
        // 1 = TASK_ENUM_HIDDEN: hidden tasks start like the others.
        dynamic tasks = folder.GetTasks(1);
        // tasks.Count is read again through COM on every pass.
        for (int i = 1; i <= (int)tasks.Count; i++)
        {
            // Category is set before anything can fail, so every entry that passes the first try
            // lands in the tasks tab.
            var entry = new Services.AutorunsEntry { Category = "tasks" };
            dynamic task;
            // If the task's name, path or enabled state cannot be read, the task is left out
            // entirely.
            try
            {
                task = tasks[i];
                entry.Name = (string)task.Name;
                entry.Location = (string)task.Path;
                entry.IsEnabled = (bool)task.Enabled;
            }
            catch { continue; }
            try
            {
                // The definition can be unreadable without administrator rights; the task is
                // still listed.
                dynamic definition = task.Definition;
                dynamic actions = definition.Actions;
                // Stays empty when the task has no exec action, for example a task that only calls
                // a COM handler. Then the program can supply no publisher or self description.
                string command = "";
                for (int a = 1; a <= (int)actions.Count; a++)
                {
                    dynamic action = actions[a];
                    // 0 = TASK_ACTION_EXEC, the only kind that starts a program.
                    if ((int)action.Type != 0) continue;
                    // Path is stripped of its own quotes, quoted again, and followed by a space
                    // and the arguments. Path C:\Tools\run.exe with Arguments /q gives
                    // "C:\Tools\run.exe" /q. With no arguments a trailing space is left, which the
                    // Trim in the fallback below removes.
                    command = "\"" + ((string)action.Path ?? "").Trim('"') + "\" " + ((string)action.Arguments ?? "");
                    // Only the first exec action is used.
                    break;
                }
                ResolveStartupMeta(command, out string publisher, out string selfDesc);
                string desc = (string)definition.RegistrationInfo.Description ?? "";
                // The publisher read from the program wins, and the task's Author is the fallback.
                entry.Publisher = publisher.Length > 0 ? publisher : ((string)definition.RegistrationInfo.Author ?? "");
                // Order of preference: the task's registration description, then the program's
                // self description, then the command line.
                entry.Description = desc.Length > 0 ? desc : selfDesc.Length > 0 ? selfDesc : command.Trim();
            }
            catch { }
            list.Add(entry);
        }
        // 0 is the only flags value GetFolders accepts.
        dynamic folders = folder.GetFolders(0);
        for (int i = 1; i <= (int)folders.Count; i++)
        {
            dynamic sub = folders[i];
            // Only the path \Microsoft at the root matches, and its subfolders go with it because
            // the recursion never enters it. A folder named Microsoft deeper down, such as
            // \Vendor\Microsoft, is still read.
            if (((string)sub.Path).Equals(@"\Microsoft", StringComparison.OrdinalIgnoreCase)) continue;
            AddAutorunsTasks(list, (object)sub);
        }
    }

    /// <summary>
    /// Builds one tab button: a translucent cyan box whose 2 px bottom border starts fully
    /// transparent. SwitchAutorunsTab gives that border an opaque brush to mark the active tab.
    /// Name is built from tabKey, which is a valid WPF name because the keys are plain letters.
    /// </summary>
    private Border BuildAutorunsTabButton(string label, int count, string tabKey, bool fr)
    {
        var b = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(30, 34, 211, 238)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(0, 34, 211, 238)),
            BorderThickness = new Thickness(0, 0, 0, 2),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(16, 10, 16, 10),
            Margin = new Thickness(0, 0, 12, 0),
            Cursor = Cursors.Hand,
            Name = "AutorunsTab_" + tabKey,
            Tag = tabKey
        };

        var sp = new StackPanel { Orientation = Orientation.Horizontal };
        sp.Children.Add(new TextBlock
        {
            Text = label,
            FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
            VerticalAlignment = VerticalAlignment.Center
        });
        sp.Children.Add(new TextBlock
        {
            Text = count.ToString(),
            FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 11,
            Foreground = new SolidColorBrush(Color.FromArgb(150, 34, 211, 238)),
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        });

        b.Child = sp;
        return b;
    }

    /// <summary>
    /// Shows one category. It finds the category's entry in tabs and rebuilds the whole list as the
    /// new content of the grid's ScrollViewer. It then gives the chosen button the opaque underline
    /// and every other button a transparent one.
    /// </summary>
    private void SwitchAutorunsTab(
        string tabKey,
        (string key, string label, List<Services.AutorunsEntry>? items)[] tabs,
        Grid grid,
        Dictionary<string, Border> tabButtons,
        bool isAdmin)
    {
        // An unknown key yields the default tuple, whose null items makes the method return
        // without changing anything.
        var tab = tabs.FirstOrDefault(t => t.key == tabKey);
        if (tab.items == null) return;

        // The cast relies on BuildAutorunsTab adding the tab bar first and the ScrollViewer
        // second.
        var scroll = (ScrollViewer)grid.Children[1];
        // The list is built again on every switch. A state changed by ToggleAutorunItem therefore
        // shows its new dot colour and button label the next time the tab is shown.
        scroll.Content = BuildAutorunsListContent(tab.label, tab.items, tabKey, isAdmin);

        // Highlight active tab
        foreach (var (key, _, _) in tabs)
        {
            if (tabButtons.TryGetValue(key, out var btn))
                btn.BorderBrush = new SolidColorBrush(key == tabKey
                    ? Color.FromRgb(34, 211, 238)
                    : Color.FromArgb(0, 34, 211, 238));
        }
    }

    /// <summary>
    /// Builds the list for one category. On the services tab a warning banner comes first, followed
    /// by either an empty-state card or a header card and one card per entry in the order given.
    /// </summary>
    private FrameworkElement BuildAutorunsListContent(
        string tabLabel,
        List<Services.AutorunsEntry> items,
        string tabKey,
        bool isAdmin)
    {
        var container = new StackPanel();

        // ——— Bandeau d'avertissement sur l'onglet Services ———
        if (tabKey == "services")
        {
            // The banner depends only on the tab key, so it also appears above an empty services
            // list.
            var warningBox = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, 12, 22, 32)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(120, 245, 158, 11)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 0, 0, 12)
            };
            warningBox.Child = new TextBlock
            {
                Text = (_lang == "fr"
                    ? "⚠ Outil avancé. Désactiver un service Windows peut casser ton système (réseau coupé, sons silencés, mises à jour bloquées…). Si tu ne sais pas exactement à quoi sert un service, ne le touche pas. Les services marqués \"Essentiel\" sont protégés."
                    : "⚠ Advanced tool. Disabling a Windows service can break your system (no network, no sound, no Windows updates...). If you don't know exactly what a service does, leave it alone. Services marked \"Essential\" are protected."),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(220, 245, 200, 130)),
                TextWrapping = TextWrapping.Wrap
            };
            container.Children.Add(warningBox);
        }


        // For an empty list the note card replaces both the header and the rows; on the services
        // tab it still comes after the banner.
        if (items.Count == 0)
        {
            var empty = BuildAdvCard(16);
            empty.Child = new TextBlock
            {
                Text = _lang == "fr" ? "Aucun élément dans cette catégorie." : "No items in this category.",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(150, 198, 230, 240))
            };
            container.Children.Add(empty);
            return container;
        }

        // Header row (colonnes)
        var header = BuildAdvCard(12);
        // The same three columns as each row in BuildAutorunsItemRow: a star column for the name
        // that takes the remaining width, then auto-sized publisher and action columns.
        var headerGrid = new Grid();
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var h1 = new TextBlock
        {
            Text = _lang == "fr" ? "Nom" : "Name",
            FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromArgb(150, 150, 200, 215))
        };
        Grid.SetColumn(h1, 0);
        headerGrid.Children.Add(h1);

        var h2 = new TextBlock
        {
            Text = _lang == "fr" ? "Éditeur" : "Publisher",
            FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromArgb(150, 150, 200, 215)),
            Margin = new Thickness(20, 0, 0, 0)
        };
        Grid.SetColumn(h2, 1);
        headerGrid.Children.Add(h2);

        var h3 = new TextBlock
        {
            Text =  _lang == "fr" ? "Action" : "Action",
            FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromArgb(150, 150, 200, 215)),
            Margin = new Thickness(20, 0, 0, 0)
        };
        Grid.SetColumn(h3, 2);
        headerGrid.Children.Add(h3);

        header.Child = headerGrid;
        container.Children.Add(header);

        // Rows
        foreach (var item in items)
        {
            // Each row's handler captures its own entry, so toggling one row never touches
            // another.
            var row = BuildAutorunsItemRow(item, tabKey, isAdmin);
            container.Children.Add(row);
        }

        return container;
    }

    /// <summary>
    /// Builds one card per entry. Column 0 holds the status dot, the name and an optional
    /// description, column 1 the publisher, and column 2 either a label or the action button.
    /// </summary>
    private FrameworkElement BuildAutorunsItemRow(Services.AutorunsEntry item, string tabKey, bool isAdmin)
    {
        var rowBorder = BuildAdvCard(12);
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Colonne 1 — Nom + description
        var nameStack = new StackPanel();
        var nameRow = new StackPanel { Orientation = Orientation.Horizontal };
        // The dot is green for an essential service whatever its state; otherwise it is cyan when
        // enabled and amber when disabled.
        var statusDot = new Ellipse
        {
            Width = 8, Height = 8,
            Fill = new SolidColorBrush(
                item.IsCritical ? Color.FromRgb(63, 203, 110)
                : item.IsEnabled ? Color.FromRgb(34, 211, 238)
                : Color.FromRgb(255, 193, 7)),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0)
        };
        nameRow.Children.Add(statusDot);
        nameRow.Children.Add(new TextBlock
        {
            Text = item.Name,
            FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
            VerticalAlignment = VerticalAlignment.Center
        });
        nameStack.Children.Add(nameRow);

        // An empty or blank description adds no second line, for example a task whose only
        // fallback was an empty command.
        if (!string.IsNullOrWhiteSpace(item.Description))
        {
            // The left margin of 18 is the dot's width of 8 plus its right margin of 10, so the
            // description lines up under the name.
            nameStack.Children.Add(new TextBlock
            {
                Text = item.Description,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromArgb(120, 198, 230, 240)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(18, 4, 0, 0)
            });
        }

        Grid.SetColumn(nameStack, 0);
        grid.Children.Add(nameStack);

        // Colonne 2 — Éditeur
        var pubText = new TextBlock
        {
            Text = item.Publisher,
            FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 11,
            Foreground = new SolidColorBrush(Color.FromArgb(150, 150, 200, 215)),
            Margin = new Thickness(20, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(pubText, 1);
        grid.Children.Add(pubText);

        // Colonne 3 — Action
        var actionStack = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(20, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };

        // The order of the checks matters: an essential service gets its label even for an
        // administrator, and only other entries reach the admin check. The services reader is the
        // only one here that sets IsCritical.
        if (item.IsCritical)
        {
            var cannotAct = new TextBlock
            {
                Text = _lang == "fr" ? "Essentiel" : "Essential",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromRgb(63, 203, 110)),
                FontWeight = FontWeights.SemiBold,
                ToolTip = _lang == "fr"
                    ? "Service Windows essentiel : ne pas désactiver, sinon Windows ne fonctionnera plus correctement"
                    : "Essential Windows service : do not disable, Windows will malfunction otherwise"
            };
            actionStack.Children.Add(cannotAct);
        }
        else if (!isAdmin)
        {
            // Without administrator rights no button is built, so ToggleAutorunItem can only be
            // reached when IsAdmin returned true.
            var noAdmin = new TextBlock
            {
                Text = _lang == "fr" ? "Admin requis" : "Admin required",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(150, 150, 150, 150))
            };
            actionStack.Children.Add(noAdmin);
        }
        else
        {
            var actionBtn = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(12, 6, 12, 6),
                Cursor = Cursors.Hand
            };
            // The label comes from IsEnabled when the row is built; ToggleAutorunItem reads the
            // flag again at click time to choose the direction.
            actionBtn.Child = new TextBlock
            {
                Text = item.IsEnabled
                    ? (_lang == "fr" ? "Désactiver" : "Disable")
                    : (_lang == "fr" ? "Activer" : "Enable"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(4, 7, 13))
            };
            // Hovering swaps in a lighter cyan and leaving restores the base colour, with a new
            // brush on each event.
            actionBtn.MouseEnter += (s, ev) => actionBtn.Background = new SolidColorBrush(Color.FromRgb(75, 220, 245));
            actionBtn.MouseLeave += (s, ev) => actionBtn.Background = new SolidColorBrush(Color.FromRgb(34, 211, 238));
            // item is the same object held in the tab's list, so the state ToggleAutorunItem
            // writes back is seen by later rebuilds of the list.
            actionBtn.MouseLeftButtonUp += (s, ev) => ToggleAutorunItem(item, tabKey);
            actionStack.Children.Add(actionBtn);
        }

        Grid.SetColumn(actionStack, 2);
        grid.Children.Add(actionStack);

        rowBorder.Child = grid;
        return rowBorder;
    }

    /// <summary>
    /// Flips one entry. It asks for confirmation, calls the AutorunsService method for the entry's
    /// category and reports the outcome in a dialog. Only on success does it store the new state in
    /// the entry.
    /// </summary>
    private void ToggleAutorunItem(Services.AutorunsEntry item, string tabKey)
    {
        // The direction comes from the entry's current flag: an enabled entry is disabled and a
        // disabled one enabled.
        bool enable = !item.IsEnabled;
        string actionWord = item.IsEnabled
            ? (_lang == "fr" ? "Désactiver" : "Disable")
            : (_lang == "fr" ? "Activer" : "Enable");

        var confirmMsg = _lang == "fr"
            ? $"{actionWord} \"{item.Name}\" ?\n\nChemin : {item.Location}\n\nCette action peut nécessiter les droits administrateur."
            : $"{actionWord} \"{item.Name}\" ?\n\nPath : {item.Location}\n\nThis action may require administrator rights.";

        // Disabling is shown as the destructive choice; enabling is not.
        bool confirm = ShowConfirmDialog(
            actionWord,
            confirmMsg,
            actionWord,
            _lang == "fr" ? "Annuler" : "Cancel",
            confirmIsDestructive: !enable);

        // Cancel returns before any service call, leaving everything as it was.
        if (!confirm) return;

        string msg = "";
        bool ok = false;
        // An exception from a service call becomes the error message, taking the same path as a
        // false return.
        try
        {
            switch (tabKey)
            {
                case "services":
                    // Services and tasks are addressed by Location, where the readers stored the
                    // service name or the task path. Name is the fallback when Location is null.
                    ok = enable
                        ? Services.AutorunsService.TryEnableService(item.Location ?? item.Name, out msg)
                        : Services.AutorunsService.TryDisableService(item.Location ?? item.Name, out msg);
                    break;
                case "tasks":
                    ok = Services.AutorunsService.TryToggleScheduledTask(item.Location ?? item.Name, enable, out msg);
                    break;
                case "apps":
                // Startup apps are addressed by Name, which ReadAutorunsApps made match the Run
                // value name or the Startup file name.
                ok = Services.AutorunsService.TryToggleStartupApp(item.Name, enable, out msg);
                break;
                default:
                    // An unknown key leaves ok false, so the error dialog shows this text.
                    msg = _lang == "fr" ? "Catégorie inconnue" : "Unknown category";
                    break;
            }
        }
        catch (Exception ex) { msg = ex.Message; }

        if (ok)
        {
            ShowInfoDialog(_lang == "fr" ? "Succès" : "Success", _lang == "fr" ? $"\"{item.Name}\" {(enable ? "activé" : "désactivé")} avec succès.\n\nL'effet sera visible au prochain démarrage Windows." : $"\"{item.Name}\" {(enable ? "enabled" : "disabled")} successfully.\n\nEffect visible at next Windows boot.", "OK");
            // The flag changes only after success. The next click on this entry then goes the
            // other way, while a failed attempt can be retried in the same direction.
            item.IsEnabled = enable;
        }
        else
        {
            // msg holds what the service call returned through its out parameter, or the exception
            // text.
            ShowInfoDialog(_lang == "fr" ? "Erreur" : "Error", _lang == "fr" ? $"Modification échouée : {msg}\n\nVérifie que DiagHub est lancé en administrateur." : $"Modification failed: {msg}\n\nMake sure DiagHub is running as administrator.", "OK");
        }
    }

    /// <summary>
    /// True only when the current process token is in the built-in Administrators role. Under UAC,
    /// a non-elevated process run by an administrator gets false, and any failure also counts as
    /// not admin.
    /// </summary>
    private static bool IsAdmin()
    {
        try
        {
            var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var principal = new System.Security.Principal.WindowsPrincipal(identity);
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }
        catch { return false; }
    }

    // =======================================================================
    // Battery Health Tab
    // Affiche le rapport de batterie, chargé en arrière-plan puis rendu
    // une fois disponible.
    // =======================================================================
    private FrameworkElement BuildBatteryHealthTab()
    {
        // The same Grid is passed to both renders; each render clears it and adds a fresh panel.
        var container = new Grid();

        // Placeholders affichés pendant le chargement async
        RenderBatteryTabContent(container, null);

        // Async load
        System.Threading.Tasks.Task.Run(() => BatteryReportParser.GenerateAndParse()).ContinueWith(t =>
        {
            // A report that arrives after the user has left the battery tab is discarded.
            if (_currentAdvTab != "battery") return;
            // This call finds a non-empty container, so a null result here reads as no battery
            // rather than as loading.
            RenderBatteryTabContent(container, t.Result);
        }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());

        return container;
    }

    /// <summary>
    /// BuildBatteryHealthTab first renders null into the still empty container while powercfg
    /// writes its report: that is the loading state. A null that comes after it means Windows
    /// produced no battery report, which is the case of a PC without a battery.
    /// </summary>
    private void RenderBatteryTabContent(Grid container, BatteryReportParser.Report report)
    {
        bool fr = _lang == "fr";
        // loading must be computed before the Clear below. After it the container is always empty,
        // and every null report would look like the loading state.
        bool loading = report == null && container.Children.Count == 0;
        container.Children.Clear();
        var panel = new StackPanel();
        // panel is attached first and filled afterwards, so each early return still leaves the
        // header and its note on screen.
        container.Children.Add(panel);
        panel.Children.Add(BuildAdvSectionHeader(fr ? "SANTÉ DE LA BATTERIE" : "BATTERY HEALTH",
            fr ? JargonRichLine(12, "Rapport de Windows : capacité d'origine face à la capacité actuelle (usure), ", ("cycles", "cycle"), " de charge et ", ("autonomie", "autonomie"), " estimée.")
               : JargonRichLine(12, "Windows' report: design capacity against current capacity (wear), charge ", ("cycles", "cycle"), " and estimated ", ("autonomy", "autonomie"), ".")));

        if (loading)
        {
            panel.Children.Add(BuildAdvNoteCard(fr ? "Windows prépare le rapport de batterie (powercfg)…" : "Windows is preparing the battery report (powercfg)…"));
            return;
        }
        if (report == null)
        {
            panel.Children.Add(BuildAdvNoteCard(fr
                ? "Aucune batterie détectée. C'est normal sur un PC fixe : il est alimenté directement par le secteur, il n'y a donc ni usure ni autonomie à mesurer. Sur un portable, cela veut dire que Windows n'a pas pu produire son rapport de batterie (batterie retirée ou non reconnue)."
                : "No battery detected. That's normal on a desktop PC: it runs straight from the mains, so there is no wear or autonomy to measure. On a laptop, it means Windows could not produce its battery report (battery removed or not recognised)."));
            return;
        }

        // Same bands as the battery card: health under 60 % is critical, under 80 % a warning.
        double? wear = report.WearPercent;
        // Worked cases: a wear of 15 gives ok, 25 gives warn, 45 gives crit, and a null wear gives
        // info. Exactly 20 is still ok and exactly 40 still warn.
        string wearSeverity = wear == null ? "info" : wear > 40 ? "crit" : wear > 20 ? "warn" : "ok";
        var card = BuildAdvCard(20);
        var sp = new StackPanel();
        card.Child = sp;
        var ind = new WrapPanel { Margin = new Thickness(0, 0, 0, 6) };
        AddIndicator(ind, fr ? "Capacité d'origine" : "Design capacity", FormatMWh(report.DesignCapacityMWh), "ok",
            fr ? "Énergie que la batterie stockait neuve." : "Energy the battery held when new.");
        // Only the current capacity and the wear take the wear colour; design capacity, cycles and
        // autonomy always use ok.
        AddIndicator(ind, fr ? "Capacité actuelle" : "Full charge capacity", FormatMWh(report.FullChargeCapacityMWh), wearSeverity,
            fr ? "Énergie qu'elle stocke aujourd'hui, chargée à 100 %." : "Energy it holds today when charged to 100%.");
        // Rounded to a whole percent: a wear of 24.6 shows "25 %".
        AddIndicator(ind, fr ? "Usure" : "Wear", wear == null ? "—" : wear.Value.ToString("0") + " %", wearSeverity,
            fr ? "Part de la capacité d'origine perdue. Au-delà de 20 % l'autonomie baisse nettement, au-delà de 40 % la batterie est à remplacer."
               : "Share of the design capacity lost. Above 20% runtime drops noticeably, above 40% the battery needs replacing.");
        // A missing cycle count shows a dash.
        AddIndicator(ind, fr ? "Cycles" : "Cycles", report.CycleCount?.ToString() ?? "—", "ok",
            fr ? "Cycles de charge complets. Une batterie de portable est prévue pour 300 à 1000 cycles." : "Full charge cycles. A laptop battery is designed for 300 to 1000 cycles.");
        // Hours come from TotalHours truncated, minutes from the Minutes part. 3 h 5 min shows "3
        // h 05", and 26 h 30 min shows "26 h 30" instead of wrapping into days.
        AddIndicator(ind, fr ? "Autonomie estimée" : "Estimated autonomy",
            report.EstimatedAutonomy is TimeSpan a ? (int)a.TotalHours + " h " + a.Minutes.ToString("00") : "—", "ok",
            fr ? "Estimation de Windows en usage actif, batterie pleine." : "Windows' estimate in active use, on a full battery.");
        sp.Children.Add(ind);

        // The remaining share is 100 minus wear, rounded, so a wear of 23.4 gives "77 %". The text
        // colour follows wearSeverity, so a null wear uses the info colour.
        string verdict = wear == null
            ? (fr ? "La batterie ne donne pas sa capacité d'origine : l'usure ne peut pas être calculée." : "The battery doesn't report its design capacity: wear can't be computed.")
            : fr ? $"Ta batterie garde {100 - wear.Value:0} % de sa capacité d'origine." : $"Your battery keeps {100 - wear.Value:0}% of its design capacity.";
        sp.Children.Add(new TextBlock
        {
            Text = verdict,
            FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 13,
            Foreground = new SolidColorBrush(SeverityColor(wearSeverity)),
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(card);

        // With no usage entries, the second card is left out entirely.
        if (report.RecentUsage.Count == 0) return;
        var usage = BuildAdvCard(16);
        var usageSp = new StackPanel();
        usage.Child = usageSp;
        usageSp.Children.Add(BuildAdvSectionHeader(fr ? "UTILISATION RÉCENTE" : "RECENT USAGE"));
        // The newest changes of state first, at most a dozen.
        foreach (var u in report.RecentUsage.OrderByDescending(u => u.Start).Take(12))
        {
            var row = new Grid { Margin = new Thickness(0, 0, 0, 4) };
            // Four fixed columns for the four cells: the time gets 150, the state takes the rest,
            // the power source 90 and the remaining charge 60.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            // In this custom format the slash becomes the current culture's date separator, and
            // the year is left out.
            string[] cells =
            {
                u.Start.ToString("dd/MM HH:mm"),
                UsageStateLabel(u.State, fr),
                u.OnBattery ? (fr ? "Sur batterie" : "On battery") : (fr ? "Secteur" : "AC power"),
                u.RemainingPercent is double pct ? pct.ToString("0") + " %" : "—"
            };
            // Cell i goes into column i, so the array's order must match the column definitions
            // above.
            for (int i = 0; i < cells.Length; i++)
            {
                var cell = new TextBlock
                {
                    Text = cells[i],
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 11,
                    Foreground = new SolidColorBrush(Color.FromArgb(200, 198, 230, 240))
                };
                Grid.SetColumn(cell, i);
                row.Children.Add(cell);
            }
            usageSp.Children.Add(row);
        }
        panel.Children.Add(usage);
    }

    // Exemple : 52 480 mWh donne « 52,5 Wh » (séparateur décimal de la culture courante).
    private static string FormatMWh(long mWh) => mWh > 0 ? (mWh / 1000.0).ToString("0.0") + " Wh" : "—";

    /// <summary>The report's entry types; any other type is shown as Windows writes it.</summary>
    private static string UsageStateLabel(string state, bool fr)
    {
        // Matching is exact and case-sensitive. Any other string is returned unchanged, and a null
        // state comes back as null.
        switch (state)
        {
            case "Active": return fr ? "Actif" : "Active";
            case "Suspend": return fr ? "Veille" : "Sleep";
            case "ConnectedStandby": return fr ? "Veille connectée" : "Connected standby";
            case "ReportGenerated": return fr ? "Rapport généré" : "Report generated";
            default: return state;
        }
    }
}

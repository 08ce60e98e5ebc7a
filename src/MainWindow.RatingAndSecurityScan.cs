/*
 * Builds two modal dialogs entirely in code, a five-star rating prompt and an analysis relevance
 * prompt, and runs a background Defender quick scan for the Security detail panel. Each dialog is
 * a borderless, transparent window owned by the main window and shown with ShowDialog, and its
 * vote or answer lives in local variables captured by the event lambdas. The rating is sent
 * through RatingService or deferred, and relevance answers are logged through RelevanceService.
 * The scan methods share the _scanProgress, _scanCts and _securityInfo fields: StartSecurityScan
 * creates the token, pushes progress into the panel, and on completion rereads security status and
 * refreshes the panel and protection pill, while the cancel and exit methods act on the same token
 * source.
 */
using DiagHubv2.Models;
using DiagHubv2.Services;
using System;
using System.Threading;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.IO.Compression;
using System.Threading.Tasks;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        // ==================== Notation de l'application ====================
        private void ShowRateDiagHubDialog()
        {
            // Only the exact value "fr" selects French text; any other language value falls back
            // to English.
            bool fr = _lang == "fr";
            // état du vote 1-5, partagé entre les handlers via closure
            int rating = 0;
            // Filled by the star loop below; paint indexes all five entries, so it must not run
            // before that loop completes.
            TextBlock[] starTbs = new TextBlock[5];
            // The lit colour is opaque and the unlit one has alpha 0x6E, so unselected stars
            // appear dimmed.
            Brush on = new SolidColorBrush(Color.FromRgb(0xF5, 0xC8, 0x32));
            Brush off = new SolidColorBrush(Color.FromArgb(0x6E, 0x96, 0xC8, 0xD7));

            // No chrome and a transparent background let the rounded borders define the visible
            // shape; the width is fixed and the height follows the content.
            var win = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Background = Brushes.Transparent,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
                Width = 460,
                SizeToContent = SizeToContent.Height
            };

            var card = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(0x0B, 0x16, 0x26)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x78, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(34, 30, 34, 28),
                Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 34, ShadowDepth = 0, Opacity = 0.7 }
            };
            var sp = new StackPanel();
            card.Child = sp;

            // Titre
            sp.Children.Add(new TextBlock
            {
                Text = fr ? "Noter DiagHub" : "Rate DiagHub",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 24, FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 6)
            });
            // Accroche
            sp.Children.Add(new TextBlock
            {
                Text = fr ? "Ton avis en une seconde, ça aide vraiment." : "Your rating in one second, it really helps.",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromArgb(0xBE, 0xC5, 0xF2, 0xFB)),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 16)
            });

            // Ligne des étoiles
            Action<int> paint = r =>
            {
                // Stars whose index is below r are lit. For example, r = 3 lights indices 0, 1 and
                // 2, and r = 0 leaves all five unlit.
                for (int i = 0; i < 5; i++)
                {
                    starTbs[i].Foreground = i < r ? on : off;
                }
            };
            TextBlock statusTb = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(0xC8, 0xC5, 0xF2, 0xFB)),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 2, 0, 0),
                Visibility = Visibility.Collapsed
            };
            // Commits the vote used by the send button and hides any earlier status message.
            Action<int> setRating = newRating =>
            {
                rating = newRating;
                paint(rating);
                statusTb.Visibility = Visibility.Collapsed;
            };

            // Etoiles: survol pour prévisualiser, clic pour fixer la note
            StackPanel stars = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 18) };
            for (int i = 0; i < 5; i++)
            {
                // The rank is copied on each pass because a for-loop variable is shared by every
                // closure. Without the copy, all five handlers would see the final value of i.
                int rank = i + 1;
                TextBlock star = new TextBlock
                {
                    Text = "\u2606",
                    FontFamily = new FontFamily("Segoe UI Symbol"),
                    FontSize = 40,
                    Foreground = off,
                    Margin = new Thickness(5, 0, 5, 0),
                    Cursor = Cursors.Hand
                };
                // Hovering previews the rank, leaving repaints the committed rating, and clicking
                // commits the rank. A preview therefore never changes the vote unless the star is
                // clicked.
                star.MouseEnter += (s, e) => paint(rank);
                star.MouseLeave += (s, e) => paint(rating);
                star.MouseLeftButtonUp += (s, e) => setRating(rank);
                starTbs[i] = star;
                stars.Children.Add(star);
            }
            sp.Children.Add(stars);
            sp.Children.Add(statusTb);
            // The rating is still 0 here, so all stars start unlit.
            paint(rating);

            var btn = new Button
            {
                Cursor = Cursors.Hand,
                Background = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(16, 11, 16, 11),
                Margin = new Thickness(0, 8, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Content = new TextBlock
                {
                    Text = fr ? "Envoyer ma note" : "Send my rating",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 15, FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(Color.FromRgb(0x07, 0x0E, 0x16)),
                    HorizontalAlignment = HorizontalAlignment.Center
                }
            };
            btn.Template = CreateRoundedButtonTemplate(Color.FromRgb(0x22, 0xD3, 0xEE));
            sp.Children.Add(btn);
            // "Plus tard" : fermeture sans enregistrer de vote
            TextBlock laterLink = new TextBlock
            {
                Text = fr ? "Plus tard" : "Later",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(0x8C, 0xC5, 0xF2, 0xFB)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // Unlike Escape, this path records the deferral before closing.
            laterLink.MouseLeftButtonUp += (s, e) =>
            {
                // Plus tard: memorise le report au lieu de reproposer a chaque lancement
                RatingService.SetRatingDefer();
                win.Close();
            };
            sp.Children.Add(laterLink);
            btn.Click += async (s, e) =>
            {
                // Clicking before any star is chosen (rating 0) does nothing and shows no message.
                if (rating < 1 || rating > 5) { return; }
                // Any result other than Ok shows the fallback thank-you, so the user sees a
                // message either way.
                var res = await RatingService.SubmitRatingWithMinimalChannelAsync(rating);
                if (res == RatingSendResult.Ok)
                {
                    statusTb.Text = fr ? "Merci pour ton avis." : "Thanks for your rating.";
                }
                else
                {
                    statusTb.Text = fr ? "Envoi impossible pour le moment. Merci quand même." : "Could not send right now. Thanks anyway.";
                }
                statusTb.Visibility = Visibility.Visible;
                // Disabling the button blocks a second submission during the 1.1-second pause
                // before the window closes.
                btn.IsEnabled = false;
                await Task.Delay(1100);
                win.Close();
            };

            // The outer border adds a 4-pixel frame around the card with its own corner radius.
            var wrap = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(0x04, 0x09, 0x10)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x8C, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(4),
                Child = card
            };
            win.Content = wrap;
            // Escape closes the dialog without submitting a rating or recording a deferral.
            win.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape) { win.Close(); return; }
            };
            // Blocks until the dialog closes, while the rating submission runs asynchronously
            // inside the button handler.
            win.ShowDialog();
        }

        // ==================== Recueil du ressenti utilisateur ====================
        // Modale demandant si le résultat de l'analyse est pertinent.
        internal void ShowRelevanceModal()
        {
            // Same borderless, transparent, owner-centred setup as the rating dialog, but 520
            // pixels wide.
            var win = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Background = Brushes.Transparent,
                SizeToContent = SizeToContent.Height,
                Width = 520,
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // Fond en dégradé radial
            var grad = new RadialGradientBrush
            {
                GradientOrigin = new System.Windows.Point(0.5, 0.0),
                Center = new System.Windows.Point(0.5, 0.0),
                RadiusX = 1.1,
                RadiusY = 1.1
            };
            // The radial origin sits at top centre, so the lighter colour starts at the top edge
            // and fades to the darker one.
            grad.GradientStops.Add(new GradientStop(Color.FromRgb(0x0B, 0x16, 0x22), 0.0));
            grad.GradientStops.Add(new GradientStop(Color.FromRgb(0x04, 0x07, 0x0D), 1.0));

            var card = new Border
            {
                Background = grad,
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x96, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(28, 22, 28, 22),
                Effect = new DropShadowEffect { Color = Color.FromRgb(0x22, 0xD3, 0xEE), BlurRadius = 22, ShadowDepth = 0, Opacity = 0.35 }
            };
            // The stack holds the header bar, the question, the main answer row and the hidden
            // direction row, in that order.
            var sp = new StackPanel();

            // Étiquette mono cyan
            Grid bar = new Grid();
            // The star column takes the remaining width for the tag, and the auto column sizes to
            // the close button at the right.
            bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            TextBlock tag = new TextBlock
            {
                Text = "TON RESSENTI",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(tag, 0);
            bar.Children.Add(tag);
            Button close = new Button
            {
                Content = "✕",
                Width = 26, Height = 26,
                Background = Brushes.Transparent,
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x40, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                Foreground = new SolidColorBrush(Color.FromRgb(0x95, 0xC8, 0xD7)),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                Cursor = Cursors.Hand
            };
            // Closing with the cross logs no answer.
            close.Click += (s, e) => win.Close();
            Grid.SetColumn(close, 1);
            bar.Children.Add(close);
            sp.Children.Add(bar);

            sp.Children.Add(new TextBlock
            {
                Text = "Selon toi, le résultat de cette analyse est-il pertinent ?",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 16,
                FontWeight = FontWeights.Normal,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 22, 0, 18)
            });

            // Trois réponses primaires
            var btnRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Stretch, Margin = new Thickness(0, 0, 0, 0) };
            // Sous-question « Le score est : », masquée par défaut
            var subRow = new StackPanel { Margin = new Thickness(0, 18, 0, 0), Visibility = Visibility.Collapsed };
            // "Yes" and "Mixed" are logged and close the window immediately.
            btnRow.Children.Add(BuildRelevanceButton("Oui, ça correspond", Color.FromRgb(0x34, 0xD3, 0x99), (s, e) =>
            {
                RelevanceService.LogAnswerFireAndForget(RelevanceAnswer.Yes);
                win.Close();
            }));
            btnRow.Children.Add(BuildRelevanceButton("Mitigé", Color.FromRgb(0xF5, 0x9E, 0x0B), (s, e) =>
            {
                RelevanceService.LogAnswerFireAndForget(RelevanceAnswer.Mixed);
                win.Close();
            }));
            // "No" logs nothing by itself. It only swaps the rows, and the answer is logged once a
            // direction is picked. If the window is closed at that stage, no answer is recorded.
            btnRow.Children.Add(BuildRelevanceButton("Non, le score me semble faux", Color.FromRgb(0xEF, 0x44, 0x44), (s, e) =>
            {
                // « Non » déroulé en sous-question « Le score est : Trop élevé / Trop bas »
                btnRow.Visibility = Visibility.Collapsed;
                subRow.Visibility = Visibility.Visible;
            }));
            sp.Children.Add(btnRow);

            subRow.Children.Add(new TextBlock
            {
                Text = "Le score est :",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(0xDC, 0xF0, 0xFC)),
                Margin = new Thickness(0, 0, 0, 10)
            });
            var subBtns = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Stretch };
            // Each "No" answer is logged together with a direction, High for this button and Low
            // for the next.
            subBtns.Children.Add(BuildRelevanceButton("Trop élevé", Color.FromRgb(0xEF, 0x44, 0x44), (s, e) =>
            {
                RelevanceService.LogAnswerFireAndForget(RelevanceAnswer.No, RelevanceDirection.High);
                win.Close();
            }));
            subBtns.Children.Add(BuildRelevanceButton("Trop bas", Color.FromRgb(0x60, 0xA5, 0xFA), (s, e) =>
            {
                RelevanceService.LogAnswerFireAndForget(RelevanceAnswer.No, RelevanceDirection.Low);
                win.Close();
            }));
            subRow.Children.Add(subBtns);
            sp.Children.Add(subRow);

            card.Child = sp;
            win.Content = card;
            // Escape closes without logging, the same as the cross button.
            win.KeyDown += (s, e) => { if (e.Key == Key.Escape) { win.Close(); } };
            win.ShowDialog();
        }

        /// <summary>
        /// The accent colour is used at alpha 0x14 for the background, 0x2D on hover and 0xB4 for
        /// the border. The right margin of 8 spaces the buttons in their horizontal row.
        /// </summary>
        private Button BuildRelevanceButton(string label, Color accent, RoutedEventHandler onClick)
        {
            var btn = new Button
            {
                Content = label,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                Background = new SolidColorBrush(Color.FromArgb(0x14, accent.R, accent.G, accent.B)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0xB4, accent.R, accent.G, accent.B)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(14, 9, 14, 9),
                Margin = new Thickness(0, 0, 8, 0),
                Cursor = Cursors.Hand
            };
            // The template binds the background to the button, so the hover handlers below are
            // visible through it.
            btn.Template = CreateRoundedRelevanceTemplate();
            btn.Click += onClick;
            btn.MouseEnter += (s, e) => { btn.Background = new SolidColorBrush(Color.FromArgb(0x2D, accent.R, accent.G, accent.B)); };
            // Leaving the button restores the resting alpha of 0x14 with the same accent.
            btn.MouseLeave += (s, e) => { btn.Background = new SolidColorBrush(Color.FromArgb(0x14, accent.R, accent.G, accent.B)); };
            return btn;
        }

        /// <summary>
        /// Replaces the default button chrome with a Border whose background, border brush,
        /// thickness and padding are bound to the templated button. The corner radius is fixed at
        /// 3. The template has no triggers, so the only hover feedback comes from the handlers in
        /// BuildRelevanceButton.
        /// </summary>
        private static ControlTemplate CreateRoundedRelevanceTemplate()
        {
            var tpl = new ControlTemplate(typeof(Button));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            border.SetBinding(Border.BorderBrushProperty, new System.Windows.Data.Binding("BorderBrush") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            border.SetBinding(Border.BorderThicknessProperty, new System.Windows.Data.Binding("BorderThickness") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            border.SetBinding(Border.PaddingProperty, new System.Windows.Data.Binding("Padding") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            // The content is centred both ways inside the padded border.
            content.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            content.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            border.AppendChild(content);
            tpl.VisualTree = border;
            return tpl;
        }

        /// <summary>
        /// Demarre le scan antivirus rapide en arriere-plan (non bloquant) et suit sa
        /// progression dans le panneau de detail Securite s'il est ouvert.
        /// </summary>
        internal void StartSecurityScan()
        {
            // Ne pas relancer si un scan est deja en cours
            if (_scanProgress.State == ScanState.Scanning
                || _scanProgress.State == ScanState.Starting
                || _scanProgress.State == ScanState.Cancelling)
            {
                // Starting, Scanning and Cancelling block a new run; any other state allows a
                // restart.
                return;
            }
            // Sans protection Defender active, le scan rapide n'est pas disponible.
            if (!SecurityScanService.IsDefenderActiveProtection(_securityInfo))
            {
                // Recording NotAvailable and refreshing the panel lets the open Security panel
                // show why no scan started.
                _scanProgress = new ScanProgress { State = ScanState.NotAvailable };
                RefreshSecurityDetailIfOpen();
                return;
            }

            // A fresh token source is created for each run, and the cancel and exit methods act on
            // whichever one is current.
            _scanCts = new CancellationTokenSource();
            // Setting Starting before launching makes a repeated call during startup hit the early
            // return above.
            _scanProgress = new ScanProgress { State = ScanState.Starting, Percent = 0 };
            RefreshSecurityDetailIfOpen();
            // Progress<T> posts each report to the synchronization context captured here, so each
            // report replaces the shared state and redraws the panel.
            var progress = new Progress<ScanProgress>(p =>
            {
                _scanProgress = p;
                RefreshSecurityDetailIfOpen();
            });
            var token = _scanCts.Token;
            // Une fois le scan termine, les infos securite sont relues pour refleter son resultat.
            SecurityScanService.StartQuickScanAsync(progress, token).ContinueWith(t =>
            {
                // Dispatcher.Invoke moves the completion handling onto the window's thread, where
                // the fields and UI elements are updated.
                this.Dispatcher.Invoke(() =>
                {
                    // A faulted task becomes Failed with the base exception message, falling back
                    // to "erreur". A null result also becomes Failed. Otherwise the service's
                    // final progress is kept.
                    _scanProgress = t.IsFaulted ? new ScanProgress { State = ScanState.Failed, Message = t.Exception?.GetBaseException().Message ?? "erreur" } : (t.Result ?? new ScanProgress { State = ScanState.Failed });
                    // Records when the final result became visible.
                    _scanResultShownAt = DateTime.Now;
                    // Relit les infos securite apres le scan.
                    try
                    {
                        // Exceptions are swallowed and a null status is ignored, so the previous
                        // _securityInfo stays in place when the reread fails.
                        var fresh = SecurityService.GetSecurityStatus();
                        if (fresh != null) { _securityInfo = fresh; }
                    }
                    catch { }
                    RefreshSecurityDetailIfOpen();
                    // The protection pill is updated after _securityInfo may have changed.
                    UpdateProtectionPill();
                });
            });
        }

        /// <summary>
        /// Annule le scan antivirus en cours.
        /// </summary>
        internal void CancelSecurityScan()
        {
            // Cancel is wrapped so that an already-disposed token source cannot throw here.
            try { _scanCts?.Cancel(); } catch { }
            // The last percentage is kept so the progress display does not jump back to zero. When
            // the scan task ends, the continuation in StartSecurityScan replaces this state.
            _scanProgress = new ScanProgress { State = ScanState.Cancelling, Percent = _scanProgress.Percent };
            RefreshSecurityDetailIfOpen();
        }

        /// <summary>
        /// Annule et libère les ressources du scan de sécurité (cleanup exit).
        /// </summary>
        internal void DisposeSecurityScanOnExit()
        {
            // Cancel runs before Dispose so a running scan sees the request.
            try { _scanCts?.Cancel(); } catch { }
            try { _scanCts?.Dispose(); } catch { }
            // Clearing the field makes any later cancel call a no-op through the null-conditional
            // operator.
            _scanCts = null;
        }

        // ==================== Rafraîchissement local de la carte Sécurité ====================
        // Recalcule le contenu du panneau de détail Securite s'il est ouvert.
        // Appele pendant et apres le scan rapide Defender.
        private void RefreshSecurityDetailIfOpen()
        {
            // Does nothing when the detail panel is absent or hidden, so progress reports arriving
            // with the panel closed are cheap.
            if (DetailPanel == null || DetailPanel.Visibility != Visibility.Visible) return;
            // The rebuild happens only while the Security detail is the one shown, so other detail
            // views are never overwritten by scan updates.
            if (DetailContent != null && _securityDetailOpen)
                BuildSecurityDetailContent();
        }
    }
}

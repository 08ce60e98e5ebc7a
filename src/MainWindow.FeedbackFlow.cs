/*
 * Builds the exit-survey choice tiles and moves the survey through its steps. It also runs the
 * feedback overlay: opening and resetting it, counting characters, validating the message and
 * optional reply email, attaching one image, and sending through FeedbackService. While a send is
 * in flight, the _feedbackSending flag and the disabled buttons block any second send. A
 * successful send leaves them locked until ShowFeedbackOverlay resets them on the next open. The
 * last part builds glossary "jargon" inlines: dotted-underlined hyperlinks with a rich tooltip
 * that log the click and open the glossary page. JargonRichLine mixes these with plain text into
 * one TextBlock.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DiagHubv2.Services;
using Microsoft.Win32;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        #region Exit survey

        /// <summary>
        /// Builds a 180×130 tile tinted with the choice's accent colour: alpha 28 for the fill and
        /// 160 for the border. The render origin is the centre, so the hover scale grows evenly on
        /// all sides instead of from the top-left corner.
        /// </summary>
        private Border BuildBigChoiceButton(EsChoice c)
        {
            var border = new Border
            {
                Width = 180,
                Height = 130,
                Margin = new Thickness(6, 0, 6, 0),
                CornerRadius = new CornerRadius(6),
                Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(28, c.Accent.R, c.Accent.G, c.Accent.B)),
                BorderBrush = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(160, c.Accent.R, c.Accent.G, c.Accent.B)),
                BorderThickness = new Thickness(1),
                Cursor = Cursors.Hand,
                RenderTransformOrigin = new Point(0.5, 0.5),
            };
            // This single ScaleTransform is captured by both mouse handlers, so enter and leave
            // animate the same object and each new animation replaces the previous one.
            var scale = new System.Windows.Media.ScaleTransform(1, 1);
            border.RenderTransform = scale;

            var content = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            content.Children.Add(new TextBlock
            {
                Text = c.Emoji,
                FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji"),
                FontSize = 36,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 10),
            });
            content.Children.Add(new TextBlock
            {
                Text = c.Label,
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                FontWeight = FontWeights.Medium,
                Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0xF0, 0xFC, 0xFF)),
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 160,
            });
            border.Child = content;

            // On hover the fill alpha rises from 28 to 60 and a zero-depth shadow in the accent
            // colour gives a glow around the tile.
            border.MouseEnter += (_, __) =>
            {
                border.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(60, c.Accent.R, c.Accent.G, c.Accent.B));
                border.Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = c.Accent,
                    BlurRadius = 16,
                    ShadowDepth = 0,
                    Opacity = 0.55,
                };
                // Grows from 1 to 1.05 over 150 ms with an ease-out curve. The same animation
                // object drives both axes, so X and Y stay equal throughout.
                var anim = new System.Windows.Media.Animation.DoubleAnimation(1, 1.05,
                    new Duration(TimeSpan.FromMilliseconds(150)))
                {
                    EasingFunction = new System.Windows.Media.Animation.CubicEase
                    { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }
                };
                scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, anim);
                scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, anim);
            };
            // Restores alpha 28 and removes the glow. The shrink animation starts explicitly at
            // 1.05, so leaving halfway through the grow first jumps to 1.05, then eases back to 1.
            border.MouseLeave += (_, __) =>
            {
                border.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(28, c.Accent.R, c.Accent.G, c.Accent.B));
                border.Effect = null;
                var anim = new System.Windows.Media.Animation.DoubleAnimation(1.05, 1,
                    new Duration(TimeSpan.FromMilliseconds(150)));
                scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, anim);
                scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, anim);
            };

            // The action runs on button release. Any exception from the choice's OnClick is caught
            // and ignored, so a failing choice leaves the survey window open.
            border.MouseLeftButtonUp += (_, __) =>
            {
                try { c.OnClick(); }
                catch { }
            };

            return border;
        }

        /// <summary>
        /// Advances the step counter. Reaching 4 ends the survey through FinishAndCloseApp instead
        /// of rendering; for example, going from step 3 to 4 closes the app, while any lower value
        /// re-renders the current step.
        /// </summary>
        private void NextStep()
        {
            _esStep++;
            if (_esStep >= 4) { FinishAndCloseApp(); return; }
            RenderCurrentStep();
        }
        #endregion

        // ===== Bouton SIGNALER dans le titlebar (mode Brand) + overlay de saisie =====
        private void BtnSignaler_Click(object sender, RoutedEventArgs e)
        {
            ShowFeedbackOverlay();
        }

        /// <summary>
        /// The bottom button and the title-bar button share the same entry point, so both open an
        /// identically reset overlay.
        /// </summary>
        private void BtnSignalerBottom_Click(object sender, RoutedEventArgs e)
        {
            ShowFeedbackOverlay();
        }

        /// <summary>
        /// Each call resets every field, the attached image and the sending flag, so nothing from a
        /// previous session or a completed send carries over into the new one.
        /// </summary>
        internal void ShowFeedbackOverlay()
        {
            // Only the exact value "fr" selects French; any other language code falls back to the
            // English texts.
            var fr = _lang == "fr";
            // Remplir le combo première fois seulement (les traductions ne changent pas en cours de session).
            if (FeedbackZoneCombo.Items.Count == 0)
            {
                // Each item keeps the zone Key in Tag, and the send handler reads that Tag back as
                // the zone. The label is display-only, in the language active at the first fill.
                foreach (var z in FeedbackZones)
                {
                    var it = new ComboBoxItem
                    {
                        Content = fr ? z.LabelFr : z.LabelEn,
                        Tag = z.Key,
                    };
                    FeedbackZoneCombo.Items.Add(it);
                }
                // The first zone is preselected so the combo never starts empty.
                FeedbackZoneCombo.SelectedIndex = 0;
            }
            // Reset propre sans toucher aux items
            FeedbackTextBox.Text = "";
            FeedbackEmailBox.Text = "";
            FeedbackImagePath.Text = fr ? "Aucune image sélectionnée" : "No image selected";
            BtnFeedbackRemoveImage.Visibility = Visibility.Collapsed;
            FeedbackStatus.Visibility = Visibility.Collapsed;
            // Clearing the flag here is what unlocks sending again after a successful send, since
            // success leaves it set to true.
            _feedbackImagePath = null;
            _feedbackSending = false;
            BtnFeedbackSend.IsEnabled = true;
            BtnFeedbackCancel.IsEnabled = true;
            // Called directly because on the first open the TextChanged handler is attached only
            // below, so clearing the text would not refresh the counter by itself.
            UpdateFeedbackCharCount();

            // Localisation texte dynamique
            FeedbackHeaderTitle.Text = fr ? "FAIRE UN RETOUR" : "SEND FEEDBACK";
            FeedbackTextLabel.Text = fr ? "DÉCRIS TON RETOUR" : "DESCRIBE YOUR FEEDBACK";
            FeedbackEmailLabel.Text = fr ? "EMAIL (OPTIONNEL)" : "EMAIL (OPTIONAL)";
            FeedbackThankYou.Text = fr
                ? "Merci de prendre le temps de nous écrire. Chaque retour, même court, a un impact direct sur les prochaines versions : je les lis tous personnellement."
                : "Thank you for writing to us. Every piece of feedback, even short, directly shapes upcoming versions: I read them all personally.";
            FeedbackSubtitle.Text = fr
                ? "Aucune info perso n'est envoyée sans ton accord.  ·  Astuce : F12 ou Imp.écr capture l'écran (Documents\\DiagHub\\Captures), à joindre ci-dessous."
                : "No personal info is sent without your consent.  ·  Tip: F12 or PrtScn captures the screen (Documents\\DiagHub\\Captures), attach it below.";
            FeedbackCaptureHint.Text = fr
                ? "Astuce : presse F12 ou Imp.écr pour capturer ton écran, puis « Parcourir… » (le dossier de tes captures s'ouvre directement).  ·  Voir le guide ›"
                : "Tip: press F12 or PrtScn to capture your screen, then \"Browse…\" (your screenshots folder opens straight away).  ·  See the guide ›";
            FeedbackCaptureHint.Cursor = System.Windows.Input.Cursors.Hand;
            // Removing before adding keeps exactly one subscription however many times the overlay
            // opens; removing a handler that is not attached does nothing.
            FeedbackCaptureHint.MouseLeftButtonUp -= FeedbackCaptureHint_Click;
            FeedbackCaptureHint.MouseLeftButtonUp += FeedbackCaptureHint_Click;
            FeedbackTextBox.TextChanged -= FeedbackTextBox_TextChanged;
            FeedbackTextBox.TextChanged += FeedbackTextBox_TextChanged;

            // Opacity is set to 0 first and then animated to 1 over 200 ms. The new animation also
            // replaces the value held at 0 by the previous fade-out.
            FeedbackOverlay.Visibility = Visibility.Visible;
            FeedbackOverlay.Opacity = 0;
            FeedbackOverlay.BeginAnimation(OpacityProperty,
                new System.Windows.Media.Animation.DoubleAnimation(0, 1,
                    new Duration(TimeSpan.FromMilliseconds(200))));
            // Focus goes to the message box so the user can type immediately.
            FeedbackTextBox.Focus();
        }

        // Guide « Trouver ta capture d'écran ».
        private void FeedbackCaptureHint_Click(object sender, MouseButtonEventArgs e)
        {
            ShowCaptureGuide();
        }

        /// <summary>
        /// Clears the capture coach, then fades out from 1 to 0 over 180 ms. The overlay is
        /// collapsed only when the fade completes, so it stays visible and clickable during the
        /// fade.
        /// </summary>
        internal void HideFeedbackOverlay()
        {
            ClearCaptureCoach(true);
            var anim = new System.Windows.Media.Animation.DoubleAnimation(1, 0,
                new Duration(TimeSpan.FromMilliseconds(180)));
            anim.Completed += (_, __) => FeedbackOverlay.Visibility = Visibility.Collapsed;
            FeedbackOverlay.BeginAnimation(OpacityProperty, anim);
        }

        private void BtnCloseFeedback_Click(object sender, RoutedEventArgs e)
        {
            HideFeedbackOverlay();
        }

        private void FeedbackTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateFeedbackCharCount();
        }

        /// <summary>
        /// Counts the raw, untrimmed length, while the send handler trims first. For example, 1998
        /// characters plus 3 trailing spaces shows 2001 in amber, yet the send still accepts the
        /// 1998 trimmed characters.
        /// </summary>
        private void UpdateFeedbackCharCount()
        {
            int n = FeedbackTextBox.Text?.Length ?? 0;
            FeedbackCharCount.Text = n + " / 2000";
            // Above 2000 the counter turns the same amber used for error statuses; otherwise it
            // uses a translucent muted cyan.
            if (n > 2000)
            {
                FeedbackCharCount.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0xFB, 0xBF, 0x24));
            }
            else
            {
                FeedbackCharCount.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(0x60, 0xA6, 0xC8, 0xD7));
            }
        }

        /// <summary>Validation email souple :
        /// il faut un @ avec un point après.</summary>
        private static bool LooksLikeEmail(string s)
        {
            // Returns false for null or empty input before any index arithmetic runs.
            if (string.IsNullOrEmpty(s)) return false;
            // Rejects anything longer than 200 characters or containing a space character.
            if (s.Length > 200 || s.Contains(" ")) return false;
            // Only the first @ is examined. It must have at least one character before it and must
            // not be the last character, so "@b.c" and "a@" both fail.
            int at = s.IndexOf('@');
            if (at <= 0 || at == s.Length - 1) return false;
            int dot = s.IndexOf('.', at);
            return dot > at && dot < s.Length - 1;
        }

        /// <summary>
        /// Choosing an image clears the capture coach and opens the dialog in the captures folder.
        /// Cancelling the dialog returns without changing the current attachment.
        /// </summary>
        private void BtnFeedbackAttachImage_Click(object sender, RoutedEventArgs e)
        {
            ClearCaptureCoach(true);
            var fr = _lang == "fr";
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = fr ? "Choisir une image" : "Choose an image",
                Filter = fr
                    ? "Images (PNG, JPG)|*.png;*.jpg;*.jpeg"
                    : "Images (PNG, JPG)|*.png;*.jpg;*.jpeg",
                Multiselect = false,
                // Ouvrir directement le dossier des captures
                InitialDirectory = CapturesFolder(),
            };
            if (dlg.ShowDialog() != true) return;
            var path = dlg.FileName;
            try
            {
                // FileInfo.Length throws if the file is gone or unreadable; the catch below shows
                // that as a read error.
                var fi = new System.IO.FileInfo(path);
                // The limit is 2097152 bytes (2 × 1024 × 1024). An oversized pick shows an error
                // and keeps whatever image was attached before.
                if (fi.Length > 2097152) // 2 MB
                {
                    ShowFeedbackStatus(
                        fr ? "Image trop grosse (max 2 Mo). Choisis-en une plus petite." : "Image too large (max 2 MB). Pick a smaller one.",
                        isError: true);
                    return;
                }
                // Only the path and its file name are kept. Hiding the status clears an earlier
                // error, such as the too-large message.
                _feedbackImagePath = path;
                FeedbackImagePath.Text = System.IO.Path.GetFileName(path);
                BtnFeedbackRemoveImage.Visibility = Visibility.Visible;
                FeedbackStatus.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                ShowFeedbackStatus((fr ? "Erreur lecture image : " : "Image read error: ") + ex.Message, isError: true);
            }
        }

        /// <summary>
        /// Drops the attachment and restores the placeholder label; the status line is left as it
        /// is.
        /// </summary>
        private void BtnFeedbackRemoveImage_Click(object sender, RoutedEventArgs e)
        {
            var fr = _lang == "fr";
            _feedbackImagePath = null;
            FeedbackImagePath.Text = fr ? "Aucune image sélectionnée" : "No image selected";
            BtnFeedbackRemoveImage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clicks that arrive while a send is in flight, or after a successful send, return here
        /// immediately.
        /// </summary>
        private async void BtnFeedbackSend_Click(object sender, RoutedEventArgs e)
        {
            if (_feedbackSending) return;
            var fr = _lang == "fr";
            var type = "feedback";
            // Null text becomes empty and is trimmed before the length checks. For example, "
            // hello  " trims to 5 characters and is rejected as too short.
            var message = (FeedbackTextBox.Text ?? "").Trim();
            var replyEmail = (FeedbackEmailBox.Text ?? "").Trim();
            if (message.Length < 10)
            {
                ShowFeedbackStatus(fr ? "Décris ton retour (10 caractères minimum)." : "Describe your feedback (10 chars minimum).", isError: true);
                FeedbackTextBox.Focus();
                return;
            }
            if (message.Length > 2000)
            {
                ShowFeedbackStatus(fr ? "Texte trop long (max 2000 caractères)." : "Text too long (max 2000 chars).", isError: true);
                return;
            }
            // The email is optional: it is only checked when something remains after trimming.
            if (replyEmail.Length > 0 && !LooksLikeEmail(replyEmail))
            {
                ShowFeedbackStatus(
                    fr ? "L'adresse email semble incomplète. Vérifie le @ et le domaine."
                       : "The email looks incomplete. Check the @ and the domain.",
                    isError: true);
                FeedbackEmailBox.Focus();
                return;
            }
            // The zone falls back to "none" when nothing is selected or the selected item's Tag is
            // not a string.
            var zone = "none";
            if (FeedbackZoneCombo.SelectedItem is ComboBoxItem sel && sel.Tag is string zoneKey)
            {
                zone = zoneKey;
            }

            // The flag is set and both buttons are disabled before the await, so a click during
            // the request hits the guard and the overlay cannot be cancelled mid-send.
            _feedbackSending = true;
            BtnFeedbackSend.IsEnabled = false;
            BtnFeedbackCancel.IsEnabled = false;
            ShowFeedbackStatus(fr ? "Envoi en cours…" : "Sending…", isError: false);

            var isAdmin = IsAdmin();
            FeedbackService.SendResult res;
            try
            {
                res = await FeedbackService.SendAsync(
                    type,
                    zone,
                    message,
                    _feedbackImagePath,
                    isAdmin,
                    0,
                    replyEmail);
            }
            catch (Exception ex)
            {
                // An exception is turned into a failed result, so both paths share the same status
                // handling below.
                res = new FeedbackService.SendResult { Success = false, ErrorMessage = ex.Message };
            }

            // On success the flag stays true and the buttons stay disabled; only
            // ShowFeedbackOverlay unlocks them again.
            if (res.Success)
            {
                ShowFeedbackStatus(fr ? "✓ Merci ! Ton message a bien été envoyé." : "✓ Thanks! Your message was sent.", isError: false, isSuccess: true);
                // Fermer l'overlay automatiquement après 2 secondes
                var closeTimer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(2),
                };
                // Stopping the timer in its first tick makes it fire once, closing the overlay 2
                // seconds after the confirmation appears.
                closeTimer.Tick += (_, __) =>
                {
                    closeTimer.Stop();
                    HideFeedbackOverlay();
                };
                closeTimer.Start();
            }
            else
            {
                // On failure the controls are unlocked so the user can edit and retry. A null
                // ErrorMessage is replaced by a generic localized message.
                _feedbackSending = false;
                BtnFeedbackSend.IsEnabled = true;
                BtnFeedbackCancel.IsEnabled = true;
                ShowFeedbackStatus(res.ErrorMessage ?? (fr ? "Erreur inconnue." : "Unknown error."), isError: true);
            }
        }

        /// <summary>
        /// isSuccess takes precedence over isError: green for success, amber for errors, muted cyan
        /// for progress. The line is always made visible.
        /// </summary>
        private void ShowFeedbackStatus(string message, bool isError, bool isSuccess = false)
        {
            FeedbackStatus.Text = message;
            if (isSuccess)
            {
                FeedbackStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0x34, 0xD3, 0x99));
            }
            else if (isError)
            {
                FeedbackStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0xFB, 0xBF, 0x24));
            }
            else
            {
                FeedbackStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0x96, 0xC8, 0xD7));
            }
            FeedbackStatus.Visibility = Visibility.Visible;
        }
        // ===============================================================
        // Brand Glossary helpers  (jargon clickable + popup glossaire + usage logger)
        // ===============================================================

        /// <summary>Souligne pointillée discrète qu'on applique sur le terme cliquable, en cyan Brand.</summary>
        private static TextDecoration BuildDottedUnderline()
        {
            // The dash pattern is 1.4 on and 1.6 off, measured in multiples of the 1 px pen width.
            // The pen is offset 1 px below the underline position.
            var pen = new System.Windows.Media.Pen(
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xAA, 0x22, 0xD3, 0xEE)),
                1.0)
            {
                DashStyle = new System.Windows.Media.DashStyle(
                    new System.Windows.Media.DoubleCollection(new[] { 1.4, 1.6 }), 0),
            };
            return new TextDecoration
            {
                Location = TextDecorationLocation.Underline,
                Pen = pen,
                PenOffset = 1,
                PenOffsetUnit = TextDecorationUnit.Pixel,
                PenThicknessUnit = TextDecorationUnit.Pixel,
            };
        }

        /// <summary>
        /// Construit un terme cliquable (souligné pointillé + tooltip) qui affiche la fiche glossaire et logge le clic.
        /// Si <paramref name="glossaryKey"/> n'existe pas dans le dico, retourne un Run non-cliquable safe.
        /// </summary>
        internal Inline BuildJargonRun(string displayedText, string glossaryKey)
        {
            // With no glossary entry, the result is a plain Run with no link, no tooltip and no
            // click logging.
            var entry = Services.GlossaryService.Get(glossaryKey);
            if (entry == null)
            {
                // Fallback : pas de dico -> texte plain
                return new Run(displayedText);
            }

            // The dotted underline sits on the Run, and the hyperlink's own decorations are set to
            // null, so only one underline is drawn.
            var run = new Run(displayedText)
            {
                TextDecorations = new TextDecorationCollection { BuildDottedUnderline() },
            };
            var hyperlink = new Hyperlink(run)
            {
                Cursor = Cursors.Hand,
                TextDecorations = null,  // géré par le Run lui-même pour ne pas doubler
            };
            // Forcer la couleur héritée du parent (sinon le Hyperlink WPF rend bleu/violet)
            hyperlink.SetBinding(Hyperlink.ForegroundProperty,
                new System.Windows.Data.Binding("Foreground")
                {
                    RelativeSource = new System.Windows.Data.RelativeSource(
                        System.Windows.Data.RelativeSourceMode.FindAncestor)
                    { AncestorType = typeof(TextBlock) },
                });
            // Size and family come from the nearest TextBlock ancestor, so the link matches the
            // surrounding text instead of the Hyperlink defaults.
            hyperlink.SetBinding(TextElement.FontSizeProperty,
                new System.Windows.Data.Binding("FontSize")
                {
                    RelativeSource = new System.Windows.Data.RelativeSource(
                        System.Windows.Data.RelativeSourceMode.FindAncestor)
                    { AncestorType = typeof(TextBlock) },
                });
            hyperlink.SetBinding(TextElement.FontFamilyProperty,
                new System.Windows.Data.Binding("FontFamily")
                {
                    RelativeSource = new System.Windows.Data.RelativeSource(
                        System.Windows.Data.RelativeSourceMode.FindAncestor)
                    { AncestorType = typeof(TextBlock) },
                });

            // Tooltip JetBrains Mono cyan + visible plus longtemps (20 s)
            var isFr = _lang == "fr";
            // The tooltip is built once, in the language active at the moment the inline is
            // created.
            var tt = BuildJargonTooltip(entry, isFr);
            ToolTipService.SetToolTip(hyperlink, tt);
            // It appears after 150 ms, and after 200 ms when moving between tooltips.
            ToolTipService.SetInitialShowDelay(hyperlink, 150);
            ToolTipService.SetShowDuration(hyperlink, 20000);
            ToolTipService.SetBetweenShowDelay(hyperlink, 200);

            hyperlink.Click += (s, e) =>
            {
                // Marking the click handled stops the routed event from reaching the containers.
                e.Handled = true;
                // The click is logged before the page opens, so it is recorded even if
                // ShowGlossaryPage throws; that exception is ignored.
                Services.GlossaryUsageLogger.Log(glossaryKey, Services.GlossaryUsageLogger.SrcJargonClick);
                try { ShowGlossaryPage(glossaryKey); } catch { }
            };

            return hyperlink;
        }

        /// <summary>Surcharge rapide qui utilise le displayedText comme clé de glossaire (cas général).</summary>
        internal Inline BuildJargonRun(string displayedText)
        {
            // The displayed text doubles as the lookup key, so the two must match exactly. A
            // display form that differs from its key, such as an accented word, needs the
            // two-argument overload.
            return BuildJargonRun(displayedText, displayedText);
        }

        /// <summary>
        /// The icon (when present), term and definition are shown in both languages. The
        /// explanation and tips sections only appear in French because they read French-only
        /// fields.
        /// </summary>
        private ToolTip BuildJargonTooltip(Services.GlossaryEntry entry, bool fr)
        {
            var panel = new StackPanel { MaxWidth = 360 };
            if (!string.IsNullOrEmpty(entry.Icon))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = entry.Icon,
                    FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji"),
                    FontSize = 48,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 8),
                });
            }
            panel.Children.Add(new TextBlock
            {
                Text = entry.Term,
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                FontWeight = FontWeights.Medium,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0xD3, 0xEE)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 8),
            });
            panel.Children.Add(new TextBlock
            {
                Text = fr ? entry.Fr : entry.En,
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                LineHeight = 20,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xF0, 0xFC, 0xFF)),
                TextWrapping = TextWrapping.Wrap,
            });

            // Section "Pourquoi DiagHub te le montre"
            if (fr && !string.IsNullOrEmpty(entry.WhyDiagHub))
            {
                var separator = new Border
                {
                    Height = 1,
                    Background = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(0x50, 0x22, 0xD3, 0xEE)),
                    Margin = new Thickness(0, 10, 0, 8),
                };
                panel.Children.Add(separator);
                panel.Children.Add(new TextBlock
                {
                    Text = "POURQUOI DIAGHUB TE LE MONTRE",
                    FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 10,
                    FontWeight = FontWeights.Medium,
                    Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(0xB4, 0x22, 0xD3, 0xEE)),
                    Margin = new Thickness(0, 0, 0, 6),
                });
                panel.Children.Add(new TextBlock
                {
                    Text = entry.WhyDiagHub,
                    FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 13,
                    LineHeight = 19,
                    FontStyle = FontStyles.Italic,
                    Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0xC5, 0xF2, 0xFB)),
                    TextWrapping = TextWrapping.Wrap,
                });
            }

            // Section "Astuce(s)" (hors mythes, limite 2)
            if (fr && entry.CareTips != null)
            {
                // Takes at most the first two non-myth tips in list order. For example, [myth, A,
                // B, C] gives A and B, and a heading of "ASTUCES" because the count is 2.
                var practicalTips = entry.CareTips.Where(c => !c.IsMyth).Take(2).ToList();
                if (practicalTips.Count > 0)
                {
                    panel.Children.Add(new Border
                    {
                        Height = 1,
                        Background = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(0x50, 0x34, 0xD3, 0x99)),
                        Margin = new Thickness(0, 10, 0, 6),
                    });
                    panel.Children.Add(new TextBlock
                    {
                        Text = practicalTips.Count == 1 ? "ASTUCE" : "ASTUCES",
                        FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 10,
                        FontWeight = FontWeights.Medium,
                        Foreground = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(0xC8, 0x34, 0xD3, 0x99)),
                        Margin = new Thickness(0, 0, 0, 6),
                    });
                    foreach (var tip in practicalTips)
                    {
                        // Each tip is a horizontal row: a bullet plus its text, capped at 310
                        // width so the row fits inside the panel's 360.
                        var tipPanel = new StackPanel
                        {
                            Orientation = System.Windows.Controls.Orientation.Horizontal,
                            Margin = new Thickness(0, 0, 0, 4),
                        };
                        tipPanel.Children.Add(new TextBlock
                        {
                            Text = "•",
                            FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                            FontSize = 13,
                            Foreground = new System.Windows.Media.SolidColorBrush(
                                System.Windows.Media.Color.FromArgb(0xC8, 0x34, 0xD3, 0x99)),
                            Margin = new Thickness(0, 0, 6, 0),
                            VerticalAlignment = VerticalAlignment.Top,
                        });
                        tipPanel.Children.Add(new TextBlock
                        {
                            Text = tip.Fr,
                            FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                            FontSize = 13,
                            LineHeight = 19,
                            Foreground = new System.Windows.Media.SolidColorBrush(
                                System.Windows.Media.Color.FromRgb(0xD2, 0xF0, 0xE6)),
                            TextWrapping = TextWrapping.Wrap,
                            MaxWidth = 310,
                        });
                        panel.Children.Add(tipPanel);
                    }
                }
            }

            // The tooltip opens above its target, with a dark background, a thin cyan border and
            // no system drop shadow.
            var tt = new ToolTip
            {
                Content = panel,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x07, 0x0E, 0x16)),
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xC8, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(14, 12, 14, 12),
                HasDropShadow = false,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Top,
            };
            return tt;
        }

        /// <summary>
        /// Construit un TextBlock riche avec segments cliquables. Format : alterner string et tuple (displayed, key).
        /// Exemple : JargonRichLine(14, "0 octet ", ("SMB", "SMB"), " sur le ", ("Réseau", "Reseau"), " répond.")
        /// </summary>
        internal TextBlock JargonRichLine(double fontSize, params object[] parts)
        {
            // The line height follows the font size plus 6; for example, 14 gives 20.
            var tb = new TextBlock
            {
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = fontSize,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xC5, 0xF2, 0xFB)),
                TextWrapping = TextWrapping.Wrap,
                LineHeight = fontSize + 6,
            };
            // Strings become plain Runs, and (string, string) tuples become jargon inlines via
            // (displayed, key). Any other object type is skipped without output.
            foreach (var part in parts)
            {
                if (part is string s)
                {
                    tb.Inlines.Add(new Run(s));
                }
                else if (part is ValueTuple<string, string> tuple)
                {
                    tb.Inlines.Add(BuildJargonRun(tuple.Item1, tuple.Item2));
                }
            }
            return tb;
        }
    }
}

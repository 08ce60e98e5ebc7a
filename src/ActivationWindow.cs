/*
 * Builds a frameless, transparent activation dialog entirely in code: a glowing card holding a
 * draggable logo, a seven-character uppercase code field, a hidden error line and a border that
 * acts as a button. Pressing Enter in the field or releasing the left button over the button both
 * call TryActivate. TryActivate locks and relabels the button, then hands the typed text to
 * ActivationService.ValidateAndActivate. On success the window closes. On failure it shows the
 * returned message, or a default one, and reselects the code. Escape closes the window without
 * activating anything.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media;
using DiagHubv2.Services;

namespace DiagHubv2
{
    /// <summary>Fenêtre d'activation : saisie du code bêta XXXX-XX. Frameless, dark, DIAGHUB.</summary>
    internal class ActivationWindow : Window
    {
        /// <summary>
        /// These four controls are kept as fields because TryActivate reads the text and changes
        /// the error label and button after the constructor has finished.
        /// </summary>
        private TextBox _codeInput;
        private TextBlock _errorLabel;
        private Border _activateBtn;
        private TextBlock _activateBtnText;

        internal ActivationWindow()
        {
            Title = "DiagHub";
            Width = 420;
            // The width is fixed at 420 and the height follows the card, so the window grows when
            // the collapsed error label becomes visible.
            SizeToContent = SizeToContent.Height;
            WindowStyle = WindowStyle.None;
            // WPF only accepts AllowsTransparency together with WindowStyle.None, and both must be
            // set before the window is shown. With the transparent background, the card's rounded
            // corners and outer glow show instead of a rectangle.
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Carte principale
            var card = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(4, 7, 13)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(60, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(40, 36, 40, 32),
                Effect = new DropShadowEffect
                {
                    Color = Color.FromRgb(34, 211, 238),
                    BlurRadius = 40,
                    ShadowDepth = 0,
                    Opacity = 0.18,
                },
            };
            Content = card;

            var layout = new StackPanel();
            card.Child = layout;

            // Logo (déplaçable)
            var logoRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 4),
                Cursor = System.Windows.Input.Cursors.SizeAll,
            };
            // The window has no title bar, so the logo row and the subtitle are the only drag
            // handles. DragMove throws unless the left button is actually down, which is why the
            // button state is checked first.
            logoRow.MouseLeftButtonDown += (s, e) => { if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) DragMove(); };
            logoRow.Children.Add(new System.Windows.Shapes.Ellipse
            {
                Width = 8, Height = 8,
                Fill = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0),
                Effect = new DropShadowEffect { Color = Color.FromRgb(34, 211, 238), BlurRadius = 12, ShadowDepth = 0 },
            });
            logoRow.Children.Add(new TextBlock
            {
                Text = "DIAGHUB",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 17,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                VerticalAlignment = VerticalAlignment.Center,
                Effect = new DropShadowEffect { Color = Color.FromRgb(34, 211, 238), BlurRadius = 14, ShadowDepth = 0, Opacity = 0.55 },
            });
            layout.Children.Add(logoRow);

            var subLabel = new TextBlock
            {
                Text = "ACCÈS BÊTA PRIVÉE",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(120, 34, 211, 238)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 26),
                Cursor = System.Windows.Input.Cursors.SizeAll,
            };
            // This is the same drag handler as on the logo row, so the subtitle can also be used
            // to move the window.
            subLabel.MouseLeftButtonDown += (s, e) => { if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) DragMove(); };
            layout.Children.Add(subLabel);

            // Séparateur
            layout.Children.Add(new Border
            {
                Height = 1,
                Background = new SolidColorBrush(Color.FromArgb(35, 34, 211, 238)),
                Margin = new Thickness(0, 0, 0, 26),
            });

            // Label
            layout.Children.Add(new TextBlock
            {
                Text = "Entre ton code d'accès",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(160, 197, 242, 251)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 10),
            });

            // Champ saisie
            _codeInput = new TextBox
            {
                MaxLength = 7,
                CharacterCasing = CharacterCasing.Upper,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 28,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                Background = new SolidColorBrush(Color.FromRgb(7, 14, 22)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                TextAlignment = TextAlignment.Center,
                Padding = new Thickness(12, 13, 12, 13),
                Margin = new Thickness(0, 0, 0, 6),
                CaretBrush = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
            };
            // Any edit hides an error left over from a failed attempt. The handler can refer to
            // _errorLabel before it is assigned because it only runs when the text changes, and
            // nothing sets the text during construction. MaxLength 7 matches the hinted format:
            // four characters, a dash and two characters.
            _codeInput.TextChanged += (s, e) =>
            {
                _errorLabel.Visibility = Visibility.Collapsed;
            };
            // Return goes through the same TryActivate path as a click on the button.
            _codeInput.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Return) TryActivate(); };
            layout.Children.Add(_codeInput);

            // Hint
            layout.Children.Add(new TextBlock
            {
                Text = "Format : XXXX-XX",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(70, 197, 242, 251)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 14),
            });

            // Message d'erreur (caché par défaut)
            _errorLabel = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromRgb(239, 68, 68)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 10),
                Visibility = Visibility.Collapsed,
            };
            // Being collapsed, the error label takes no space until TryActivate shows it.
            layout.Children.Add(_errorLabel);

            // Bouton ACTIVER
            _activateBtnText = new TextBlock
            {
                Text = "ACTIVER",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(4, 7, 13)),
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            // A Border has no disabled state of its own, so TryActivate toggles IsHitTestVisible
            // to block repeated clicks while a check is running.
            _activateBtn = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(0, 14, 0, 14),
                Cursor = System.Windows.Input.Cursors.Hand,
                Effect = new DropShadowEffect
                {
                    Color = Color.FromRgb(34, 211, 238),
                    BlurRadius = 22,
                    ShadowDepth = 0,
                    Opacity = 0.45,
                },
                Child = _activateBtnText,
            };
            _activateBtn.MouseLeftButtonUp += (s, e) => TryActivate();
            layout.Children.Add(_activateBtn);

            // Note bas de fenêtre
            layout.Children.Add(new TextBlock
            {
                Text = "Fermer = quitter DiagHub",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(50, 197, 242, 251)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 16, 0, 0),
            });

            // Escape = quitter
            PreviewKeyDown += (s, e) =>
            {
                // PreviewKeyDown tunnels from the window down to the focused control, so Escape
                // closes the window even while the TextBox has focus. Setting Handled keeps the
                // key from reaching the field.
                if (e.Key == System.Windows.Input.Key.Escape) { Close(); e.Handled = true; }
            };

            // Focus is set only once the window has loaded, so the user can type the code straight
            // away.
            Loaded += (s, e) => _codeInput.Focus();
        }

        /// <summary>
        /// Runs from both the Enter key and the button. Clearing the error label first means a
        /// repeated failure shows a fresh message rather than a stale one.
        /// </summary>
        private async void TryActivate()
        {
            // Hit testing is switched off before the label changes, so a second click during
            // validation cannot start another call.
            _activateBtn.IsHitTestVisible = false;
            _activateBtnText.Text = "VÉRIFICATION…";
            _errorLabel.Visibility = Visibility.Collapsed;

            // Yield une frame pour afficher "Vérification…" avant le blocage réseau (TCP/HTTP)
            await System.Threading.Tasks.Task.Yield();

            // The service returns a pair: whether activation succeeded and an optional message.
            // The code is passed as typed, already uppercased by CharacterCasing.
            var (ok, error) = ActivationService.ValidateAndActivate(_codeInput.Text);
            // The button is restored before branching, so it is usable again whichever way the
            // check ends.
            _activateBtn.IsHitTestVisible = true;
            _activateBtnText.Text = "ACTIVER";

            if (ok)
            {
                // Closing the window ends the ShowDialog call of whoever opened it, and that
                // caller checks the activation state itself.
                Close();
            }
            else
            {
                // A null or empty message falls back to the generic text. For example, ("", false)
                // shows "Code invalide : vérifie et réessaie.".
                _errorLabel.Text = string.IsNullOrEmpty(error)
                    ? "Code invalide : vérifie et réessaie."
                    : error;
                _errorLabel.Visibility = Visibility.Visible;
                // Selecting all the text before refocusing lets the next keystroke replace the
                // rejected code instead of adding to it, which the seven-character limit would
                // otherwise block.
                _codeInput.SelectAll();
                _codeInput.Focus();
            }
        }
    }
}

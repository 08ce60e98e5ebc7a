/*
 * Runs a four-step exit survey, and then quits the application. TryInterceptExitForSurvey cancels
 * a close when a scan finished this session and the last survey date, kept in a user-data file, is
 * missing, unreadable or at least seven days old; it then schedules ShowExitSurveyModal. The modal
 * keeps its position in _esStep (0 to 3) and _esInDirection, and RenderCurrentStep redraws the
 * question area from them on every move forward or back. Answers gather in the _es* fields until
 * FinishAndCloseApp saves the date, sends them and shuts down. The flags _exitSurveyShown and
 * _exitSurveyClosing let each of those two phases run only once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Threading.Tasks;

namespace DiagHubv2;

public partial class MainWindow : Window, IComponentConnector
{
	/// <summary>
	/// Stores the current UTC time in round-trip format, which TryInterceptExitForSurvey parses
	/// back with RoundtripKind. Any I/O error is swallowed, which leaves the old date or no date,
	/// so the survey becomes due again at the next qualifying exit.
	/// </summary>
	private void MarkShownNow()
	{
		try
		{
			// WriteAllText does not create missing folders, so the user-data folder is created
			// first; this does nothing when it already exists.
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(LastShownPath)!);
			File.WriteAllText(LastShownPath, DateTime.UtcNow.ToString("o"));
		}
		catch
		{
		}
	}

	/// <summary>
	/// Date (UTC, format "o") du dernier sondage de sortie montré, dans les données utilisateur.
	/// </summary>
	private static string LastShownPath => System.IO.Path.Combine(DiagHubv2.Services.SystemInfoService.UserDataPath, "exit-survey-last.txt");

	/// <summary>
	/// Au premier Fermer d'une session où un score a été affiché, montre le sondage de sortie, au
	/// plus une fois par semaine, et annule cette fermeture : FinishAndCloseApp quittera.
	/// </summary>
	private void TryInterceptExitForSurvey(CancelEventArgs e)
	{
		// Leaves the close alone if another handler already cancelled it, if the survey already
		// ran this session, or if neither _scanCompleteHealth nor _scanCompletePrebuy is set.
		if (e.Cancel || _exitSurveyShown || !(_scanCompleteHealth || _scanCompletePrebuy))
		{
			return;
		}
		try
		{
			// Date absente ou illisible : sondage dû. Une erreur d'accès le saute, sans bloquer la sortie.
			if (File.Exists(LastShownPath)
				&& DateTime.TryParse(File.ReadAllText(LastShownPath).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime last)
				&& (DateTime.UtcNow - last.ToUniversalTime()).TotalDays < 7.0)
			{
				// Example: a date stored 3.5 days ago gives 3.5 < 7, so the window closes
				// normally. At 7.0 days or more the code falls through and the survey is shown.
				return;
			}
		}
		catch
		{
			return;
		}
		// Cancelling keeps the main window alive as owner of the modal. Setting _exitSurveyShown
		// now makes any later close of this window pass straight through the first check.
		e.Cancel = true;
		_exitSurveyShown = true;
		// Ouvert après le Closing en cours, une fois la fermeture annulée.
		Dispatcher.BeginInvoke(new Action(ShowExitSurveyModal));
	}

	/// <summary>
	/// Fin du sondage (envoi, passer, fermer, Échap) : mémorise la date, envoie les réponses
	/// données, puis quitte l'application après au plus 2,5 s d'attente des envois.
	/// </summary>
	private void FinishAndCloseApp()
	{
		// Re-entry guard. The ✕ button, Passer, Escape, Send and the survey window's own Closing
		// can all reach this method, and the Close call below raises Closing again, so only the
		// first call goes on.
		if (_exitSurveyClosing)
		{
			return;
		}
		_exitSurveyClosing = true;
		// Saved on every exit path, so skipping or closing the survey also starts a new seven-day
		// wait.
		MarkShownNow();
		// Appelé depuis son propre Closing, la fenêtre du sondage est déjà en train de se fermer.
		try
		{
			_exitSurveyWindow?.Close();
		}
		catch
		{
		}
		// The main window disappears at once but stays alive until Shutdown runs after the sends.
		Hide();
		// Le commentaire saisi part aussi quand le sondage est quitté sans « Envoyer ».
		_esComment = _esCommentBox?.Text ?? _esComment;
		List<Task> sends = new List<Task>();
		// Each call starts its send and adds the task to the list. A synchronous throw from one
		// service call skips the calls after it, and the app still quits.
		try
		{
			// La direction ne vaut que pour « Non, semble faux » : un retour arrière la laisse en place.
			sends.Add(DiagHubv2.Services.ScanReportService.SendRelevanceFeedbackAsync(_esRelevance,
				_esRelevance == "not_relevant" ? _esDirection : null, _esFluidity, _esUsefulness));
			// Ratings outside 1 to 5, including 0, send nothing.
			if (_esRating >= 1 && _esRating <= 5)
			{
				sends.Add(DiagHubv2.Services.RatingService.SubmitRatingWithMinimalChannelAsync(_esRating));
			}
			if (!string.IsNullOrWhiteSpace(_esComment))
			{
				sends.Add(DiagHubv2.Services.FeedbackService.SendAsync("feedback", "exit_survey", _esComment.Trim(), null, IsAdmin(), 0, ""));
			}
		}
		catch
		{
		}
		// Shutdown waits for whichever comes first, all sends or 2.5 s, so a slow or failing
		// network cannot keep the app open. ContinueWith runs off the UI thread, so Shutdown is
		// marshalled back through the Dispatcher.
		Task.WhenAny(Task.WhenAll(sends), Task.Delay(2500)).ContinueWith(_ =>
			Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown())));
	}

	/// <summary>
	/// Resets to the first question, builds the borderless survey window owned by the main window,
	/// and shows it modally.
	/// </summary>
	private void ShowExitSurveyModal()
	{
		_exitSurveyShown = true;
		_esStep = 0;
		// WPF requires WindowStyle.None when AllowsTransparency is set. With the transparent
		// background, only the rounded, glowing frame below is drawn.
		_exitSurveyWindow = new Window
		{
			WindowStyle = WindowStyle.None,
			AllowsTransparency = true,
			ResizeMode = ResizeMode.NoResize,
			ShowInTaskbar = false,
			Background = Brushes.Transparent,
			Width = 720.0,
			Height = 520.0,
			Owner = this,
			WindowStartupLocation = WindowStartupLocation.CenterOwner
		};
		RadialGradientBrush backgroundBrush = new RadialGradientBrush
		{
			GradientOrigin = new Point(0.5, 0.0),
			Center = new Point(0.5, 0.0),
			RadiusX = 1.1,
			RadiusY = 1.1
		};
		backgroundBrush.GradientStops.Add(new GradientStop(Color.FromRgb(11, 22, 34), 0.0));
		backgroundBrush.GradientStops.Add(new GradientStop(Color.FromRgb(4, 7, 13), 1.0));
		Border frame = new Border
		{
			Background = backgroundBrush,
			BorderBrush = new SolidColorBrush(Color.FromArgb(180, 34, 211, 238)),
			BorderThickness = new Thickness(1.0),
			CornerRadius = new CornerRadius(8.0),
			Padding = new Thickness(36.0, 32.0, 36.0, 32.0),
			Effect = new DropShadowEffect
			{
				Color = Color.FromRgb(34, 211, 238),
				BlurRadius = 28.0,
				ShadowDepth = 0.0,
				Opacity = 0.45
			}
		};
		// Three rows: the header, the question area taking the remaining height, and the footer
		// holding Back, the progress dots and Passer.
		Grid layout = new Grid();
		layout.RowDefinitions.Add(new RowDefinition
		{
			Height = GridLength.Auto
		});
		layout.RowDefinitions.Add(new RowDefinition
		{
			Height = new GridLength(1.0, GridUnitType.Star)
		});
		layout.RowDefinitions.Add(new RowDefinition
		{
			Height = GridLength.Auto
		});
		StackPanel header = new StackPanel();
		Grid headerGrid = new Grid();
		headerGrid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = new GridLength(1.0, GridUnitType.Star)
		});
		headerGrid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = GridLength.Auto
		});
		StackPanel titles = new StackPanel();
		titles.Children.Add(new TextBlock
		{
			Text = "AVANT DE TE QUITTER",
			FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
			FontSize = 22.0,
			FontWeight = FontWeights.Medium,
			Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
			Effect = new DropShadowEffect
			{
				Color = Color.FromRgb(34, 211, 238),
				BlurRadius = 14.0,
				ShadowDepth = 0.0,
				Opacity = 0.6
			}
		});
		titles.Children.Add(new TextBlock
		{
			Text = "4 questions · 30 secondes · clic uniquement (note libre à la fin)",
			FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
			FontSize = 13.0,
			Foreground = new SolidColorBrush(Color.FromArgb(180, 150, 200, 215)),
			Margin = new Thickness(0.0, 6.0, 0.0, 0.0)
		});
		Grid.SetColumn(titles, 0);
		headerGrid.Children.Add(titles);
		Button closeButton = new Button
		{
			Content = "✕",
			Width = 32.0,
			Height = 32.0,
			Background = Brushes.Transparent,
			BorderBrush = new SolidColorBrush(Color.FromArgb(80, 34, 211, 238)),
			BorderThickness = new Thickness(1.0),
			Foreground = new SolidColorBrush(Color.FromRgb(149, 200, 215)),
			FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
			FontSize = 14.0,
			Cursor = Cursors.Hand
		};
		// The ✕ ends the whole application through FinishAndCloseApp, not just the survey.
		closeButton.Click += delegate
		{
			FinishAndCloseApp();
		};
		Grid.SetColumn(closeButton, 1);
		headerGrid.Children.Add(closeButton);
		header.Children.Add(headerGrid);
		Grid.SetRow(header, 0);
		layout.Children.Add(header);
		// The panel lasts for the whole dialog. RenderCurrentStep and RenderDirectionSubQuestion
		// only replace its children.
		_esQuestionArea = new StackPanel
		{
			VerticalAlignment = VerticalAlignment.Center,
			HorizontalAlignment = HorizontalAlignment.Center,
			Margin = new Thickness(0.0, 30.0, 0.0, 30.0)
		};
		Grid.SetRow(_esQuestionArea, 1);
		layout.Children.Add(_esQuestionArea);
		Grid footer = new Grid();
		footer.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = new GridLength(1.0, GridUnitType.Star)
		});
		footer.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = GridLength.Auto
		});
		StackPanel footerLeft = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			HorizontalAlignment = HorizontalAlignment.Left,
			VerticalAlignment = VerticalAlignment.Center
		};
		// Starts collapsed because step 0 has nothing to return to. UpdateBackButtonVisibility
		// shows it later.
		_esBackBtn = new TextBlock
		{
			Text = "← Retour",
			FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
			FontSize = 11.0,
			Foreground = new SolidColorBrush(Color.FromArgb(140, 150, 200, 215)),
			Cursor = Cursors.Hand,
			VerticalAlignment = VerticalAlignment.Center,
			Margin = new Thickness(0.0, 0.0, 18.0, 0.0),
			Visibility = Visibility.Collapsed
		};
		_esBackBtn.MouseLeftButtonUp += delegate
		{
			GoBackStep();
		};
		_esBackBtn.MouseEnter += delegate
		{
			_esBackBtn.Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238));
		};
		_esBackBtn.MouseLeave += delegate
		{
			_esBackBtn.Foreground = new SolidColorBrush(Color.FromArgb(140, 150, 200, 215));
		};
		footerLeft.Children.Add(_esBackBtn);
		_esProgressDots = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			VerticalAlignment = VerticalAlignment.Center
		};
		footerLeft.Children.Add(_esProgressDots);
		Grid.SetColumn(footerLeft, 0);
		footer.Children.Add(footerLeft);
		TextBlock skipBtn = new TextBlock
		{
			Text = "Passer →",
			FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
			FontSize = 11.0,
			Foreground = new SolidColorBrush(Color.FromArgb(140, 150, 200, 215)),
			Cursor = Cursors.Hand,
			VerticalAlignment = VerticalAlignment.Center
		};
		skipBtn.MouseLeftButtonUp += delegate
		{
			FinishAndCloseApp();
		};
		skipBtn.MouseEnter += delegate
		{
			skipBtn.Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238));
		};
		skipBtn.MouseLeave += delegate
		{
			skipBtn.Foreground = new SolidColorBrush(Color.FromArgb(140, 150, 200, 215));
		};
		Grid.SetColumn(skipBtn, 1);
		footer.Children.Add(skipBtn);
		Grid.SetRow(footer, 2);
		layout.Children.Add(footer);
		frame.Child = layout;
		_exitSurveyWindow.Content = frame;
		_exitSurveyWindow.KeyDown += delegate(object _, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				FinishAndCloseApp();
			}
		};
		// Sends any close not started by FinishAndCloseApp through it. When FinishAndCloseApp
		// closes the window itself, _exitSurveyClosing is already true and this does nothing.
		_exitSurveyWindow.Closing += delegate(object _, CancelEventArgs ce)
		{
			if (!_exitSurveyClosing)
			{
				FinishAndCloseApp();
			}
		};
		// The first step must be drawn before ShowDialog, which does not return until the window
		// closes.
		RenderCurrentStep();
		_exitSurveyWindow.ShowDialog();
	}

	private void RenderCurrentStep()
	{
		// Drawing a main step always leaves the direction sub-question, which GoBackStep and
		// UpdateBackButtonVisibility rely on.
		_esInDirection = false;
		_esQuestionArea.Children.Clear();
		_esProgressDots.Children.Clear();
		// One dot per step. Dots up to the current step are cyan and the current one glows.
		// Example: at _esStep 2, dots 0 to 2 are filled, dot 2 glows and dot 3 stays dim.
		for (int i = 0; i < 4; i++)
		{
			Ellipse dot = new Ellipse
			{
				Width = 8.0,
				Height = 8.0,
				Margin = new Thickness(0.0, 0.0, 8.0, 0.0),
				Fill = ((i <= _esStep) 
                    ? new SolidColorBrush(Color.FromRgb(34, 211, 238)) 
                    : new SolidColorBrush(Color.FromArgb(60, 150, 200, 215)))
			};
			if (i == _esStep)
			{
				dot.Effect = new DropShadowEffect
				{
					Color = Color.FromRgb(34, 211, 238),
					BlurRadius = 8.0,
					ShadowDepth = 0.0,
					Opacity = 0.8
				};
			}
			_esProgressDots.Children.Add(dot);
		}
		switch (_esStep)
		{
		case 0:
			RenderQuestion("Le score affiché te semble-t-il pertinent ?", new EsChoice[3]
			{
				new EsChoice("✅", "Oui, ça correspond", Color.FromRgb(52, 211, 153), delegate
				{
					_esRelevance = "relevant";
					NextStep();
				}),
				new EsChoice("🤔", "Mitigé", Color.FromRgb(245, 158, 11), delegate
				{
					_esRelevance = "mixed";
					NextStep();
				}),
				new EsChoice("❌", "Non, semble faux", Color.FromRgb(239, 68, 68), delegate
				{
					RenderDirectionSubQuestion();
				})
			});
			break;
		case 1:
			RenderQuestion("DiagHub fonctionne fluidement chez toi ?", new EsChoice[3]
			{
				new EsChoice("⚡", "Très fluide", Color.FromRgb(52, 211, 153), delegate
				{
					_esFluidity = "fluid";
					NextStep();
				}),
				new EsChoice("〰️", "Quelques saccades", Color.FromRgb(245, 158, 11), delegate
				{
					_esFluidity = "saccades";
					NextStep();
				}),
				new EsChoice("🐌", "Lent / inutilisable", Color.FromRgb(239, 68, 68), delegate
				{
					_esFluidity = "slow";
					NextStep();
				})
			});
			break;
		case 2:
			RenderQuestion("DiagHub t'a-t-il été utile ?", new EsChoice[3]
			{
				new EsChoice("💎", "Très utile", Color.FromRgb(52, 211, 153), delegate
				{
					_esUsefulness = "very";
					NextStep();
				}),
				new EsChoice("👌", "Moyennement", Color.FromRgb(245, 158, 11), delegate
				{
					_esUsefulness = "somewhat";
					NextStep();
				}),
				new EsChoice("🤷", "Pas vraiment", Color.FromRgb(239, 68, 68), delegate
				{
					_esUsefulness = "not";
					NextStep();
				})
			});
			break;
        // The last step has no choice buttons. Its Send button quits instead of advancing.
        case 3:
            RenderRatingStep();
            break;
        }
		UpdateBackButtonVisibility();
	}

	/// <summary>
	/// Back is visible when there is somewhere to return to: the direction sub-question, or any
	/// step after the first.
	/// </summary>
	private void UpdateBackButtonVisibility()
	{
		// Null until ShowExitSurveyModal has built the footer.
		if (_esBackBtn != null)
		{
			_esBackBtn.Visibility = ((_esInDirection || _esStep > 0) ? Visibility.Visible : Visibility.Collapsed);
		}
	}

	/// <summary>
	/// From the sub-question it redraws step 0's question and leaves _esStep unchanged. Otherwise
	/// it moves back one step, and on step 0 it does nothing. Stored answers stay until a new
	/// choice overwrites them.
	/// </summary>
	private void GoBackStep()
	{
		if (_esInDirection)
		{
			_esInDirection = false;
			RenderCurrentStep();
		}
		else if (_esStep > 0)
		{
			_esStep--;
			RenderCurrentStep();
		}
	}

	/// <summary>
	/// Builds the closing step: a question, five stars, an optional comment box and the Send
	/// button.
	/// </summary>
	private void RenderRatingStep()
	{
		_esQuestionArea.Children.Add(new TextBlock
		{
			Text = "Une note à laisser pour DiagHub ?",
			FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
			FontSize = 22.0,
			FontWeight = FontWeights.Normal,
			Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
			TextAlignment = TextAlignment.Center,
			Margin = new Thickness(0.0, 0.0, 0.0, 18.0)
		});
		_esStarsRow = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			HorizontalAlignment = HorizontalAlignment.Center,
			Margin = new Thickness(0.0, 0.0, 0.0, 18.0)
		};
		for (int i = 1; i <= 5; i++)
		{
			_esStarsRow.Children.Add(BuildStarButton(i));
		}
		_esQuestionArea.Children.Add(_esStarsRow);
		// Redraws a rating already given when this step is drawn again, for example four filled
		// stars after going back and forward.
		RefreshStars(_esRating);
		TextBlock commentLabel = new TextBlock
		{
			Text = "Un mot ? (optionnel)",
			FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
			FontSize = 11.0,
			Foreground = new SolidColorBrush(Color.FromArgb(140, 150, 200, 215)),
			Margin = new Thickness(0.0, 0.0, 0.0, 6.0),
			TextAlignment = TextAlignment.Center
		};
		_esQuestionArea.Children.Add(commentLabel);
		// A new box is created on each render of this step, starting empty. FinishAndCloseApp
		// reads whichever box is current.
		_esCommentBox = new TextBox
		{
			Width = 480.0,
			Height = 60.0,
			Background = new SolidColorBrush(Color.FromArgb(20, 34, 211, 238)),
			BorderBrush = new SolidColorBrush(Color.FromArgb(80, 34, 211, 238)),
			BorderThickness = new Thickness(1.0),
			Foreground = new SolidColorBrush(Color.FromRgb(220, 240, 252)),
			CaretBrush = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
			FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
			FontSize = 13.0,
			Padding = new Thickness(10.0, 8.0, 10.0, 8.0),
			TextWrapping = TextWrapping.Wrap,
			AcceptsReturn = true,
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
			HorizontalAlignment = HorizontalAlignment.Center,
			Margin = new Thickness(0.0, 0.0, 0.0, 18.0)
		};
		_esQuestionArea.Children.Add(_esCommentBox);
		Border sendBtn = new Border
		{
			Width = 220.0,
			Height = 48.0,
			CornerRadius = new CornerRadius(4.0),
			Background = new SolidColorBrush(Color.FromArgb(40, 34, 211, 238)),
			BorderBrush = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
			BorderThickness = new Thickness(1.0),
			Cursor = Cursors.Hand,
			HorizontalAlignment = HorizontalAlignment.Center
		};
		sendBtn.Child = new TextBlock
		{
			Text = "ENVOYER & QUITTER",
			FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
			FontSize = 13.0,
			FontWeight = FontWeights.Medium,
			Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center
		};
		sendBtn.MouseEnter += delegate
		{
			sendBtn.Background = new SolidColorBrush(Color.FromArgb(80, 34, 211, 238));
			sendBtn.Effect = new DropShadowEffect
			{
				Color = Color.FromRgb(34, 211, 238),
				BlurRadius = 14.0,
				ShadowDepth = 0.0,
				Opacity = 0.5
			};
		};
		sendBtn.MouseLeave += delegate
		{
			sendBtn.Background = new SolidColorBrush(Color.FromArgb(40, 34, 211, 238));
			sendBtn.Effect = null;
		};
		sendBtn.MouseLeftButtonUp += delegate
		{
			// Send reads the comment before quitting; skip, close and Escape reach
			// FinishAndCloseApp, which reads the box too, so typed text is never lost.
			_esComment = _esCommentBox?.Text ?? "";
			FinishAndCloseApp();
		};
		_esQuestionArea.Children.Add(sendBtn);
	}

	/// <summary>
	/// Hovering previews the fill up to this star, leaving restores the committed _esRating, and
	/// clicking commits this value.
	/// </summary>
	private Border BuildStarButton(int value)
	{
		Border star = new Border
		{
			Width = 56.0,
			Height = 56.0,
			Margin = new Thickness(4.0, 0.0, 4.0, 0.0),
			Background = Brushes.Transparent,
			Cursor = Cursors.Hand,
			CornerRadius = new CornerRadius(4.0)
		};
		TextBlock label = new TextBlock
		{
			Text = "☆",
			FontFamily = new FontFamily("Segoe UI Symbol"),
			FontSize = 38.0,
			Foreground = new SolidColorBrush(Color.FromArgb(100, 150, 200, 215)),
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center
		};
		star.Child = label;
		star.MouseEnter += delegate
		{
			RefreshStars(value);
		};
		star.MouseLeave += delegate
		{
			RefreshStars(_esRating);
		};
		star.MouseLeftButtonUp += delegate
		{
			_esRating = value;
			RefreshStars(_esRating);
		};
		// RefreshStars identifies stars by this int Tag.
		star.Tag = value;
		return star;
	}

	/// <summary>
	/// Fills every star whose value is at most filledUpTo. Example: with 3, stars 1 to 3 become
	/// gold ★ and stars 4 and 5 dim ☆; with 0 all are hollow. Before the rating step exists the row
	/// is null and nothing happens.
	/// </summary>
	private void RefreshStars(int filledUpTo)
	{
		if (_esStarsRow == null)
		{
			return;
		}
		foreach (object child in _esStarsRow.Children)
		{
			// Children without an int Tag are not stars and are left untouched.
			if (!(child is Border { Tag: var tag } border) || !(tag is int starValue))
			{
				continue;
			}
			if (border.Child is TextBlock label)
			{
				if (starValue <= filledUpTo)
				{
					label.Text = "★";
					label.Foreground = new SolidColorBrush(Color.FromRgb(245, 200, 50));
				}
				else
				{
					label.Text = "☆";
					label.Foreground = new SolidColorBrush(Color.FromArgb(100, 150, 200, 215));
				}
			}
		}
	}

	/// <summary>
	/// Records not_relevant at once, so quitting from here still reports it. The progress dots are
	/// left as they are because the step does not change.
	/// </summary>
	private void RenderDirectionSubQuestion()
	{
		_esRelevance = "not_relevant";
		// Makes Back visible and makes GoBackStep return to the relevance question instead of the
		// previous step.
		_esInDirection = true;
		_esQuestionArea.Children.Clear();
		_esQuestionArea.Children.Add(new TextBlock
		{
			Text = "Le score est :",
			FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
			FontSize = 22.0,
			FontWeight = FontWeights.Normal,
			Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
			TextAlignment = TextAlignment.Center,
			Margin = new Thickness(0.0, 0.0, 0.0, 28.0)
		});
		StackPanel row = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			HorizontalAlignment = HorizontalAlignment.Center
		};
		row.Children.Add(BuildBigChoiceButton(new EsChoice("⬆️", "Trop élevé", Color.FromRgb(239, 68, 68), delegate
		{
			_esDirection = "too_high";
			NextStep();
		})));
		row.Children.Add(BuildBigChoiceButton(new EsChoice("⬇️", "Trop bas", Color.FromRgb(96, 165, 250), delegate
		{
			_esDirection = "too_low";
			NextStep();
		})));
		_esQuestionArea.Children.Add(row);
		UpdateBackButtonVisibility();
	}

	/// <summary>
	/// Adds to whatever the question area holds. RenderCurrentStep clears it before calling, and
	/// the title wraps at 560 px inside the 720-wide window.
	/// </summary>
	private void RenderQuestion(string question, EsChoice[] choices)
	{
		_esQuestionArea.Children.Add(new TextBlock
		{
			Text = question,
			FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
			FontSize = 22.0,
			FontWeight = FontWeights.Normal,
			Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
			TextAlignment = TextAlignment.Center,
			TextWrapping = TextWrapping.Wrap,
			MaxWidth = 560.0,
			Margin = new Thickness(0.0, 0.0, 0.0, 28.0)
		});
		StackPanel row = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			HorizontalAlignment = HorizontalAlignment.Center
		};
		foreach (EsChoice choice in choices)
		{
			row.Children.Add(BuildBigChoiceButton(choice));
		}
		_esQuestionArea.Children.Add(row);
	}
}

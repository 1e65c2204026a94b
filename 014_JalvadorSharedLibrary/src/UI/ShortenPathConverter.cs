/*
 * Fits a file path into a pixel width by eliding folders. The DoIt overloads reduce a control's
 * font settings to a Typeface and measure candidates with FormattedText. A path that already fits
 * is returned unchanged; otherwise middle folders are replaced by "\..." while the root and the
 * last segment are kept, and characters are then restored one at a time while the result still
 * fits. ShortenPathConverter runs this against TextDisplay's width minus Padding and refreshes the
 * target binding whenever TextDisplay resizes, falling back to "...\" plus the file name when
 * nothing fits.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Threading;
using System.Globalization;

namespace Jalvador.SharedLibrary.UI
{
	public static class ShortenPath
	{
		/// <summary>
		/// An element that is neither a TextBlock nor a Control yields an empty string.
		/// </summary>
		public static string DoIt(string fullPath, FrameworkElement ctrlToFit, double widthToFit)
		{
			if (ctrlToFit is TextBlock)
			{
				return DoIt(fullPath, ctrlToFit as TextBlock, widthToFit);
			}
			if (ctrlToFit is Control)
			{
				return DoIt(fullPath, ctrlToFit as Control, widthToFit);
			}
			return string.Empty;
		}

		public static string DoIt(string fullPath, Control ctrlToFit, double widthToFit)
		{
			return DoIt(fullPath, ctrlToFit.FontFamily, ctrlToFit.FontStyle, ctrlToFit.FontWeight, ctrlToFit.FontStretch, ctrlToFit.FlowDirection, ctrlToFit.FontSize, widthToFit);
		}
		public static string DoIt(string fullPath, TextBlock tbToFit, double widthToFit)
		{
			return DoIt(fullPath, tbToFit.FontFamily, tbToFit.FontStyle, tbToFit.FontWeight, tbToFit.FontStretch, tbToFit.FlowDirection, tbToFit.FontSize, widthToFit);
		}

		public static string DoIt(string fullPath, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, FlowDirection flowDirection, double fontSize, double widthToFit)
		{
			Typeface typeface = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);
			return DoIt(fullPath, typeface, flowDirection, fontSize, widthToFit);
		}

		public static string DoIt(string fullPath, Typeface typeface, FlowDirection flowDirection, double fontSize, double widthToFit)
		{
			// Measurement uses the thread's current UI culture, not a converter culture.
			CultureInfo ci = Thread.CurrentThread.CurrentUICulture;

			FormattedText formattedText = new FormattedText(fullPath, ci, flowDirection, typeface, fontSize, Brushes.Transparent);

			if (formattedText.Width < widthToFit)
			{
				return fullPath;
			}

			// Group d takes a drive such as "C:" or a leading backslash, and each p capture is one
			// "\segment". For "C:\a\bb\ccc\f.txt", d is "C:" and p is \a, \bb, \ccc, \f.txt.
			Regex regex = new Regex(@"(?<d>[a-zA-Z]:|\\)((?<p>\\[^\\]+)*)", RegexOptions.Compiled);

			Match match = regex.Match(fullPath);

			if (!match.Success)
			{
				return null;
			}

			CaptureCollection pathCapture = match.Groups["p"].Captures;

			// With fewer than two segments there is nothing between the root and the last part to
			// elide.
			if (pathCapture.Count < 2)
			{
				return null;
			}

			StringBuilder sMidPath = new StringBuilder(fullPath.Length + 4);
			string shortenPath;

			// Tries to keep the first ie segments, most first. With four captures it tries
			// "C:\a\bb\...\f.txt", then "C:\a\...\f.txt", then "C:\...\f.txt", and the first one
			// that fits wins.
			for (int ie = pathCapture.Count - 2; 0 <= ie; --ie)
			{
				sMidPath.Length = 0;
				sMidPath.Append(match.Groups["d"].Value);

				for (int i = 0; i < ie; ++i)
				{
					sMidPath.Append(pathCapture[i].Value);
				}

				// li is the index of the first dot, so restored characters go between the
				// backslash and "...".
				int li = sMidPath.Length + 1;
				sMidPath.Append(@"\...");
				sMidPath.Append(pathCapture[pathCapture.Count - 1].Value);
				shortenPath = sMidPath.ToString();

				formattedText = new FormattedText(shortenPath, ci, flowDirection, typeface, fontSize, Brushes.Transparent);

				if (formattedText.Width < widthToFit)
				{
					string mid = pathCapture[ie].Value;

					// Restores segment ie after its leading backslash, giving for example
					// "C:\a\bb\c...\f.txt" and then "C:\a\bb\cc...\f.txt". After its last
					// character, a backslash is added if more segments remain hidden; otherwise
					// the dots are removed, leaving the full path.
					for (int i = 1; i < mid.Length; ++i)
					{
						sMidPath.Insert(li++, mid[i]);

						if (i == mid.Length - 1)
						{
							if (ie < pathCapture.Count - 2)
							{
								sMidPath.Insert(li, '\\');
							}
							else
							{
								sMidPath.Remove(li, 3);
							}
						}

						string longPath = sMidPath.ToString();
						formattedText = new FormattedText(longPath, ci, flowDirection, typeface, fontSize, Brushes.Transparent);

						// Each grown candidate is measured again, and the last one that fitted is
						// returned.
						if (formattedText.Width >= widthToFit)
						{
							return shortenPath;
						}

						shortenPath = longPath;
					}

					return shortenPath;
				}
			}

			// Null means even the shortest root + "\..." + last segment form was too wide.
			return null;
		}
	}

	public class ShortenPathConverter : DependencyObject, IValueConverter
	{
		/// <summary>
		/// The dependency property on TextDisplay whose binding uses this converter; its binding
		/// target is refreshed on every resize.
		/// </summary>
		public static DependencyProperty TargetPropertyProperty =
			DependencyProperty.Register("TargetProperty", typeof(DependencyProperty), typeof(ShortenPathConverter));

		/// <summary>
		/// The change callback moves the SizeChanged subscription to the new element and refreshes
		/// it at once.
		/// </summary>
		public static DependencyProperty TextDisplayProperty =
			DependencyProperty.Register("TextDisplay", typeof(FrameworkElement), typeof(ShortenPathConverter),
				new PropertyMetadata(OnTextDisplayPropertyChanged));

		/// <summary>
		/// Registered without metadata, so it defaults to 0 and the full ActualWidth is used.
		/// </summary>
		public static DependencyProperty PaddingProperty =
			DependencyProperty.Register("Padding", typeof(double), typeof(ShortenPathConverter));

		private static void OnTextDisplayPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			ShortenPathConverter converter = obj as ShortenPathConverter;

			if (converter != null)
			{
				converter.HookEvents(e.OldValue as FrameworkElement,
									 e.NewValue as FrameworkElement);
			}
		}

		private void HookEvents(FrameworkElement oldControl, FrameworkElement newControl)
		{
			if (oldControl != null)
			{
				// Unsubscribing keeps a former display element from still triggering updates.
				oldControl.SizeChanged -= OnTargetSizeChanged;
			}

			if (newControl != null)
			{
				newControl.SizeChanged += OnTargetSizeChanged;

				UpdateValue(newControl);
			}
		}

		private void OnTargetSizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdateValue(sender as FrameworkElement);
		}

		private void UpdateValue(FrameworkElement control)
		{
			if (control != null && TargetProperty != null)
			{
				System.Windows.Data.BindingExpression expression = control.GetBindingExpression(TargetProperty);

				if (expression != null)
				{
					// UpdateTarget re-runs Convert, which then measures against the new
					// ActualWidth.
					expression.UpdateTarget();
				}
			}
		}

		public DependencyProperty TargetProperty
		{
			get { return (DependencyProperty)GetValue(TargetPropertyProperty); }
			set { SetValue(TargetPropertyProperty, value); }
		}

		public FrameworkElement TextDisplay
		{
			get { return (FrameworkElement)GetValue(TextDisplayProperty); }
			set { SetValue(TextDisplayProperty, value); }
		}

		public double Padding
		{
			get { return (double)GetValue(PaddingProperty); }
			set { SetValue(PaddingProperty, value); }
		}

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string text = value as string;

			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}

			// Without a display element there is no width to fit, so nothing is shown.
			if (TextDisplay == null)
			{
				return string.Empty;
			}

			string fileSpec = Path.GetFileName(text);

			string shortenPathText = ShortenPath.DoIt(text, TextDisplay, TextDisplay.ActualWidth - Padding);

			if (shortenPathText == null)
			{
				// Used when no shortened form fits, for example "...\f.txt", even if that is still
				// wider than the space.
				shortenPathText = @"...\" + fileSpec;
			}

			return shortenPathText;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}

		#endregion
	}
}

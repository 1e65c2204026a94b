/*
 * Turns text with inline style markers into WPF Run elements. "^$b+" and "^$b-" switch bold on and
 * off, "^$o+" and "^$i+" select oblique or italic, and "^$o-" and "^$i-" return the style to
 * normal. Each stretch of text between markers becomes a Run carrying the style in force before
 * the next marker, and the markers themselves are dropped. SetFormattedText replaces a TextBlock's
 * inlines with the result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Jalvador.SharedLibrary
{
	public static class StringToInlinesConverter
	{
		/// <summary>
		/// Returns null for null or empty input, and otherwise a non-empty list.
		/// </summary>
		public static List<Inline> GenerateInlines(string formatedText)
		{
			if (string.IsNullOrEmpty(formatedText))
			{
				return null;
			}

			TextSegment segment;
			segment = new TextSegment(formatedText, 0, 0);

			FontStyle fontStyle = FontStyles.Normal;
			FontWeight fontWeight = FontWeights.Normal;
			List<Inline> inlines = null;

			int nStartPos = 0;
			int nFoundPos = 0;

			// Trace for "a^$b+bold^$b-c": a marker at 1 emits "a" as normal and switches to bold
			// from 5; a marker at 9 emits "bold" as bold and resets from 13; the tail then adds
			// "c" as normal.
			while ((nFoundPos = formatedText.IndexOf('^', nFoundPos)) >= 0)
			{
				int nLenToPos = nFoundPos - nStartPos; // nLenToPos is the length from the start position to the ^ character

				// Pending copies let the text before the marker keep the old style; the new style
				// takes effect only after that Run is emitted.
				FontStyle pendingFontStyle = fontStyle;
				FontWeight pendingFontWeight = fontWeight;

				// Near the end of the string fewer than four characters are compared, so a
				// truncated marker does not match.
				if (string.CompareOrdinal(formatedText, nFoundPos, "^$b+", 0, 4) == 0)
				{
					pendingFontWeight = FontWeights.Bold;
					nFoundPos += 4;
				}
				else if (string.CompareOrdinal(formatedText, nFoundPos, "^$b-", 0, 4) == 0)
				{
					pendingFontWeight = FontWeights.Normal;
					nFoundPos += 4;
				}
				else if (string.CompareOrdinal(formatedText, nFoundPos, "^$o+", 0, 4) == 0)
				{
					pendingFontStyle = FontStyles.Oblique;
					nFoundPos += 4;
				}
				else if (string.CompareOrdinal(formatedText, nFoundPos, "^$o-", 0, 4) == 0)
				{
					pendingFontStyle = FontStyles.Normal;
					nFoundPos += 4;
				}
				else if (string.CompareOrdinal(formatedText, nFoundPos, "^$i+", 0, 4) == 0)
				{
					pendingFontStyle = FontStyles.Italic;
					nFoundPos += 4;
				}
				else if (string.CompareOrdinal(formatedText, nFoundPos, "^$i-", 0, 4) == 0)
				{
					pendingFontStyle = FontStyles.Normal;
					nFoundPos += 4;
				}
				else
				{
					// A caret that starts no known marker leaves nStartPos unchanged, so it stays
					// as plain text inside the current run.
					nFoundPos++;	// The found char must be skipped.

					continue;
				}

				// Adjacent markers give zero length here, so no empty Run is created.
				if (nLenToPos > 0)
				{
					Run textInline = new Run(formatedText.Substring(nStartPos, nLenToPos));
					textInline.FontWeight = fontWeight;
					textInline.FontStyle = fontStyle;

					if (inlines == null)
					{
						inlines = new List<Inline>(2);
					}

					inlines.Add(textInline);
				}

				nStartPos = nFoundPos;
				fontStyle = pendingFontStyle;
				fontWeight = pendingFontWeight;
			}

			// Text after the last marker gets the final style; if the string ends with a marker,
			// nothing is added.
			if (nStartPos < formatedText.Length)
			{
				Run textInline = new Run(formatedText.Substring(nStartPos, formatedText.Length - nStartPos));
				textInline.FontWeight = fontWeight;
				textInline.FontStyle = fontStyle;

				if (inlines == null)
				{
					inlines = new List<Inline>(2);
				}

				inlines.Add(textInline);
			}

			// Reached only when the text consists solely of markers, for example "^$b+"; the raw
			// string, markers included, then becomes a single Run.
			if (inlines == null)
			{
				inlines = new List<Inline>();
				inlines.Add(new Run(formatedText));
			}

			return inlines;
		}

		public static void SetFormattedText(this TextBlock t, string formatedText)
		{
			// Cleared first, so null or empty input leaves the TextBlock empty.
			t.Inlines.Clear();

			List<Inline> inlines = GenerateInlines(formatedText);

			if (inlines != null)
			{
				t.Inlines.AddRange(inlines);
			}
		}
	}
}

/*
 * Paints the full width of each line that the EditAccumulator reports as having a pending add or
 * change. It uses the unapplied-changes background from the editor colour scheme, or a pale yellow
 * fallback when the scheme gives no background.
 */
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Gives the lines whose edits are not yet applied to the controller the "unapplied changes"
	/// background.
	/// </summary>
	public class EditedLineColorizer : DocumentColorizingTransformer
	{
		private EditAccumulator _edits;

		public EditedLineColorizer(EditAccumulator edits)
		{
			_edits = edits;
			var color = EditorColorScheme.Instance.GetColor(EditorColorScheme.s_GroupID_Common, EditorColorScheme.s_ColorID_UnappliedChanges);
			// A scheme entry that has no background would paint nothing, so it is replaced by the
			// fallback.
			if (color != null && color.Background != null)
				ColorTextBackground = color;
			else
			{
				ColorTextBackground = new HighlightingColor();
				ColorTextBackground.Background = new SolidColorHighlightingBrush(Color.FromArgb(255, 255, 255, 196));
			}
		}

		public HighlightingColor ColorTextBackground { get; set; }

		protected override void ColorizeLine(DocumentLine line)
		{
			// AvalonEdit numbers lines from one, while EditAccumulator numbers them from zero, so
			// one is subtracted.
			if (_edits == null || ColorTextBackground == null || !_edits.IsLineEdited(line.LineNumber - 1))
				return;
			Brush brush = ColorTextBackground.BackgroundBrush();
			if (brush != null)
				ChangeLinePart(line.Offset, line.EndOffset, element => element.TextRunProperties.SetBackgroundBrush(brush));
		}
	}
}

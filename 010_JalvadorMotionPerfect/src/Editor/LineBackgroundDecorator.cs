/*
 * Paints full-width background bands behind editor lines that carry a debug-step, compile-error,
 * runtime-error or breakpoint mark. The static constructor loads each color once from the editor
 * color scheme and falls back to built-in solid colors; each instance then copies these into its
 * own fields, which the Brush properties let callers override or reset with null. On every render
 * pass Draw walks the editor's line features, keeps those inside the visible range, and asks
 * GetTextBackground which single color wins for each.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

using BackgroundGeometryBuilder = ICSharpCode.AvalonEdit.Rendering.BackgroundGeometryBuilder;

namespace Jalvador.MotionPerfect.Editor
{
	public class LineBackgroundDecorator : IBackgroundRenderer
	{
		/// <summary>
		/// Source of the line features read on every Draw; set once by the constructor and never
		/// null afterwards.
		/// </summary>
		private ProgramEditor _editor = null;

		#region static Colors

		public static HighlightingColor s_colorLineDebugStep;
		public static HighlightingColor s_colorLineCompileError;
		public static HighlightingColor s_colorLineRuntimeError;
		public static HighlightingColor s_colorLineBreakpoint;

		static LineBackgroundDecorator()
		{
			// The breakpoint entry is used whenever the scheme returns one, while the three checks
			// below also require a background before taking the scheme entry.
			var color = EditorColorScheme.Instance.GetColor(EditorColorScheme.s_GroupID_Common, EditorColorScheme.s_ColorID_Breakpoint);
			if (color != null)
			{
				s_colorLineBreakpoint = color;
			}
			else
			{
				s_colorLineBreakpoint = new HighlightingColor();
				s_colorLineBreakpoint.Background = new SolidColorHighlightingBrush(System.Windows.Media.Color.FromArgb(255, 196, 255, 196));
			}

			color = EditorColorScheme.Instance.GetColor(EditorColorScheme.s_GroupID_Common, EditorColorScheme.s_ColorID_DebugStep);
			if ((color != null) && (color.Background != null))
			{
				s_colorLineDebugStep = color;
			}
			else
			{
				s_colorLineDebugStep = new HighlightingColor();
				s_colorLineDebugStep.Background = new SolidColorHighlightingBrush(System.Windows.Media.Color.FromArgb(255, 255, 196, 255));
			}

			color = EditorColorScheme.Instance.GetColor(EditorColorScheme.s_GroupID_Common, EditorColorScheme.s_ColorID_CompileErrorLine);
			if ((color != null) && (color.Background != null))
			{
				s_colorLineCompileError = color;
			}
			else
			{
				s_colorLineCompileError = new HighlightingColor();
				s_colorLineCompileError.Background = new SolidColorHighlightingBrush(System.Windows.Media.Color.FromArgb(255, 255, 196, 196));
			}

			color = EditorColorScheme.Instance.GetColor(EditorColorScheme.s_GroupID_Common, EditorColorScheme.s_ColorID_RuntimeErrorLine);
			if ((color != null) && (color.Background != null))
			{
				s_colorLineRuntimeError = color;
			}
			else
			{
				s_colorLineRuntimeError = new HighlightingColor();
				s_colorLineRuntimeError.Background = new SolidColorHighlightingBrush(System.Windows.Media.Color.FromArgb(255, 225, 229, 104));
			}
			// Seeds the static field behind BrushLineRuntimeError, so it holds the scheme color
			// even before any instance exists.
			_colorLineRuntimeError = s_colorLineRuntimeError;
		}
		#endregion

		/// <summary>
		/// Throws for a null editor because Draw reads its LineFeatures on every pass; each new
		/// instance starts from the scheme colors.
		/// </summary>
		public LineBackgroundDecorator(ProgramEditor editor)
		{
			if (editor == null)
			{
				throw new ArgumentNullException("editor");
			}
			// copy static members
			_colorLineDebugStep = s_colorLineDebugStep;
			_colorLineBreakpoint = s_colorLineBreakpoint;
			_colorLineCompileError = s_colorLineCompileError;
			_colorLineRuntimeError = s_colorLineRuntimeError;

			_editor = editor;
		}

		#region Properties
		public HighlightingColor _colorLineDebugStep;
		public HighlightingColor _colorLineCompileError;
		/// <summary>
		/// Static, unlike the three fields around it: one runtime-error color is shared by every
		/// decorator, so setting BrushLineRuntimeError changes it for all, and constructing any
		/// decorator resets it to the scheme color.
		/// </summary>
		public static HighlightingColor _colorLineRuntimeError;
		public HighlightingColor _colorLineBreakpoint;

		/// <summary>
		/// the background brush to use for the debug step line
		/// (MUST NOT BE NULL!)
		/// </summary>
		public HighlightingColor BrushLineDebugStep
		{
			get
			{
				return _colorLineDebugStep;
			}
			set
			{
				// Null restores the scheme color, so the field never holds null and
				// GetTextBackground can dereference it without a check.
				if (value == null)
				{
					// copy from static property
					_colorLineDebugStep = s_colorLineDebugStep;
				}
				else
				{
					_colorLineDebugStep = value;
				}
			}
		}

		/// <summary>
		/// handle breakpoint highligthing here too...
		/// </summary>
		public HighlightingColor BrushLineBreakpoint
		{
			get
			{
				return _colorLineBreakpoint;
			}
			set
			{
				if (value == null)
				{
					// copy from static property
					_colorLineBreakpoint = s_colorLineBreakpoint;
				}
				else
				{
					_colorLineBreakpoint = value;
				}
			}
		}

		public HighlightingColor BrushLineCompileError
		{
			get
			{
				return _colorLineCompileError;
			}
			set
			{
				if (value == null)
				{
					// copy from static property
					_colorLineCompileError = s_colorLineCompileError;
				}
				else
				{
					_colorLineCompileError = value;
				}
			}
		}

		/// <summary>
		/// the background brush to use for RuntimeError marks
		/// (MUST NOT BE NULL!)
		/// </summary>
		public static HighlightingColor BrushLineRuntimeError
		{
			get
			{
				return _colorLineRuntimeError;
			}
			set
			{
				if (value == null)
				{
					// copy from static property
					_colorLineRuntimeError = s_colorLineRuntimeError;
				}
				else
				{
					_colorLineRuntimeError = value;
				}
			}
		}
		#endregion Properties

		#region interface IBackgroundRenderer
		/// <summary>
		/// Drawn on the background layer, the lowest one, so text and selection paint over the
		/// bands.
		/// </summary>
		KnownLayer IBackgroundRenderer.Layer
		{
			get { return KnownLayer.Background; }
		}
		void IBackgroundRenderer.Draw(TextView textView, System.Windows.Media.DrawingContext drawingContext)
		{
			ReadOnlyCollection<VisualLine> lines = textView.VisualLines;
			if (lines.Count == 0)
			{
				return;
			}

			if (lines.Count > 0)
			{
				// First and last visible document line numbers, 1-based like LineFeature.Line; a
				// feature whose anchor was deleted reports -1 and falls below viewStart.
				int viewStart = lines[0].FirstDocumentLine.LineNumber;
				int viewEnd = lines[lines.Count - 1].FirstDocumentLine.LineNumber;

				// VisualTop is measured from the document top, so adding the negated scroll offset
				// gives view coordinates: VisualTop 300 with ScrollOffset.Y 280 draws from 20 to
				// 20 plus the line height.
				Vector scrollOffset = -textView.ScrollOffset;

				// The early break relies on features arriving in ascending line order.
				foreach (var lf in _editor.LineFeatures)
				{
					if (lf.Line >= viewStart)
					{
						if (lf.Line > viewEnd)
						{
							break;
						}
						Brush brush = GetTextBackground(lf);
						if (brush != null)
						{
							BackgroundGeometryBuilder geoBuilder = new BackgroundGeometryBuilder();

							VisualLine vl = lines[lf.Line - viewStart];
							geoBuilder.AddRectangle(0, scrollOffset.Y + vl.VisualTop, textView.ActualWidth, scrollOffset.Y + vl.VisualTop + vl.Height);

							var geometry = geoBuilder.CreateGeometry();
							if (geometry != null)
							{
								// behind everything
								drawingContext.DrawGeometry(brush, null, geometry);
							}
						}
					}
				}

			}
		}
		#endregion IBackgroundRenderer

		/// <summary>
		/// Only one color per line, by priority debug step, compile error, runtime error,
		/// breakpoint; a line with both a breakpoint and the debug step shows the debug-step color.
		/// Returning null means no band is drawn.
		/// </summary>
		private Brush GetTextBackground(LineFeature lf)
		{
			if (lf.HasDecorator(LineDecorationIndex.DebugStep))
			{
				return _colorLineDebugStep.BackgroundBrush();
			}
			else if (lf.HasDecorator(LineDecorationIndex.CompileError))
			{
				return _colorLineCompileError.BackgroundBrush();
			}
			else if (lf.HasDecorator(LineDecorationIndex.RuntimeError))
			{
				return _colorLineRuntimeError.BackgroundBrush();
			}
			else if (lf.HasDecorator(LineDecorationIndex.Breakpoint))
			{
				return _colorLineBreakpoint.BackgroundBrush();
			}
			return null;
		}

	}
}

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Balloons and other small elements shown over the text of an editor at a line and column.
	/// Each annotation sits in its own popup placed on the text view.
	/// </summary>
	public class AnnotationLayer
	{
		[Flags]
		public enum AnnotationBehaviour
		{
			None = 0,
			/// <summary>Hidden when the caret moves.</summary>
			HideOnCaretChange = 1,
			/// <summary>Hidden when it is clicked.</summary>
			HideOnClick = 2,
			/// <summary>When hidden it stays in the layer (collapsed) instead of being removed.</summary>
			HideButDontRemove = 4,
			/// <summary>Placed vertically at its line (else at the top of the view).</summary>
			AutoYPosition = 8,
			/// <summary>Placed horizontally at its column (else at the left of the view).</summary>
			AutoXPosition = 16,
		}

		private class Annotation
		{
			public UIElement Content;
			public int Line, Column;
			public AnnotationBehaviour Behaviour;
			public Popup Popup;
			public DispatcherTimer Timer;
		}

		private TextArea _textArea;
		private List<Annotation> _annotations = new List<Annotation>();

		public AnnotationLayer(TextArea textArea)
		{
			_textArea = textArea;
			_textArea.Caret.PositionChanged += OnCaretPositionChanged;
			_textArea.TextView.ScrollOffsetChanged += (s, e) => Reposition();
			_textArea.TextView.VisualLinesChanged += (s, e) => Reposition();
		}

		/// <summary>
		/// Shows content at the zero-based line and column, after delayMs milliseconds. The same
		/// content added again is moved.
		/// </summary>
		public void AddAnnotation(int line, int column, UIElement content, AnnotationBehaviour behaviour, int delayMs = 0)
		{
			if (content == null)
				throw new ArgumentNullException("content");

			Annotation a = Find(content);
			if (a == null)
			{
				a = new Annotation() { Content = content };
				a.Popup = new Popup()
				{
					PlacementTarget = _textArea.TextView,
					Placement = PlacementMode.Relative,
					AllowsTransparency = true,
					StaysOpen = true,
				};
				content.PreviewMouseDown += OnContentMouseDown;
				_annotations.Add(a);
			}
			if (a.Timer != null)
				a.Timer.Stop();
			a.Line = line;
			a.Column = column;
			a.Behaviour = behaviour;

			if (delayMs > 0)
			{
				a.Timer = new DispatcherTimer(TimeSpan.FromMilliseconds(delayMs), DispatcherPriority.Normal, (s, e) =>
				{
					((DispatcherTimer)s).Stop();
					Show(a);
				}, _textArea.Dispatcher);
				a.Timer.Start();
			}
			else
				Show(a);
		}

		public void RemoveAnnotation(UIElement content)
		{
			Annotation a = Find(content);
			if (a == null)
				return;
			if (a.Timer != null)
				a.Timer.Stop();
			a.Popup.IsOpen = false;
			a.Popup.Child = null;
			content.Visibility = Visibility.Collapsed;
			content.PreviewMouseDown -= OnContentMouseDown;
			_annotations.Remove(a);
		}

		public void RemoveAll()
		{
			foreach (Annotation a in _annotations.ToArray())
				RemoveAnnotation(a.Content);
		}

		private Annotation Find(UIElement content)
		{
			return _annotations.Find(a => a.Content == content);
		}

		private void Show(Annotation a)
		{
			if (a.Popup.Child != a.Content)
				a.Popup.Child = a.Content;
			a.Content.Visibility = Visibility.Visible;
			Place(a);
			a.Popup.IsOpen = true;
		}

		private void Hide(Annotation a)
		{
			if ((a.Behaviour & AnnotationBehaviour.HideButDontRemove) != 0)
			{
				a.Popup.IsOpen = false;
				a.Content.Visibility = Visibility.Collapsed;
			}
			else
				RemoveAnnotation(a.Content);
		}

		private void Place(Annotation a)
		{
			TextView view = _textArea.TextView;
			double x = 0, y = 0;
			if ((a.Behaviour & (AnnotationBehaviour.AutoXPosition | AnnotationBehaviour.AutoYPosition)) != 0)
			{
				Point p = view.GetVisualPosition(new TextViewPosition(a.Line + 1, a.Column + 1));
				if ((a.Behaviour & AnnotationBehaviour.AutoXPosition) != 0)
					x = p.X - view.HorizontalOffset;
				if ((a.Behaviour & AnnotationBehaviour.AutoYPosition) != 0)
					y = p.Y - view.VerticalOffset + view.DefaultLineHeight;
			}

			// In the right half the content is put left of the point; in the lower half above its line.
			HorizontalAlignment halign = x > view.ActualWidth / 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
			VerticalAlignment valign = y > view.ActualHeight / 2 ? VerticalAlignment.Bottom : VerticalAlignment.Top;
			var fe = a.Content as FrameworkElement;
			if (fe != null)
			{
				fe.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				if (halign == HorizontalAlignment.Right)
					x -= fe.DesiredSize.Width;
				if (valign == VerticalAlignment.Bottom)
					y -= fe.DesiredSize.Height + view.DefaultLineHeight;
			}
			var notified = a.Content as IAnnotationRuntimePosition;
			if (notified != null)
				notified.LineAlignmentNotification(halign, valign);

			a.Popup.HorizontalOffset = Math.Max(0, x);
			a.Popup.VerticalOffset = Math.Max(0, y);
		}

		private void Reposition()
		{
			foreach (Annotation a in _annotations)
			{
				if (a.Popup.IsOpen)
					Place(a);
			}
		}

		private void OnCaretPositionChanged(object sender, EventArgs e)
		{
			foreach (Annotation a in _annotations.ToArray())
			{
				if ((a.Behaviour & AnnotationBehaviour.HideOnCaretChange) != 0 && a.Popup.IsOpen)
					Hide(a);
			}
		}

		private void OnContentMouseDown(object sender, MouseButtonEventArgs e)
		{
			Annotation a = Find(sender as UIElement);
			if (a != null && (a.Behaviour & AnnotationBehaviour.HideOnClick) != 0)
				Hide(a);
		}
	}
}

/*
 * Draws an image with its top-left corner on a whole device pixel and sizes it to the bitmap's
 * pixel dimensions, so subpixel placement does not blur it. Measure and arrange both report
 * GetPixelSize, and OnRender draws the bitmap at the snapped offset from GetPixelOffset. After
 * each layout pass, a LayoutUpdated handler recomputes that offset and, if it moved, queues one
 * InvalidateVisual at Render priority. _lastPixelOffset is shared by the handler and OnRender, and
 * _scheduledInvalidateVisual keeps at most one redraw pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
 
namespace Jalvador.SharedLibrary
{
	public class AlignedImage : Image
	{
		public AlignedImage()
		{
			LayoutUpdated += OnLayoutUpdated;
		}

		/// <summary>
		/// The element's own origin, passed to GetPixelOffset to find where drawing should start.
		/// </summary>
		static Point ZeroPoint = new Point(0,0);
		/// <summary>
		/// Snapped offset of the last draw; OnRender writes it and the layout handler compares
		/// against it.
		/// </summary>
		Point _lastPixelOffset;
		DispatcherOperation _scheduledInvalidateVisual;

		void OnLayoutUpdated(Object obj, EventArgs args)
		{
			// Only an element that takes part in layout and has area gets its offset rechecked.
			if ( Visibility != Visibility.Collapsed 
				&& ActualWidth > 0 && ActualHeight > 0 )
			{
				Point newPixelOffset = GetPixelOffset(ZeroPoint);
				// Only a moved offset queues a redraw, so layout passes that leave the element on
				// the same pixel cost nothing more.
				if (!AreClose(newPixelOffset, _lastPixelOffset) )
				{
					_lastPixelOffset = newPixelOffset;
					DeferInvalidateVisual();
				}
			}
		}

		private void DeferInvalidateVisual()
		{
			// Several layout passes before the dispatcher runs collapse into one pending
			// invalidation.
			if (_scheduledInvalidateVisual != null)
				return;

			_scheduledInvalidateVisual = 
				Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(
					() =>
					{
						InvalidateVisual();
						// Cleared inside the callback so the next offset change can schedule
						// again.
						_scheduledInvalidateVisual = null;
					}));
		}

		protected override Size MeasureOverride(Size constraint)
		{
			// The offered constraint is ignored, so the element always asks for exactly the
			// bitmap's pixel size and never stretches it.
			return GetPixelSize();
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			return GetPixelSize();
		}

		private Size GetPixelSize()
		{
			if (Source == null 
				|| Visibility == Visibility.Collapsed)
				return new Size();

			var s = Source as System.Windows.Media.Imaging.BitmapSource;

			// Non-bitmap sources have no pixel counts, so their Width and Height in
			// device-independent units are used instead.
			double w = s == null ? Source.Width : s.PixelWidth;
			double h = s == null ? Source.Height : s.PixelHeight;

			var source = PresentationSource.FromVisual(this);
			if (source == null)
			{
				// Without a presentation source there is no device transform, so pixel counts are
				// used as units one-to-one.
				return new Size(w, h);
			}

			// Converts device pixels to units; for example, 100 pixels at 150% scaling become
			// about 66.67 units, which again cover exactly 100 device pixels.
			return (Size)source.CompositionTarget.TransformFromDevice.Transform(new Point(w, h));
		}

		/// <summary>
		/// Maps the point through the root visual's transform into device pixels, rounds it, and
		/// maps it back into this element's coordinates, so the result sits on a whole device
		/// pixel. Without a presentation source it returns (0,0).
		/// </summary>
		protected Point GetPixelOffset(Point point)
		{
			var source = PresentationSource.FromVisual(this);

			var pixelPoint = new Point();

			if (source != null)
			{
				var root = source.RootVisual;

				// First translate the point to the coordinate space of the root visual
				pixelPoint = TransformToAncestor(root).Transform(point);

				// adjust for any render transforms set on the root visual
				pixelPoint = ApplyVisualTransform( pixelPoint, root, inverse: false ); 

				// transform to device pixels
				Matrix matrix = source.CompositionTarget.TransformToDevice;
				pixelPoint = matrix.Transform(pixelPoint);

				// round it to integral value to avoid blurring
				pixelPoint.X = Math.Round(pixelPoint.X);
				// Math.Round uses round-half-to-even by default, so 12.4 becomes 12 and 12.5 also
				// becomes 12.
				pixelPoint.Y = Math.Round(pixelPoint.Y);

				// transform back
				pixelPoint = source.CompositionTarget.TransformFromDevice.Transform(pixelPoint);

				// adjust for any render transforms set on the root visual
				pixelPoint = ApplyVisualTransform( pixelPoint, root, inverse: true );  

				// transform to the coordinate space of this element
				pixelPoint = (root.TransformToDescendant(this)).Transform(pixelPoint);
			}
			return pixelPoint;
		}

		/// <summary>
		/// Non-bitmap sources fall back to the base Image rendering, with no alignment.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
			var s = Source as System.Windows.Media.Imaging.BitmapSource;
			if (s == null)
			{
				base.OnRender(dc);
				return;
			}

			// The offset is stored here so the layout handler compares against what was actually
			// drawn.
			_lastPixelOffset = GetPixelOffset(ZeroPoint);
			dc.DrawImage (s, new Rect(_lastPixelOffset, GetPixelSize()));
		}

		/// <summary>
		/// Combines the visual's render transform with its offset within its parent; a null visual
		/// yields the identity matrix.
		/// </summary>
		Matrix GetVisualTransform(Visual v)
		{
			if (v != null)
			{
				Matrix m = Matrix.Identity;

				Transform transform = VisualTreeHelper.GetTransform(v);
				if (transform != null)
				{
					Matrix cm = transform.Value;
					m = Matrix.Multiply(m, cm);
				}

				Vector offset = VisualTreeHelper.GetOffset(v);
				m.Translate(offset.X, offset.Y);

				return m;
			}

			return Matrix.Identity;
		}

		/// <summary>
		/// When inverting a non-invertible matrix with throwOnError false, it reports failure and
		/// returns the origin; with throwOnError true, Matrix.Invert throws instead.
		/// </summary>
		Point TryApplyVisualTransform(Point point, Visual v,
									   bool inverse, bool throwOnError, out bool success)
		{
			success = true;
			if (v != null)
			{
				Matrix visualTransform = GetVisualTransform(v);
				if (inverse)
				{
					if (!throwOnError && !visualTransform.HasInverse)
					{
						success = false;
						return new Point(0, 0);
					}

					visualTransform.Invert();
				}
				point = visualTransform.Transform(point);
			}
			return point;
		}

		Point ApplyVisualTransform(Point point, Visual v, bool inverse)
		{
			bool success = true;
			// throwOnError is always true here, so success stays true and a non-invertible root
			// transform throws.
			return TryApplyVisualTransform(point, v, inverse, true, out success);
		}

		bool AreClose(Point point1, Point point2)
		{
			return AreClose(point1.X, point2.X) && AreClose(point1.Y, point2.Y);
		}
		bool AreClose(double value1, double value2)
		{
			if (value1 == value2)
				return true;
			double delta = Math.Abs(value1 - value2);
			// Absolute tolerance of 1e-6, independent of the size of the values.
			return delta < 0.000001;
		}
	}
}

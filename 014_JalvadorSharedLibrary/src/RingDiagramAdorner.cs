/*
 * Draws red connector lines over the adorned element. The lines link the pins of the diagram's
 * module views into a ring: each module's out pin connects to the next module's in pin, and the
 * last module's out pin wraps to the first module's in pin. Every render collects the visible
 * module views from the DataContext's model, pairs their connectors, and routes each link as
 * either elbowed lines or drop-down lines. The adorner subscribes to the model's ModelChanged only
 * while loaded, and redraws when that event is raised. While drawing, snapped coordinates are
 * collected as snapping guidelines, so the guideline collections are reset before each pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

namespace Jalvador.SharedLibrary
{
	public class RingDiagramAdorner : Adorner
	{
		/// <summary>
		/// Because this is a struct, the rotation in FindInterconnections works only by assigning
		/// through array elements; a copy in a local would leave the array unchanged.
		/// </summary>
		private struct ConnectionPair
		{
			public DiagramConnector Out;
			public DiagramConnector In;
			public ConnectionPair(DiagramConnector @out, DiagramConnector @in)
			{
				this.Out = @out;
				this.In = @in;
			}
		}

		private string _inPinName;
		private string _outPinName;
		private bool _dropDownLines;

		private DiagramControl _diagramControl;

		/// <summary>
		/// Detaching from the old model before attaching to the new one keeps exactly one model
		/// subscribed.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			DetachFromModel(e.OldValue);
			AttachToModel(e.NewValue);
		}

		private void AttachToModel(object obj)
		{
			var model = obj as IDiagramViewModel;
			if (model != null)
			{
				model.ModelChanged += OnModelChanged;
			}
		}

		private void DetachFromModel(object obj)
		{
			var model = obj as IDiagramViewModel;
			if (model != null)
			{
				model.ModelChanged -= OnModelChanged;
			}
		}

		private void OnModelChanged(object sender, EventArgs e)
		{
			// BeginInvoke queues the redraw on the adorner's dispatcher, so the invalidation runs
			// after the handler returns, even when the event is raised on another thread.
			Dispatcher.BeginInvoke(new Action(InvalidateVisual));
		}

		/// <summary>
		/// Throws ArgumentNullException for a null control or adorned element, and also for a null
		/// or whitespace-only pin name.
		/// </summary>
		public RingDiagramAdorner(DiagramControl diagramControl, UIElement adorned, string inPinName, string outPinName, bool dropDownLines)
			: base(adorned)
		{
			if (diagramControl == null) { throw new ArgumentNullException("diagramControl"); }
			_diagramControl = diagramControl;

			if (adorned == null) { throw new ArgumentNullException("adorned"); }
			if (string.IsNullOrWhiteSpace(inPinName)) { throw new ArgumentNullException("inPinName"); }
			_inPinName = inPinName;

			if (string.IsNullOrWhiteSpace(outPinName)) { throw new ArgumentNullException("outPinName"); }
			_outPinName = outPinName;

			_dropDownLines = dropDownLines;

			// Not hit-test visible, so mouse input passes through the lines to the diagram
			// beneath.
			this.IsHitTestVisible = false;
			// On load, the adorner subscribes to the current DataContext first and then watches
			// for DataContext changes. Unload undoes both steps, so an unloaded adorner holds no
			// handler on the model.
			Loaded += (o, e) =>
				{
					AttachToModel(DataContext);
					DataContextChanged += OnDataContextChanged;
				};
			Unloaded += (o, e) =>
				{
					DataContextChanged -= OnDataContextChanged;
					DetachFromModel(DataContext);
				};
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (_dropDownLines)
			{
				DrawInterconnection2(drawingContext);
			}
			else
			{
				DrawInterconnection1(drawingContext);
			}
		}

		/// <summary>
		/// Forward links (in pin right of the out pin) are drawn as a straight line or a
		/// three-segment elbow. Backward links route around both modules: from the in pin leftward,
		/// down below the lower module, across, and up to the out pin.
		/// </summary>
		private void DrawInterconnection1(DrawingContext context)
		{
			var pen = GetDiagramPen();

			List<IDiagramModuleView> moduleList = new List<IDiagramModuleView>();
			FindModuleViews(AdornedElement, moduleList);
			var connections = FindInterconnections(moduleList);
			if (connections == null) { return; }

			// SnapToDevicePixels appends to these collections, so they must be fresh before any
			// point is snapped.
			this.VisualXSnappingGuidelines = new DoubleCollection();
			this.VisualYSnappingGuidelines = new DoubleCollection();
			foreach (var module in connections)
			{
				var outCon = module.Out;
				var inCon = module.In;
				if ((inCon != null) && (outCon != null))
				{
					var p1 = inCon.GetOffsetToVisual(this);
					p1 = SnapToDevicePixels(p1);
					var p2 = outCon.GetOffsetToVisual(this);
					p2 = SnapToDevicePixels(p2);
					var endPointSize = pen.Thickness;
					// Each pin gets a filled dot whose radii equal the pen thickness.
					context.DrawEllipse(pen.Brush, pen, p1, endPointSize, endPointSize);
					context.DrawEllipse(pen.Brush, pen, p2, endPointSize, endPointSize);

					if (p1.X > p2.X)
					{
						// Pins less than one unit apart vertically count as level and get a single
						// straight segment.
						if (Math.Abs(p1.Y - p2.Y) < 1)
						{
							context.DrawLine(pen, p2, p1);
						}
						else
						{
							var geometry = new StreamGeometry();
							using (var ctx = geometry.Open())
							{
								var om2 = outCon.ModuleView;
								var p3 = om2.TransformToVisual(this, new System.Windows.Point(om2.ModuleSize.Width, 0));
								var im = inCon.ModuleView;
								var p4 = im.TransformToVisual(this, new System.Windows.Point(0, 0));
								// The vertical run sits midway between the out module's right edge
								// and the in module's left edge. For example, edges at x=100 and
								// x=140 give mid=120 before snapping.
								var mid = SnapToDevicePixels(new System.Windows.Point((p3.X + p4.X) / 2, 0)).X;
								ctx.BeginFigure(p2, false, false);
								ctx.LineTo(new System.Windows.Point(mid, p2.Y), true, true);
								ctx.LineTo(new System.Windows.Point(mid, p1.Y), true, true);
								ctx.LineTo(p1, true, true);
							}

							context.DrawGeometry(null, pen, geometry);
						}
					}
					else
					{
						var geometry = new StreamGeometry();
						using (var ctx = geometry.Open())
						{
							var pad = 6;
							var om2 = outCon.ModuleView;
							// ModuleSize cast to a point is the module's bottom-right corner,
							// pushed 6 units further right and down.
							var p3 = om2.TransformToVisual(this, (System.Windows.Point)om2.ModuleSize + new Vector(pad, pad));
							p3 = SnapToDevicePixels(p3);
							var im = inCon.ModuleView;
							var p4 = im.TransformToVisual(this, new System.Windows.Point(-pad, im.ModuleSize.Height + pad));
							p4 = SnapToDevicePixels(p4);
							// WPF's Y axis grows downward, so Max picks the lower of the two
							// padded bottoms and the horizontal run clears both modules.
							var yMin = Math.Max(p4.Y, p3.Y);
							ctx.BeginFigure(p1, false, false);
							ctx.LineTo(new System.Windows.Point(p4.X, p1.Y), true, true);
							ctx.LineTo(new System.Windows.Point(p4.X, yMin), true, true);
							ctx.LineTo(new System.Windows.Point(p3.X, yMin), true, true);
							ctx.LineTo(new System.Windows.Point(p3.X, p2.Y), true, true);
							ctx.LineTo(p2, true, true);
						}

						context.DrawGeometry(null, pen, geometry);
					}
				}
			}
		}

		/// <summary>
		/// Every link drops below the whole diagram. It goes from the out pin to 6 units right of
		/// its module, down to a shared baseline, across to 6 units left of the in module, and up
		/// to the in pin.
		/// </summary>
		private void DrawInterconnection2(DrawingContext context)
		{
			var pen = GetDiagramPen();

			List<IDiagramModuleView> moduleList = new List<IDiagramModuleView>();
			FindModuleViews(AdornedElement, moduleList);
			var connections = FindInterconnections(moduleList);
			if (connections == null) { return; }

			this.VisualXSnappingGuidelines = new DoubleCollection();
			this.VisualYSnappingGuidelines = new DoubleCollection();

			// The list cannot be empty here, because a non-null result from FindInterconnections
			// needs at least two modules, so Max does not throw. The values are the modules'
			// bottom edges.
			var yMaxValues = moduleList.Select(module => module.TransformToVisual(this, (System.Windows.Point)module.ModuleSize).Y);
			var yMax = yMaxValues.Max();

			foreach (var module in connections)
			{
				var outCon = module.Out;
				var inCon = module.In;
				if ((inCon != null) && (outCon != null))
				{
					var p1 = inCon.GetOffsetToVisual(this);
					p1 = SnapToDevicePixels(p1);
					var p2 = outCon.GetOffsetToVisual(this);
					p2 = SnapToDevicePixels(p2);
					var endPointSize = pen.Thickness;
					context.DrawEllipse(pen.Brush, pen, p1, endPointSize, endPointSize);
					context.DrawEllipse(pen.Brush, pen, p2, endPointSize, endPointSize);

					var geometry = new StreamGeometry();
					using (var ctx = geometry.Open())
					{
						var pad = 6;
						var om2 = outCon.ModuleView;
						var p3 = om2.TransformToVisual(this, new System.Windows.Point(om2.ModuleSize.Width + pad, 0));
						p3 = SnapToDevicePixels(p3);
						var im = inCon.ModuleView;
						var p4 = im.TransformToVisual(this, new System.Windows.Point(-pad, 0));
						p4 = SnapToDevicePixels(p4);
						// Forward links run along the lowest module bottom, and backward links run
						// 6 units lower, so the two kinds do not overlap.
						var yMin = SnapToDevicePixels(new System.Windows.Point(0, p1.X > p2.X ? yMax : (yMax + pad))).Y;
						ctx.BeginFigure(p2, false, false);
						ctx.LineTo(new System.Windows.Point(p3.X, p2.Y), true, true);
						ctx.LineTo(new System.Windows.Point(p3.X, yMin), true, true);
						ctx.LineTo(new System.Windows.Point(p4.X, yMin), true, true);
						ctx.LineTo(new System.Windows.Point(p4.X, p1.Y), true, true);
						ctx.LineTo(p1, true, true);
					}
					context.DrawGeometry(null, pen, geometry);
				}
			}
		}

		/// <summary>
		/// The thickness is ScaleToDevicePixels, doubled when the diagram control uses big images.
		/// Endpoint dot size follows from this thickness.
		/// </summary>
		private Pen GetDiagramPen()
		{
			var color = Colors.Red;
			var brush = new SolidColorBrush(color);
			double thickness = DPIScalingHelper.ScaleToDevicePixels;
			if (DiagramControl.GetUseBigImages(_diagramControl))
			{
				thickness += thickness;
			}

			return new Pen(brush, thickness);
		}

		/// <summary>
		/// The point is converted to screen coordinates and back, which throws if the adorner is
		/// not connected to a presentation source. It is then offset by half of ScaleToDevicePixels
		/// on both axes, and each coordinate is recorded as a guideline.
		/// </summary>
		private Point SnapToDevicePixels(Point point)
		{
			point = this.PointToScreen(point);
			point = this.PointFromScreen(point);

			var halfPixelOffset = DPIScalingHelper.ScaleToDevicePixels / 2;
			point.Offset(halfPixelOffset, halfPixelOffset);

			AddSnapLine(this.VisualXSnappingGuidelines, point.X);
			AddSnapLine(this.VisualYSnappingGuidelines, point.Y);

			return point;
		}

		private void AddSnapLine(DoubleCollection collection, double value)
		{
			// Without big images the guideline gets a second half-offset. If ScaleToDevicePixels
			// were 1, a snapped 10.5 would be stored as 11.
			var offset = DiagramControl.GetUseBigImages(_diagramControl) ? value : value + (DPIScalingHelper.ScaleToDevicePixels / 2);
			// Values within 0.01 of an existing guideline are skipped, so shared coordinates add
			// only one line.
			if (collection.Any(v => Math.Abs(v - offset) < 0.01)) { return; }
			collection.Add(offset);
		}

		/// <summary>
		/// Collects the root view first, then each direct child's view in model order; this order
		/// decides the ring sequence. Nothing is collected unless the root view lies under the
		/// diagram control, and each child view must also lie under it.
		/// </summary>
		private void FindModuleViews(DependencyObject element, List<IDiagramModuleView> moduleList)
		{
			var vm = this.DataContext as IDiagramViewModel;
			var rootM = vm == null ? null : vm.Root;
			if (rootM != null)
			{
				var rootV = rootM.View;
				if ((rootV != null) && rootV.IsVisualDescendantOf(_diagramControl))
				{
					moduleList.Add(rootV);
					if (rootM.Children != null)
					{
						foreach (var m in rootM.Children)
						{
							var v = m.View;
							if ((v != null) && v.IsVisualDescendantOf(_diagramControl))
							{
								moduleList.Add(v);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null when fewer than two modules carry a pin with either name. Otherwise each
		/// such module yields a pair of its first matching out and in connectors. The In values are
		/// then rotated one step left. For modules A, B, C the pairs become (A.out, B.in), (B.out,
		/// C.in), (C.out, A.in). A pair with a missing side is skipped when drawing.
		/// </summary>
		private ConnectionPair[] FindInterconnections(IEnumerable<IDiagramModuleView> modules)
		{
			string outName = _outPinName;
			string inName = _inPinName;
			if ((modules == null) || (modules.Where(m => (m.Connectors != null) && m.Connectors.Any(c => (c.Name == inName) || (c.Name == outName))).Count() < 2)) { return null; }
			var connections = modules
				.Select(module => new { module, inCon = module.Connectors == null ? null : module.Connectors.FirstOrDefault(c => c.Name == inName) })
				.Select(a => new { a.module, a.inCon, outCon = a.module.Connectors == null ? null : a.module.Connectors.FirstOrDefault(c => c.Name == outName) })
				.Where(a => (a.inCon != null) || (a.outCon != null))
				.Select(a => new ConnectionPair(a.outCon, a.inCon))
				.ToArray();
			if (connections.Length < 2) { return null; }
			var inConn = connections[0].In;
			for (int i = 1; i < connections.Length; i++)
			{
				connections[i - 1].In = connections[i].In;
			}
			connections[connections.Length - 1].In = inConn;
			return connections;
		}
	}
}

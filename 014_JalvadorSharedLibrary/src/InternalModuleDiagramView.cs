/*
 * Control that draws a controller module in a diagram. It reports its rendered size and the
 * connector points taken from the module's static geometry, which it finds through its DataContext
 * view model.
 */
#region

using System.Collections.Generic;
using System.Linq;
using SW = System.Windows;
using C = System.Windows.Controls;
using M = System.Windows.Media;
using SMA = Jalvador.SharedLibrary.XSD;

#endregion

namespace Jalvador.SharedLibrary
{
	public class InternalModuleDiagramView : C.Control, IDiagramModuleView
	{
		/// <summary>
		/// Initializer for the default view style.
		/// </summary>
		static InternalModuleDiagramView()
		{
			// Makes the theme style keyed by this type the default template for the control.
			DefaultStyleKeyProperty.OverrideMetadata(typeof (InternalModuleDiagramView), new SW.FrameworkPropertyMetadata(typeof (InternalModuleDiagramView)));
		}
		#region Implementation of IDiagramModuleView
		/// <summary>
		///   Implements IDiagramModuleView.ModuleSize
		/// </summary>
		public SW.Size ModuleSize
		{
			// Rendered size, which is zero before the first layout pass.
			get { return new SW.Size(ActualWidth, ActualHeight); }
		}

		/// <summary>
		/// Determines the current layout of the module as a set of connector positions.
		/// </summary>
		public IEnumerable<DiagramConnector> Connectors
		{
			get
			{
				var vm = DataContext as IDiagramModuleViewModel;
				IControllerModuleControl controllerControl = vm == null ? null : vm.Module as IControllerModuleControl;
				// Any missing link in the chain from view model to geometry makes this null, so
				// the property returns null instead of throwing.
				SMA.connectorInfo_t[] connectors = controllerControl == null || controllerControl.Module == null || controllerControl.Module.StaticData == null || controllerControl.Module.StaticData.Geometry == null ? null : controllerControl.Module.StaticData.Geometry.Connectors;
				// Offsets are fractions of the rendered size, so offset (0.5, 1) on a 200 by 80
				// view gives point (100, 80). The sequence is lazy and reads the size each time it
				// is enumerated.
				return connectors == null ? null : connectors.Select(c => new {c, pt = new SW.Point(c.Offset.X*ActualWidth, c.Offset.Y*ActualHeight)}).Select(a => new DiagramConnector(this, a.c.Name, a.pt));
			}
		}
		#endregion

		M.GeneralTransform IView.TransformToVisual(M.Visual visual)
		{
			return TransformToVisual(visual);
		}
	}
}

/*
 * Templated control that shows a diagram module and reports its size and connector positions.
 * Connector positions come from the device behind the DataContext and are scaled by the control's
 * current size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
	public class IntelligentDeviceView : Control, IDiagramModuleView
	{
		static readonly Type _myType;

		static IntelligentDeviceView()
		{
			_myType = typeof(IntelligentDeviceView);
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(_myType));
		}

		public Size ModuleSize
		{
			get { return new Size(ActualWidth, ActualHeight); }
		}

		public IEnumerable<DiagramConnector> Connectors
		{
			get
			{
				var vm = this.DataContext as IDiagramModuleViewModel;
				var device = vm == null ? null : vm.Module as IIntelligentDevice;
				var info = device == null ? null : device.ConnectorsInfo;

				if (info == null)
					return null;

				// Offsets are fractions of the size: (1, 0.5) on a 200 by 100 control gives (200,
				// 50). The query is lazy, so it uses the size at the time of enumeration.
				return
					from c in info
					let pt = new Point(c.Offset.X * ActualWidth, c.Offset.Y * ActualHeight)
					select new DiagramConnector(this, c.Name, pt);
			}
		}

		GeneralTransform IView.TransformToVisual(Visual a)
		{
			return TransformToVisual(a);
		}
	}
}

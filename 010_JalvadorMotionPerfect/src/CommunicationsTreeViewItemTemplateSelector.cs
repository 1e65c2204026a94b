/*
 * Picks the tree-view template for a communications parameters item by looking up a keyed resource
 * from the container upward. Items of other types, a null item, or a container that is not a
 * FrameworkElement get null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect
{
	public class CommunicationsTreeViewItemTemplateSelector : DataTemplateSelector
	{
		#region method SelectTemplate
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			FrameworkElement elem = container as FrameworkElement;

			if (elem != null && item != null && item is ControllerCommsParameters)
			{
				ControllerCommsParameters controllerComms = item as ControllerCommsParameters;
				// Editable write-only parameters take this template before any transport check,
				// whatever the transport subclass. FindResource throws if a key is not found in
				// scope.
				if (!controllerComms.CanBeReadFromController && controllerComms.IsEditable)
				{
					return elem.FindResource("ParametersWriteOnly") as System.Windows.DataTemplate;
				}
				else if (item is ControllerCommsParameters_Ethernet)
				{
					return elem.FindResource("EthernetPropertiesItemTemplate") as System.Windows.DataTemplate;
				}
				else if (item is ControllerCommsParameters_Serial)
				{
					return elem.FindResource("SerialPropertiesItemTemplate") as System.Windows.DataTemplate;
				}
				else if (item is ControllerCommsParameters_PCI)
				{
					return elem.FindResource("PCIPropertiesItemTemplate") as System.Windows.DataTemplate;
				}
				else if (item is ControllerCommsParameters_USB)
				{
					return elem.FindResource("USBPropertiesItemTemplate") as System.Windows.DataTemplate;
				}
			}

			return null;
		}
		#endregion method SelectTemplate
	}
}

/*
 * View model for a controller module shown in a diagram. It wraps the module's control, makes an
 * InternalModuleDiagramView carrying a tooltip from a component resource, and loads the small and
 * big mount images for the controller's product id.
 */
using System.Windows;
using SM = System.Windows.Media;

namespace Jalvador.SharedLibrary
{
	public class InternalModuleViewModel : DiagramModuleViewModel<InternalModuleDiagramView>
	{
		/// <summary>
		/// A null module passes null to the base constructor, which throws ArgumentNullException
		/// before this body dereferences module.
		/// </summary>
		public InternalModuleViewModel(IDiagramViewModel diagramViewModel, ControllerModule module)
			: base(diagramViewModel, module == null ? null : module.Control, () => new InternalModuleDiagramView{ToolTip = Application.Current.FindResource(new ComponentResourceKey(typeof(ModuleMountPanel), "ModuleMountPanelToolTip"))})
		{
			int productCode = module.Controller.ProductId;
			SmallImage = ParameterRepository.LoadControllerMountImage(productCode, false);
			BigImage = ParameterRepository.LoadControllerMountImage(productCode, true);
		}

		public SM.ImageSource SmallImage { get; private set; }

		public SM.ImageSource BigImage { get; private set; }
	}
}

using System.Windows;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
	internal class PanasonicRTEXDescriptor : IModuleDescriptor
	{
		#region IModuleDescriptor

		public bool IsDescriptorOf(int id)
		{
			// Only module id 37 is handled by this descriptor.
			bool bIsDescriptorOf = (id == PanasonicRTEXPlugIn.ID);
			return bIsDescriptorOf;
		}

		public IControllerModuleControl CreateModule(ControllerModule module)
		{
			// Returns null for a missing module or one with another id, so callers must check the
			// result.
			if (module == null || !IsDescriptorOf(module.Id))
			{
				return null;
			}

			IControllerModuleControl moduleControl = new PanasonicRTEXModuleControl(module);
			return moduleControl;
		}

		public IStartupProgramEditor CreateStartupProgramEditor(WizardDialog dialog, IStartupProgramEditHelper startupProgramEditHelper)
		{
			IStartupProgramEditor editor = new STARTUPProgramEditor(dialog, startupProgramEditHelper);
			return editor;
		}

		#endregion IModuleDescriptor
	}
}

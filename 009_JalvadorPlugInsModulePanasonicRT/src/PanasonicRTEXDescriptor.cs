/*
 * Registers the Panasonic RTEX plug-in with the host. It reports whether a module id belongs to
 * the plug-in, and it builds both the module control and the startup-program editor for it.
 */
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
			return id == PanasonicRTEXPlugIn.ID;
		}

		public IControllerModuleControl CreateModule(ControllerModule module)
		{
			// A null module or a module with another id gets null instead of a control.
			if (module == null || !IsDescriptorOf(module.Id))
			{
				return null;
			}

			return new PanasonicRTEXModuleControl(module);
		}

		public IStartupProgramEditor CreateStartupProgramEditor(WizardDialog dialog, IStartupProgramEditHelper startupProgramEditHelper)
		{
			return new STARTUPProgramEditor(dialog, startupProgramEditHelper);
		}

		#endregion IModuleDescriptor
	}
}

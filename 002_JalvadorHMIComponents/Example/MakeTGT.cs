using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jalvador.HMIComponents.Editor;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents.Example
{
	/// <summary>
	/// Writes the catalogues 012's TGTRepository reads, TGT\&lt;Platform&gt;.TGT: the WinForms
	/// controls and the page (HMIEditorControl) imported with TGT.ImportAssembly, with the members
	/// a page uses marked used (and the value-like ones bindable).
	/// </summary>
	static class MakeTGT
	{
		static readonly string[] Controls = { "System.Windows.Forms.Button", "System.Windows.Forms.Label", "System.Windows.Forms.TextBox",
			"System.Windows.Forms.CheckBox", "System.Windows.Forms.ProgressBar", "System.Windows.Forms.TrackBar", "System.Windows.Forms.Panel" };
		static readonly string[] Properties = { "Location", "Size", "Text", "BackColor", "ForeColor", "Font", "Enabled", "Visible", "Value", "Checked", "Minimum", "Maximum" };
		static readonly string[] Bindable = { "Text", "Value", "Checked", "Enabled", "Visible", "BackColor" };
		static readonly string[] Events = { "Click", "TextChanged", "CheckedChanged", "ValueChanged", "LostFocus" };
		static readonly string[] PageProperties = { "BackColor", "Size", "BindingRefreshPeriod" };

		public static void Write(string folder)
		{
			var tgt = new TGT();
			tgt.LoadSystemAssemblies(false);
			tgt.ImportAssembly(typeof(HMIEditorControl).Assembly, null, true);
			foreach (Component c in tgt.Components)
			{
				bool isPage = c.TypeName == typeof(HMIEditorControl).FullName;
				c.IsUsed = isPage || Controls.Contains(c.TypeName);
				c.IsVisible = c.IsUsed && !isPage;
				c.Name = c.TypeName.Substring(c.TypeName.LastIndexOf('.') + 1);
				foreach (Property p in c.Properties)
				{
					p.IsUsed = c.IsUsed && (isPage ? PageProperties : Properties).Contains(p.Name);
					p.IsBindable = p.IsUsed && !isPage && Bindable.Contains(p.Name);
					if (p.IsBindable)
						p.BindingMode = HMIBindingMode.ReadWrite;
				}
				foreach (Event e in c.Events)
					e.IsUsed = c.IsUsed && !isPage && Events.Contains(e.Name);
			}
			// Only what a page uses is kept, so the catalogue stays small.
			foreach (Component c in tgt.Components.Where(c => !c.IsUsed).ToList())
				tgt.Components.Remove(c);
			foreach (Component c in tgt.Components)
			{
				foreach (Property p in c.Properties.Where(p => !p.IsUsed).ToList())
					c.Properties.Remove(p);
				foreach (Event e in c.Events.Where(e => !e.IsUsed).ToList())
					c.Events.Remove(e);
			}
			tgt.UpdateUsedAssemblies();
			Directory.CreateDirectory(folder);
			foreach (Platform platform in Enum.GetValues(typeof(Platform)))
				tgt.Save(Path.Combine(folder, platform + "." + TGTRepository.tgtFileExtension));
		}
	}
}

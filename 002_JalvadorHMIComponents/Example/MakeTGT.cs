using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Jalvador.HMIComponents.Editor;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents.Example
{
	/// <summary>
	/// Writes the catalogues 012's TGTRepository reads, TGT\&lt;Platform&gt;.TGT: the HMI controls
	/// of the panel runtime (HMIClient.exe) and the page (HMIEditorControl) imported with
	/// TGT.ImportAssembly, with the members a page uses marked used (and the value-like ones bindable).
	/// </summary>
	static class MakeTGT
	{
		static readonly string[] Controls = { "TVBButton", "TVBLabel", "TVBTextBox", "TVBProgressBar", "TVBLine", "TVBVKPad", "TVBVirtKeyBoard", "TVBUnknown" };
		// Used, but not offered in a toolbox: the keyboard pops up in focused edit, the placeholder stands for unknown types.
		static readonly string[] Internal = { "TVBVirtKeyBoard", "TVBUnknown" };
		// The panel (001) places a control by Left/Top/Width/Height, so a page holds those.
		static readonly string[] Properties = { "Left", "Top", "Width", "Height", "Text", "BackColor", "ForeColor", "Font", "Enabled", "Visible" };
		static readonly string[] Bindable = { "Text", "Value", "Enabled", "Visible", "BackColor" };
		static readonly string[] Events = { "Click", "TextChanged", "GotFocus", "LostFocus", "ButtonDown", "ButtonUp" };
		static readonly string[] PageProperties = { "BackColor", "Size", "BindingRefreshPeriod" };

		/// <summary>
		/// A value the control declares itself and a page can store: writable, of a simple type, and
		/// neither the designer switch, nor runtime state (m_*), nor Width/Height (listed in Properties).
		/// </summary>
		static bool IsOwnSetting(PropertyInfo pi, Assembly client)
		{
			Type t = pi.PropertyType;
			return pi.DeclaringType.Assembly == client && pi.CanWrite && !new[] { "DesignerMode", "Width", "Height" }.Contains(pi.Name) && !pi.Name.StartsWith("m_")
				&& (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(System.Drawing.Color) || t == typeof(System.Drawing.Font));
		}

		/// <summary>
		/// <paramref name="client"/> is the loaded HMIClient.exe; a property its controls declare
		/// themselves is used too.
		/// </summary>
		public static void Write(string folder, Assembly client)
		{
			var tgt = new TGT();
			tgt.ImportAssembly(client, null, true);
			tgt.ImportAssembly(typeof(HMIEditorControl).Assembly, null, true);
			foreach (Component c in tgt.Components)
			{
				bool isPage = c.TypeName == typeof(HMIEditorControl).FullName;
				c.Name = c.TypeName.Substring(c.TypeName.LastIndexOf('.') + 1);
				c.IsUsed = isPage || (c.AssemblyName == client.GetName().Name && Controls.Contains(c.Name));
				c.IsVisible = c.IsUsed && !isPage;
				c.IsInternal = isPage || Internal.Contains(c.Name);
				Type type = isPage ? null : client.GetType(c.TypeName);
				foreach (Property p in c.Properties)
				{
					p.IsUsed = c.IsUsed && ((isPage ? PageProperties : Properties).Contains(p.Name)
						|| (type != null && type.GetProperties().Any(pi => pi.Name == p.Name && pi.PropertyType.FullName == p.TypeName && IsOwnSetting(pi, client))));
					p.IsBindable = p.IsUsed && !isPage && Bindable.Contains(p.Name);
					if (p.IsBindable)
						p.BindingMode = HMIBindingMode.ReadWrite;
					// A control with no size of its own (a plain Control) gets one, so it can be dropped on a page.
					if (p.IsUsed && (p.Name == "Width" || p.Name == "Height") && type != null && ((Control)Activator.CreateInstance(type)).Size.IsEmpty)
						p.DefaultValue = p.Name == "Width" ? "100" : "30";
					// Page fonts are read back in pixels: a new control starts with the stock panel font.
					if (p.IsUsed && p.Name == "Font" && type != null)
						p.DefaultValue = string.Format("{0}:{1}:{2}", Serializers.StockFontFamilyName, Serializers.StockFontSizeInPixels, (int)Serializers.StockFontStyle);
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

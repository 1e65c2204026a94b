using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jalvador.HMIComponents.Editor;
using Jalvador.TGDLib;
using static Jalvador.TGDLib.TGDData;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// Shows a page as it looks when it runs: the controls of its TGD file, live, on the page's
	/// size and colour. There is no controller behind it, so bindings and event actions stay
	/// idle and the controls show their own values. Images are looked up in
	/// <see cref="HmiContentPath"/>.
	/// </summary>
	public class HMIEmulator : UserControl, IControlContext
	{
		string _hmiContentPath;
		HMIPage _page;
		readonly Panel _surface = new Panel();

		public HMIEmulator()
		{
			AutoScroll = true;
			_surface.Location = new Point(0, 0);
			Controls.Add(_surface);
		}

		/// <summary>
		/// Folder holding the design's TGD pages and images.
		/// </summary>
		public string HmiContentPath
		{
			get { return _hmiContentPath; }
			set { _hmiContentPath = value; }
		}

		public HMIPage Page
		{
			get { return _page; }
		}

		/// <summary>
		/// Controls of the shown page.
		/// </summary>
		public Control.ControlCollection PageControls
		{
			get { return _surface.Controls; }
		}

		string Locate(string fileName)
		{
			if (Path.IsPathRooted(fileName) || string.IsNullOrEmpty(_hmiContentPath))
				return fileName;
			return Path.Combine(_hmiContentPath, fileName);
		}

		/// <summary>
		/// Shows the page; null clears the view.
		/// </summary>
		public void Emulate(HMIPage page)
		{
			_page = page;
			_surface.SuspendLayout();
			try
			{
				foreach (Control c in _surface.Controls.Cast<Control>().ToList())
					c.Dispose();
				_surface.Controls.Clear();
				if (page == null)
					return;

				var tgd = new TGDData();
				tgd.Load(Locate(page.FileName));
				_surface.Size = tgd.Form.Size;
				_surface.BackColor = tgd.Form.BackColor;
				// As on the panel, a control starts from the catalogue's defaults; the page holds what differs.
				TGT tgt = TGTRepository.GetItem(tgd.Form.Platform);

				foreach (ComponentDescriptor cd in tgd.Components.Where(c => !c.IsPopup))
				{
					Type type = LoadedAssembly.ResolveControlType(cd.AssemblyName, cd.ControlType);
					Control control = type == null ? null : Activator.CreateInstance(type) as Control;
					if (control == null)
						continue;
					control.Name = cd.Name;
					_surface.Controls.Add(control);
					control.BringToFront();
					var defaults = tgt.FindComponent(cd.ControlType);
					if (defaults != null)
						foreach (Property p in defaults.Properties)
							ApplyValue(control, p.Name, p.DefaultValue);
					foreach (ComponentDescriptor.Property p in cd.Properties)
						ApplyValue(control, p.Name, p.Value);
				}
			}
			finally
			{
				_surface.ResumeLayout();
			}
		}

		void ApplyValue(Control control, string name, string value)
		{
			if (string.IsNullOrEmpty(value))
				return;
			PropertyDescriptor pd = TypeDescriptor.GetProperties(control)[name];
			if (pd == null || pd.IsReadOnly)
				return;
			try
			{
				pd.SetValue(control, Serializers.ParseValue(value, pd.PropertyType, this));
			}
			catch (Exception)
			{
				// A value the control refuses leaves its default, as the runtime does.
			}
		}

		#region IControlContext

		public Control FindSiblingControl(string name)
		{
			return _surface.Controls.Cast<Control>().FirstOrDefault(c => c.Name == name);
		}

		public Image FindImage(string name)
		{
			string file = Locate(name);
			return File.Exists(file) ? Image.FromFile(file) : null;
		}

		public event ImageUpdatedHandler ImageUpdated;

		public void FireImageUpdated(Image oldImage, Image newImage)
		{
			ImageUpdated?.Invoke(oldImage, newImage);
		}

		public event PageRenamedHandler PageRenamed;

		public void FirePageRenamed(string oldPageName, string newPageName)
		{
			PageRenamed?.Invoke(oldPageName, newPageName);
		}

		#endregion
	}
}

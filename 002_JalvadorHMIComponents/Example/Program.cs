using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents.Example
{
	/// <summary>
	/// Opens a TGD page in HMIEditor: HMIEditorExample.exe [page.tgd] (default Main.tgd beside the
	/// exe; a missing page is created empty, 640x480). The toolbar drags a new Button, aligns, undoes, saves and shows the page in
	/// HMIEmulator. "HMIEditorExample.exe --make-tgt folder" writes the TGT catalogues instead.
	/// </summary>
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			// The HMI controls come from the panel runtime, as in the designer: loaded by file, not exported to TGD.
			var client = HMIEditorControl.LoadAndRegisterAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HMIClient.exe"), false);
			if (args.Length == 2 && args[0] == "--make-tgt")
			{
				MakeTGT.Write(args[1], client);
				return 0;
			}
			string file = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Main.tgd"));
			if (!File.Exists(file))
				HMIPage.CreateEmptyTGD(file, new HMIDesign(null) { Platform = Platform.WindowsCE, ScreenSize = new Size(640, 480) }, null);
			Application.EnableVisualStyles();
			Application.Run(new EditorForm(file));
			return 0;
		}
	}

	class FolderContext : IFileFolderContext
	{
		readonly string _folder;
		public FolderContext(string folder) { _folder = folder; }
		public string BuildFileLocation(string file) { return Path.Combine(_folder, file); }
	}

	class ToolboxItem : IHMIComponentDescription
	{
		public Component ComponentDescription { get; set; }
	}

	class EditorForm : Form
	{
		readonly HMIEditor _editor = new HMIEditor();
		readonly HMIPage _page;
		readonly string _folder;

		public EditorForm(string file)
		{
			Text = "HMIEditor - " + Path.GetFileName(file);
			ClientSize = new Size(900, 640);
			_folder = Path.GetDirectoryName(file);
			_page = new HMIPage() { FileName = Path.GetFileName(file) };

			var bar = new ToolStrip();
			var drag = new ToolStripButton("Drag a Button");
			drag.MouseDown += (s, e) => StartDrag("Jalvador.HMI.Controls.TVBButton");
			bar.Items.Add(drag);
			bar.Items.Add(new ToolStripButton("Select all", null, (s, e) => _editor.EditorControl.SelectAll()));
			bar.Items.Add(new ToolStripButton("Align lefts", null, (s, e) => _editor.EditorControl.Selected_AlignToLeft()));
			bar.Items.Add(new ToolStripButton("Same size", null, (s, e) => _editor.EditorControl.Selected_SameSize()));
			bar.Items.Add(new ToolStripButton("Undo", null, (s, e) => _editor.EditorControl.Undo()));
			bar.Items.Add(new ToolStripButton("Redo", null, (s, e) => _editor.EditorControl.Redo()));
			bar.Items.Add(new ToolStripButton("Copy", null, (s, e) => _editor.EditorControl.CopySelectedToClipboard()));
			bar.Items.Add(new ToolStripButton("Paste", null, (s, e) => _editor.EditorControl.PasteFromClipboard(null)));
			bar.Items.Add(new ToolStripButton("Save", null, (s, e) => _editor.EditorControl.Save(true)));
			bar.Items.Add(new ToolStripButton("Emulate", null, (s, e) => Emulate()));

			_editor.Dock = DockStyle.Fill;
			_editor.BackColor = Color.DimGray;
			Controls.Add(_editor);
			Controls.Add(bar);
			_editor.Load(_page, new FolderContext(_folder), p => new PrivateTGT(p));
			// As the designer does once the editor has its window: changes are recorded for undo.
			_editor.EditorControl.IsCollectingUndo = true;
		}

		void StartDrag(string typeName)
		{
			var tgt = _editor.EditorControl.TGTFilter;
			var component = tgt == null ? null : tgt.ParentTGT.FindComponent(typeName);
			if (component == null)
				return;
			var data = new DataObject(typeof(IHMIComponentDescription).FullName, new ToolboxItem() { ComponentDescription = component });
			DoDragDrop(data, DragDropEffects.Copy);
		}

		void Emulate()
		{
			var f = new Form() { Text = "HMIEmulator", ClientSize = _editor.EditorControl.Size };
			var emulator = new HMIEmulator() { Dock = DockStyle.Fill, HmiContentPath = _folder };
			f.Controls.Add(emulator);
			emulator.Emulate(_page);
			f.Show(this);
		}
	}
}

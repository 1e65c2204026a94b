using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.TGDLib;
using Xunit;

namespace Jalvador.Tests.P002
{
	/// <summary>
	/// The editor jobs on a real page under Xvfb: drop components, arrange them, undo and redo,
	/// copy and paste, save and reload, emulate. The TGT catalogues come with HMIComponents; the
	/// HMI controls they list are loaded from 001's HMIClient.exe, as the designer does.
	/// </summary>
	public class EditorTests : IDisposable
	{
		readonly string _folder = Path.Combine(Path.GetTempPath(), "p002_" + Guid.NewGuid().ToString("N"));
		readonly Form _form = new Form() { ClientSize = new Size(900, 700) };
		readonly HMIEditor _editor = new HMIEditor() { Dock = DockStyle.Fill };
		readonly HMIPage _page = new HMIPage() { FileName = "Main.tgd" };

		internal class Folder : IFileFolderContext
		{
			readonly string _path;
			public Folder(string path) { _path = path; }
			public string BuildFileLocation(string file) { return Path.Combine(_path, file); }
		}

		class Item : IHMIComponentDescription
		{
			public Jalvador.TGDLib.Component ComponentDescription { get; set; }
		}

		static EditorTests()
		{
			HMIEditorControl.LoadAndRegisterAssembly(ClientExe(), false);
		}

		/// <summary>
		/// HMIClient.exe beside the tests (001 in the test build), else 001's own build output.
		/// </summary>
		static string ClientExe([CallerFilePath] string thisFile = "")
		{
			string beside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HMIClient.exe");
			return File.Exists(beside) ? beside
				: Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "001_Jalvador", "bin", "Debug", "HMIClient.exe"));
		}

		public EditorTests()
		{
			Directory.CreateDirectory(_folder);
			HMIPage.CreateEmptyTGD(Path.Combine(_folder, _page.FileName),
				new HMIDesign(null) { Platform = Platform.WindowsCE, ScreenSize = new Size(640, 480) }, null);
			_form.Controls.Add(_editor);
			_form.Show();
			_editor.Load(_page, new Folder(_folder), p => new PrivateTGT(p));
			// As the designer does once the editor has its window: changes are recorded for undo.
			Control.IsCollectingUndo = true;
			Application.DoEvents();
		}

		public void Dispose()
		{
			_form.Dispose();
			Directory.Delete(_folder, true);
		}

		HMIEditorControl Control { get { return _editor.EditorControl; } }

		static void Invoke(object target, string method, params object[] args)
		{
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
		}

		/// <summary>
		/// Drags a component description onto the page and drops it at the given page point, the way
		/// the toolbox does.
		/// </summary>
		ContentHost Drop(string typeName, Point at)
		{
			return Drop(Control, typeName, at);
		}

		internal static ContentHost Drop(HMIEditorControl editor, string typeName, Point at)
		{
			// The editor ignores a drag entering right after a drop.
			System.Threading.Thread.Sleep(150);
			var item = new Item() { ComponentDescription = editor.TGTFilter.ParentTGT.FindComponent(typeName) };
			var data = new DataObject(typeof(IHMIComponentDescription).FullName, item);
			Point screen = editor.PointToScreen(at);
			Invoke(editor, "OnDragEnter", new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.Copy, DragDropEffects.None));
			object mode = editor.Mode;
			Assert.NotNull(mode);
			Invoke(mode, "OnDragEnter", new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.Copy, DragDropEffects.None));
			Invoke(mode, "OnDragOver", new DragEventArgs(data, 1, screen.X, screen.Y, DragDropEffects.Copy, DragDropEffects.None));
			Invoke(mode, "OnDragDrop", new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.Copy, DragDropEffects.None));
			Application.DoEvents();
			return editor.Selection.AnchorControl;
		}

		[Fact]
		public void DropArrangeUndoRedoCopyPasteSaveAndReload()
		{
			Control.UseObjectSnap = false;
			ContentHost a = Drop("Jalvador.HMI.Controls.TVBButton", new Point(100, 100));
			ContentHost b = Drop("Jalvador.HMI.Controls.TVBLabel", new Point(300, 250));
			Assert.Equal(new[] { "TVBButton1", "TVBLabel1" }, Control.Hosts.Select(h => h.Content.Name).OrderBy(n => n));
			Point aAt = a.Content.Location;

			// Undo removes the dropped label, redo brings it back.
			Control.Undo();
			Assert.Single(Control.Hosts);
			Control.Redo();
			b = Control.FindHostByContentName("TVBLabel1");
			Assert.NotNull(b);

			// Select both (the label last, so it is the anchor), move, align and size.
			Control.SetActiveElements(new object[] { a, b });
			Control.MoveSelectedRight();
			Assert.Equal(aAt.X + 1, a.Content.Left);
			Control.Selected_AlignToLeft();
			Assert.Equal(b.Content.Left, a.Content.Left);
			Control.Selected_SameSize();
			Assert.Equal(b.Content.Size, a.Content.Size);
			Control.Undo();
			Assert.NotEqual(b.Content.Size, a.Content.Size);
			Control.Redo();
			Assert.Equal(b.Content.Size, a.Content.Size);

			// A binding and an event action on the button.
			var text = a.GetPropertyHost("Text");
			var binding = text.GetBindingCopy();
			binding.MCSource = MCSourceBase.FromTGDBinding("VR:12");
			text.Binding = binding;
			var click = a.GetEventHost("Click");
			var actions = click.GetActionListCopy();
			actions.Actions.Add(EventActionBase.FromTGDAction("GotoPage;Main"));
			click.ActionList = actions;

			// Copy and paste give a third control under a new name.
			Control.SetActiveElements(new object[] { a });
			Control.CopySelectedToClipboard();
			Control.PasteFromClipboard(null);
			Assert.Equal(3, Control.Hosts.Count());
			ContentHost copy = Control.FindHostByContentName("TVBButton2");
			Assert.Equal("VR:12", copy.GetPropertyHost("Text").Binding.MCSource.TGDString);

			Assert.True(Control.IsPageModified);
			Assert.True(Control.Save(false));
			Assert.False(Control.IsPageModified);

			// The saved file reads back the same in 012 and in a new editor.
			var tgd = new TGDData();
			tgd.Load(Path.Combine(_folder, _page.FileName));
			Assert.Equal(new Size(640, 480), tgd.Form.Size);
			var button = tgd.Components.Single(c => c.Name == "TVBButton1");
			Assert.Equal("VR:12", button.Properties.Single(p => p.Name == "Text").Binding._mcSource);
			Assert.Equal("GotoPage;Main", button.Events.Single(e => e.Name == "Click").Actions.Single().Action);

			Rectangle saved = a.Content.Bounds;
			Font font = a.Content.Font;
			_editor.Unload();
			_editor.Load(_page, new Folder(_folder), p => new PrivateTGT(p));
			Assert.Equal(3, Control.Hosts.Count());
			ContentHost reloaded = Control.FindHostByContentName("TVBButton1");
			Assert.Equal(saved, reloaded.Content.Bounds);
			Assert.Equal(font, reloaded.Content.Font);
			Assert.Equal("VR:12", reloaded.GetPropertyHost("Text").Binding.MCSource.TGDString);
			Assert.False(Control.CanUndo);
		}

		[Fact]
		public void DeleteIsUndone()
		{
			ContentHost a = Drop("Jalvador.HMI.Controls.TVBButton", new Point(100, 100));
			Control.DeleteSelected();
			Assert.Empty(Control.Hosts);
			Control.Undo();
			Assert.Equal("TVBButton1", Control.Hosts.Single().Content.Name);
		}

		/// <summary>
		/// A left-button mouse event raised on the control as Windows Forms raises it, then the
		/// queued work (gripper placement) is let run.
		/// </summary>
		static void Mouse(Control target, string handler, Point at)
		{
			Invoke(target, handler, new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
			Application.DoEvents();
		}

		[Fact]
		public void MouseMovesAndResizesTheSelection()
		{
			Control.UseObjectSnap = false;
			Drop("Jalvador.HMI.Controls.TVBLabel", new Point(300, 250));
			ContentHost a = Drop("Jalvador.HMI.Controls.TVBButton", new Point(100, 100));
			Control.SetActiveElements(null);
			Rectangle start = a.Content.Bounds;

			// Pressing on a host selects it and drags it (Mode_Move) until the button is released.
			Mouse(a, "OnMouseDown", new Point(5, 5));
			Assert.Same(a, Control.Selection.AnchorControl);
			var move = (System.Windows.Forms.Control)Control.Mode;
			Point grab = new Point(start.X + 5, start.Y + 5);
			Mouse(move, "OnMouseMove", new Point(grab.X + 15, grab.Y + 20));
			Mouse(move, "OnMouseMove", new Point(grab.X + 30, grab.Y + 40));
			Mouse(move, "OnMouseUp", new Point(grab.X + 30, grab.Y + 40));
			Rectangle moved = new Rectangle(start.X + 30, start.Y + 40, start.Width, start.Height);
			Assert.Equal(moved, a.Content.Bounds);

			// The south-east gripper (Mode_Resize) follows the corner it drags, so each step is
			// given in its coordinates at that moment.
			var gripper = Control.Controls.Cast<System.Windows.Forms.Control>().Single(c => c.GetType().Name == "Gripper"
				&& Convert.ToInt32(c.GetType().GetProperty("GripDirection").GetValue(c)) == 6);
			Point pointer = new Point(gripper.Left + 3, gripper.Top + 3);
			Mouse(gripper, "OnMouseDown", new Point(3, 3));
			for (int i = 0; i < 2; i++)
			{
				pointer.Offset(10, 20);
				Mouse(gripper, "OnMouseMove", new Point(pointer.X - gripper.Left, pointer.Y - gripper.Top));
			}
			Mouse(gripper, "OnMouseUp", new Point(pointer.X - gripper.Left, pointer.Y - gripper.Top));
			Assert.Equal(new Rectangle(moved.Location, moved.Size + new Size(20, 40)), a.Content.Bounds);

			// Each drag is one undo step.
			Control.Undo();
			Assert.Equal(moved, a.Content.Bounds);
			Control.Undo();
			Assert.Equal(start, a.Content.Bounds);
		}

		/// <summary>
		/// An arrow key step that would push the selection past the page edge stops it at the edge.
		/// </summary>
		[Fact]
		public void ArrowKeyStepStopsAtThePageEdge()
		{
			Control.UseObjectSnap = false;
			Control.UseGrid = false;
			ContentHost a = Drop("Jalvador.HMI.Controls.TVBButton", new Point(100, 100));
			Control.SetActiveElements(new object[] { a });
			Control.Selection.MoveSelected(3 - a.Content.Left, 0);
			Assert.Equal(3, a.Content.Left);
			Control.GridStep = 8;
			Control.UseGrid = true;
			Control.MoveSelectedLeft();
			Assert.Equal(0, a.Content.Left);
		}

		[Fact]
		public void EmulatorShowsTheSavedPage()
		{
			Drop("Jalvador.HMI.Controls.TVBButton", new Point(100, 100));
			Assert.True(Control.Save(false));
			var emulator = new HMIEmulator() { HmiContentPath = _folder };
			_form.Controls.Add(emulator);
			emulator.Emulate(_page);
			Control shown = emulator.PageControls.Cast<Control>().Single();
			Assert.Equal("Jalvador.HMI.Controls.TVBButton", shown.GetType().FullName);
			Assert.Equal("TVBButton1", shown.Name);
			Assert.Equal(Control.Hosts.Single().Content.Bounds, shown.Bounds);
		}
	}
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Jalvador.TGDLib;
using System.IO;

namespace Jalvador.HMIComponents.Editor
{
	/// <summary>
	/// HMIEditor derives from Panel and is designed to be a standalone component.
	/// HMIEditor takes care of all mouse interactions, including drag and drop.
	/// 
	/// HMIEditor also aggregates an HMIEditorControl and a ShadowControl, and wires
	/// them in properly. As such, the user of HMIEditor should not also be using
	/// HMIEditorControl or ShadowControl.
	/// </summary>
	public class HMIEditor : Panel
	{
		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(String propertyName)
		{
			if (null != PropertyChanged)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}


		//-------------------------------------
		// Interface
		//-------------------------------------

		#region Camera

		//-------------------------------------
		/// <summary>
		/// "Camera" object for editor
		/// </summary>
		private FlowLayoutPanel _content = new FlowLayoutPanel();

		private const int _shadowFrameThickness = 6;

		private ToolTip _toolTip = new ToolTip();

		private HMIEditorControl _editor;
		private ShadowControl _shadow;

		/// <summary>
		/// Create the HMIEditor
		/// </summary>
		public HMIEditor()
		{
			this.SetStyle(ControlStyles.Selectable | ControlStyles.ContainerControl | ControlStyles.FixedHeight | ControlStyles.FixedWidth, true);
			
			// The page sits in a single top-down column that sizes itself to its children, so
			// OnLayout can centre it by its measured size.
			_content.WrapContents = false;
			_content.FlowDirection = FlowDirection.TopDown;
			_content.AutoSize = true;

			_editor = new HMIEditorControl();
			_editor.Visible = true;
			_editor.Dock = DockStyle.None;

			_shadow = new ShadowControl(_shadowFrameThickness);
			_shadow.Softness = 33;
			_shadow.Angle = -25;
			_shadow.Visible = true;
			_shadow.HostedControl = _editor;

			_content.Controls.Add(_shadow);

			// Handle Drag and Drop
			this.DragEnter += new DragEventHandler(HMIEditor_DragEnter);
			// A drag entering over the shadow frame is raised on the shadow rather than on this
			// panel, so both get the same handler.
			_shadow.DragEnter += new DragEventHandler(HMIEditor_DragEnter);

			this.MouseClick += new MouseEventHandler(FireInactiveAreaClick);
			_shadow.MouseClick += new MouseEventHandler(FireInactiveAreaClick);


			this.Controls.Add(_content);

			this.AutoScroll = true;

			_popupUsageDetector = new VirtKeyboardEventDetector(_editor);
			// The detector itself is passed as the provider; if it is not an IFocusedModeProvider
			// the call acts as null and removes the button.
			_popupUsageDetector.IsVirtKbdUsedChanged +=
				delegate(object s, EventArgs a)
				{
					if (_popupUsageDetector.IsVirtKbdUsed)
					{
						EnableFocusedEditMode(_popupUsageDetector);
					}
					else
					{
						EnableFocusedEditMode(null);
					}
				};

		}

		void HMIEditor_DragEnter(object sender, DragEventArgs e)
		{

			// Handle Drag & Drop
			IHMIComponentDescription controlDescription = (IHMIComponentDescription)e.Data.GetData(typeof(IHMIComponentDescription));
			if (controlDescription != null)
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}


		#region Focused Edit Mode support (calc pad etc.)
		/// <summary>
		/// Button to toggle "modify by entering value from virtual keyboard" mode.
		/// </summary>
		private ShadowControl _btnFocusedEdit;

		private VirtKeyboardEventDetector _popupUsageDetector;

		/// <summary>
		/// Allows control user to set currently selected Focused Edit Mode.
		/// </summary>
		/// <param name="IFocusedModeProvider_Instance">use <b>null</b> to unset currently selected
		/// Focused Edit Mode, or (instance of) IFocusedEdit object - to set this mode.</param>
		public void EnableFocusedEditMode(Object IFocusedModeProvider_Instance)
		{
			IFocusedModeProvider focusedMode = IFocusedModeProvider_Instance as IFocusedModeProvider;
			if (focusedMode != null)
			{
				// The button is built once; further calls while it exists change nothing, so the
				// first provider's icon and tooltip stay.
				if (_btnFocusedEdit == null)
				{
					CheckBox btn = new CheckBox();
					btn.Appearance = Appearance.Button;
					btn.FlatStyle = FlatStyle.Flat;

					String imgPath = Path.GetDirectoryName(typeof(TGDData).Assembly.Location);
					// Icon path is the TGDLib assembly folder plus
					// TGT\Icons\<ControlTypeFullName>.png; Image.FromFile throws if that file is
					// missing.
					imgPath = System.IO.Path.Combine(imgPath, "TGT", "Icons", focusedMode.ControlTypeFullName + ".png");
					Image img = Image.FromFile(imgPath);
					Size btnSize = img.Size;
					// Adds 7 px on each side: a 32×32 icon gives a 46×46 button.
					btnSize.Height += 14;
					btnSize.Width += 14;
					btn.Size = btnSize;
					btn.ImageAlign = ContentAlignment.MiddleCenter;
					btn.Image = img;

					_toolTip.SetToolTip(btn, focusedMode.ToolTip);

					btn.CheckedChanged += delegate(object s, EventArgs a)
					{
						_editor.SetFocusedEditMode(btn.Checked ? focusedMode : null);
					};

					btn.DataBindings.Add(new Binding("Checked", _editor, "IsInFocusedEditMode"));

					// 6 * 2 / 4 = 3 px frame, half the page's; the left margin of 6 - 3 = 3 px
					// lines the button's face up with the page's.
					_btnFocusedEdit = new ShadowControl(_shadowFrameThickness * 2 / 4);
					_btnFocusedEdit.Softness = 33;
					_btnFocusedEdit.Angle = -25;
					_btnFocusedEdit.HostedControl = btn;
					_btnFocusedEdit.Margin = new Padding(_shadowFrameThickness - _btnFocusedEdit.FrameThickness, 5, 0, 5);
					btn.CheckedChanged += delegate(object s, EventArgs a)
					{
						_btnFocusedEdit.ShadowVisible = !btn.Checked;
					};
					_btnFocusedEdit.Visible = true;

					_content.Controls.Add(_btnFocusedEdit);
					// Index 0 puts the button first in the top-down flow, above the page.
					_content.Controls.SetChildIndex(_btnFocusedEdit, 0);
				}
			}
			else
			{
				if (_btnFocusedEdit != null)
				{
					_content.Controls.Remove(_btnFocusedEdit);
					_btnFocusedEdit.Dispose();
					_btnFocusedEdit = null;
				}
			}
		}
		#endregion

		protected override void OnLayout(LayoutEventArgs levent)
		{
			try
			{
				Size size = this.Size;
				Size area = _content.Size;
				// Centres the column through padding: an 800×600 panel with 600×400 content gives
				// 100, 100. Negative offsets clamp to 0 so a larger page starts top-left and
				// AutoScroll reaches the rest.
				Point pos = new Point((size.Width - area.Width) / 2, (size.Height - area.Height) / 2);
				if (pos.X < 0)
				{
					pos.X = 0;
				}
				if (pos.Y < 0)
				{
					pos.Y = 0;
				}
				this.Padding = new Padding(pos.X, pos.Y, 0, 0);
			}
			catch (Exception) 
			{ 
			}
			base.OnLayout(levent);
		}
		#endregion

		/// <summary>
		/// Deep Accessor to the EditorControl
		/// </summary>
		public HMIEditorControl EditorControl { get { return _editor; } }

		protected override Point ScrollToControl(Control activeControl)
		{
			return this.DisplayRectangle.Location;//prevent auto scroll to control when transit from ControlHost to Panel
		}

		/// <summary>
		/// Load the File Object
		/// </summary>
		/// <param name="data"></param>
		public void Load(HMIPage data, IFileFolderContext folderPath, Func<Platform, PrivateTGT> tgtAccessor)
		{
			// Drops are accepted on every layer only while a page is loaded; Unload turns them all
			// off.
			this.AllowDrop = true;
			_shadow.AllowDrop = true;
			_editor.AllowDrop = true;
			_content.AllowDrop = true;
			// Hidden while the page loads and lays out so a half-built page is never painted.
			_content.Visible = false;
			_editor.LoadPage(data, folderPath, tgtAccessor);
			_content.PerformLayout();
			_content.Visible = true;
		}

		/// <summary>
		/// Unload the File Object
		/// </summary>
		public void Unload()
		{
			// Handle Drag and Drop
			_editor.UnloadPage();
			this.AllowDrop = false;
			_shadow.AllowDrop = false;
			_editor.AllowDrop = false;
			_content.AllowDrop = false;
		}

		/// <summary>
		/// Fire the InactiveAreaClick - this is an inactive area of the page if hits this event..
		/// This is a workaround since Panel does not have InactiveAreaClick.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected void FireInactiveAreaClick(Object sender, MouseEventArgs args)
		{
			if (null != InactiveAreaClick)
			{
				InactiveAreaClick(sender, args);
			}
		}

		/// <summary>
		/// Fires when an area that does not have a widget is clicked
		/// </summary>
		public event MouseEventHandler InactiveAreaClick;

		#region IDisposable Members

		/// <summary>
		/// Free up floating fields..
		/// </summary>
		public void Dispose()
		{
			Unload();
			
			if (_editor != null)
			{
				_editor.Dispose();
			}
		}
		#endregion
	}
}

/*
 * Tool panel that lists the code labels of the active program editor and sends a chosen line to
 * that editor. Selecting a label copies its line into Line, and Go or a double-click passes Line
 * to the active editor's GotoLine. While its tool is awake the panel follows the main window's
 * active document, drops that editor when it closes, and keeps the label list sorted by name or by
 * line, a choice saved with the tool's XML state.
 */
using System;
using System.Linq;
using Xceed.Wpf.AvalonDock.Layout;
using System.Windows;
using Jalvador.SharedLibrary;
using System.ComponentModel;
using ICSharpCode.AvalonEdit.Document;
using System.Windows.Data;
using System.Xml.Linq;
using Language = Jalvador.MotionPerfect.LocalResources.StringTable;

using Xceed.Wpf.AvalonDock.Controls;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;

namespace Jalvador.MotionPerfect
{
	#region Class GoToLineWindow

	/// <summary>
	/// Interaction logic for GoToLineWindow.xaml
	/// </summary>
	public partial class GoToLineWindow : UserControl, IToolControl, INotifyPropertyChanged
	{
		#region Fields

		public static double MinimumWidth = 300;

		private MyTool _tool;

		/// <summary>
		/// Chosen sort order for the label list, read by UpdateSorting and persisted by MyTool as
		/// the SortByName attribute.
		/// </summary>
		private bool _sortByName = false;
		private System.Windows.Data.CollectionViewSource _labelCollectionViewSource = new System.Windows.Data.CollectionViewSource();
		#endregion Fields

		#region Construction

		/// <summary>
		/// The tool wrapper is built before InitializeComponent; setting DataContext to the control
		/// lets bindings reach SortByName and Line.
		/// </summary>
		public GoToLineWindow()
		{
			_tool = new MyTool(this);
			InitializeComponent();
			this.DataContext = this;
		}
		#endregion Construction

		/// <summary>
		/// Shared by the factory: width follows content, height starts at 150.
		/// </summary>
		private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Width) { fheight = 150 };
		private static readonly ToolFactory<GoToLineWindow> _factory = new ToolFactory<GoToLineWindow>(_defaultPosition);

		public static ToolFactory<GoToLineWindow> Factory
		{
			get
			{
				return _factory;
			}
		}
		#region IToolDocumentControl Properties

		public ITool Tool
		{
			get
			{
				return _tool;
			}
		}

		public System.Windows.IInputElement DefaultFocusedElement
		{
			get
			{
				return null;
			}
		}

		#endregion IToolDocumentControl Properties

		#region Event Handling

		/// <summary>
		/// Binds to whatever document is already active, since ActiveDocumentChanged only reports
		/// later switches; selecting the edit text lets typing replace it.
		/// </summary>
		private void OnLoaded(object sender, System.EventArgs e)
		{
			__editLine.SelectAll();
			SetActiveEditor(MainWindow.Instance.ActiveDocument);
			UpdateSorting();
		}

		#endregion Event Handling

		#region Properties
		#region SortByName

		public bool SortByName
		{
			get
			{
				return _sortByName;
			}

			set
			{
				if (_sortByName != value)
				{
					_sortByName = value;
					NotifyPropertyChanged("SortByName");
				}
			}
		}
		#endregion // SortByName
		private int _line = 0;
		public int Line
		{
			get
			{
				return _line;
			}
			set
			{
				if (_line != value)
				{
					_line = value;
					NotifyPropertyChanged("Line");
				}
			}
		}
		#endregion Properties

		#region Event Handling
		/// <summary>
		/// Only one sort description is ever applied, swapped between these two by UpdateSorting.
		/// </summary>
		static SortDescription _sdByName = new SortDescription("Name", ListSortDirection.Ascending);
		static SortDescription _sdByLine = new SortDescription("Line", ListSortDirection.Ascending);



		#endregion Event Handling
		/// <summary>
		/// Takes the first newly selected label's line; a pure deselection leaves Line unchanged,
		/// and focus returns to the line box either way.
		/// </summary>
		private void __listLabels_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (e.AddedItems != null && e.AddedItems.Count > 0)
			{
				Line = (e.AddedItems[0] as CodeLabel).Line;
			}
			FocusToEditor();
		}

		private void ButtonGo_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			GoToLine();
		}

		private void ListBox_MouseDblClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			GoToLine();
		}
		/// <summary>
		/// Does nothing without an active editor or when its content is not a ProgramEditorControl.
		/// Activating the document is queued on the editor's dispatcher, so it runs after the
		/// current click or double-click handler finishes.
		/// </summary>
		private void GoToLine()
		{
			if (_activeEditor != null)
			{
				var editorControl = _activeEditor.Content as ProgramEditorControl;
				if (editorControl != null)
				{
					editorControl.__Editor.GotoLine(Line);
					editorControl.Dispatcher.BeginInvoke(
						(Action)delegate ()
						{
							_activeEditor.Activate();
						}
					);
				}
			}
		}

		#region INotifyPropertyChanged Members
		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		#endregion // INotifyPropertyChanged Members

		private void RadioButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			UpdateSorting();
		}
		/// <summary>
		/// Reads the default view of the list's current items source; with no items source there is
		/// no view and nothing changes. Slot 0 is replaced rather than added to, so switching from
		/// line to name leaves [Name], not [Line, Name].
		/// </summary>
		private void UpdateSorting()
		{
			var view = CollectionViewSource.GetDefaultView(__listLabels.ItemsSource) as System.Windows.Data.CollectionView;
			if (view != null)
			{
				SortDescription targetSD = SortByName ? _sdByName : _sdByLine;
				if (view.SortDescriptions.Count == 0)
				{
					view.SortDescriptions.Add(targetSD);
				}
				else if (view.SortDescriptions[0] != targetSD)
				{
					view.SortDescriptions[0] = targetSD;
				}
			}
		}

		private void MainWindow_OnActiveDocumentChanged(object sender, Jalvador.SharedLibrary.ActiveDocumentChangedEventArgs e)
		{
			SetActiveEditor(e.New);
		}
		private IDocumentContainer _activeEditor = null;
		/// <summary>
		/// Switching to the same document does nothing, and a non-null document whose content is
		/// not a ProgramEditorControl is ignored, so the previous editor and its labels stay shown.
		/// A null document clears both.
		/// </summary>
		public void SetActiveEditor(IDocumentContainer doc)
		{
			if (_activeEditor == doc)
				return;
			if (doc != null)
			{
				var editorControl = doc.Content as ProgramEditorControl;
				if (editorControl != null)
				{
					if (_activeEditor != null)
						_activeEditor.Closing -= OnEditorClosing;
					_activeEditor = doc;
					// Removing before adding keeps exactly one Closing handler even if this
					// document was attached earlier.
					_activeEditor.Closing -= OnEditorClosing;
					_activeEditor.Closing += OnEditorClosing;
					__listLabels.ItemsSource = editorControl.Program.CodeLabels;
					UpdateSorting();

					// Preselects the label whose name matches the word at the caret, ignoring
					// case, and scrolls it into view.
					var name = editorControl.__Editor.GetWordUnderCaret();
					if (!string.IsNullOrEmpty(name))
					{
						var label = editorControl.Program.CodeLabels.FirstOrDefault(l => string.Compare(l.Name, name, true) == 0);
						if (label != null)
						{
							this.__listLabels.SelectedItem = label;
							this.__listLabels.ScrollIntoView(this.__listLabels.SelectedItem);
						}
					}

				}
			}
			else
			{
				if (_activeEditor != null)
					_activeEditor.Closing -= OnEditorClosing;
				_activeEditor = null;
				__listLabels.ItemsSource = null;
			}
		}


		/// <summary>
		/// Detaches so the panel no longer lists labels of a closed editor.
		/// </summary>
		private void OnEditorClosing(object sender, System.EventArgs e)
		{
			SetActiveEditor(null);
		}

		#region MyTool

		private class MyTool : Tool<GoToLineWindow>
		{
			#region Construction
			public MyTool(GoToLineWindow control)
				: base(control, _factory)
			{
				Title = Jalvador.MotionPerfect.LocalResources.StringTable.TitleGoTo;
				_control.DataContext = _control;
			}
			#endregion // Construction

			#region Base Overrides
			/// <summary>
			/// Remove-then-add keeps one subscription across repeated wake-ups; OnHibernate removes
			/// it so a sleeping panel ignores document switches.
			/// </summary>
			protected override void OnWakeUp()
			{
				base.OnWakeUp();
				MainWindow.ActiveDocumentChanged -= _control.MainWindow_OnActiveDocumentChanged;
				MainWindow.ActiveDocumentChanged += _control.MainWindow_OnActiveDocumentChanged;
			}

			protected override void OnHibernate()
			{
				base.OnHibernate();
				MainWindow.ActiveDocumentChanged -= _control.MainWindow_OnActiveDocumentChanged;
			}

			#region Serialization

			private const string _keySortByName = "SortByName";


			/// <summary>
			/// A missing attribute restores the default sort by line.
			/// </summary>
			protected override void FromXML(XElement xeToolContent)
			{
				base.FromXML(xeToolContent);
				_control.SortByName = xeToolContent.GetAttributeValueOrDefault<bool>(_keySortByName, false);
			}

			protected override bool ToXml(XElement xeContent)
			{
				base.ToXml(xeContent);
				xeContent.SetAttributeValue(_keySortByName, _control.SortByName);
				return true;
			}

			#endregion // Serialization

			#endregion // Base Overrides
		}
		#endregion // MyTool

		#region Misc
		/// <summary>
		/// Selecting everything on focus lets a newly typed number replace the old one.
		/// </summary>
		private void OnEditBoxGotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			__editLine.SelectAll();
		}
		public void FocusToEditor()
		{
			if (__editLine != null)
			{
				__editLine.Focus();
			}
		}

		#endregion // Misc

	}
	#endregion Class GoToLineWindow
}

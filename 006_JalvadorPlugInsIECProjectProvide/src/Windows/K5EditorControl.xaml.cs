/*
 * Hosts one IK5Control editor inside a document container and keeps the container, toolbars,
 * status bar and command bindings in step with whichever control is loaded. Each constructor
 * creates the control, either through ControlFactory or from an SFC child context. InitContainer
 * then wires the container, project events and toolbar registration, and LoadContent rebuilds the
 * editor UI, command lists and caret bindings. Closing runs Close, then the container's Closing
 * event into Common_Closing (with its prompts), then Container_Closed, which unsubscribes,
 * disposes the control and unregisters the toolbars. The fields _control, _forceClosing and
 * _wasClosed are shared across these steps. Toolbox and find/replace calls are forwarded to the
 * control, and the nested HibernationManager creates Hibernated content for these editors.
 */
using System;
using System.Collections.Generic;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;
using System.Windows;
using System.IO;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Level2Item = Jalvador.PlugIns.IECProjectProvider.Controls.EditSFC.Level2Item;
using System.Windows.Documents;
using System.Windows.Data;
using System.Text;
using Sid.Windows.Controls;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
	public partial class K5EditorControl : UserControl, IDocumentControl, INotifyPropertyChanged, IToolBoxContentProvider, IFindReplaceTextProvider, IXmlSerializable
    {
        /// <summary>
        /// Keys under which the three toolbars are registered in InitContainer; Container_Closed
        /// unregisters them with the same keys, so both places must use these constants.
        /// </summary>
        private const string _keyToolBarEdit = "ToolBarEdit";
        private const string _keyToolBarSpecific = "ToolBarSpecific";
        private const string _keyToolBarDebug = "ToolBarDebug";
		/// <summary>
		/// The loaded editor. Assign it only through the Control property so that its
		/// PropertyChanged subscription and command bindings move with it.
		/// </summary>
		private IK5Control _control;
		/// <summary>
		/// The UI element returned by the control's CreateControl. It is kept so that LoadContent
		/// can remove it from the dock panel before adding a replacement.
		/// </summary>
		private UIElement _editorContent;
		/// <summary>
		/// When true, Common_Closing skips both confirmation dialogs. Close sets it, and
		/// Project_CanRemoveProgram clears it temporarily.
		/// </summary>
		private bool _forceClosing;
		/// <summary>
		/// Value returned by Close. Common_Closing sets it to true at entry and back to false when
		/// the user cancels; Container_Closed sets it to true.
		/// </summary>
		private bool _wasClosed;
		/// <summary>
		/// Item sources for the edit, debug and specific toolbars. LoadContent clears and refills
		/// these same instances instead of replacing them.
		/// </summary>
		private List<object> _commands = new List<object>();
		private List<object> _commandsDebug = new List<object>();
		private List<object> _commandsSpecific = new List<object>();
		private bool _displayStatusBar = true;
        private SFCChildContext _sfcChildContext;
        /// <summary>
        /// Set while SetSelectedLanguage selects a combo item from code, so that OnLanguageSelected
        /// ignores the resulting SelectionChanged and shows no dialog.
        /// </summary>
        private bool _isChangingLanguage;
        /// <summary>
        /// Created only in InitContainer when both container and item are non-null; otherwise it
        /// stays null, and ToolBars returns null.
        /// </summary>
        private ToolBarContainerBase _toolBarContainer;
		
		/// <summary>
		/// Used for a variable group. No container is passed, so no title, event subscriptions or
		/// toolbar registration happen, and the language selector stays hidden.
		/// </summary>
		public K5EditorControl(ProjectItemGroup variables)
		{
			Control = ControlFactory.CreateControl(variables);
			InitializeComponent();
			LoadContent();
            __toolBarLanguage.IsEnabled = false;
            __toolBarLanguage.Visibility = Visibility.Collapsed;
            AddHelpCommandBinding();
		}

        /// <summary>
        /// Order matters here. InitializeComponent must come before InitContainer, which registers
        /// the named toolbars, and before LoadContent, which fills them.
        /// </summary>
        public K5EditorControl(IECItem prog, IDocumentContainer container)
        {
            Control = ControlFactory.CreateControl(prog);
            InitializeComponent();
            InitContainer(prog, container);
            LoadContent();
            __toolBarLanguage.IsEnabled = false;
            __toolBarLanguage.Visibility = Visibility.Collapsed;
            AddHelpCommandBinding();
        }

        /// <summary>
        /// Builds the control from the SFC child context and stores the context first, because
        /// InitContainer reads it for the title and the toolbar key.
        /// </summary>
        public K5EditorControl(SFCChildContext context, IDocumentContainer container)
        {
            _sfcChildContext = context;
            this.InitializeComponent();
            var ctrl = EditSFC.CreateControlFromContext(context);
            // The language selector is shown only for step N, P0 and P1 actions and for transition
            // code; every other level hides it.
            if (context.Level == Level2Item.L2I_STEP_N ||
                context.Level == Level2Item.L2I_STEP_P0 ||
                context.Level == Level2Item.L2I_STEP_P1 ||
                context.Level == Level2Item.L2I_TRAN_CODE)
            {
                __toolBarLanguage.IsEnabled = true;
                __toolBarLanguage.Visibility = Visibility.Visible;
            }
            else
            {
                __toolBarLanguage.IsEnabled = false;
                __toolBarLanguage.Visibility = Visibility.Collapsed;
            }
            InitContainer(context, container);
            this.LoadContent(ctrl);
            // Runs after LoadContent so the combo reflects the runtime type of the loaded control.
            SetSelectedLanguage();
            AddHelpCommandBinding();
        }


        /// <summary>
        /// Builds the key given to ToolBarContainerBase. Child editors get the prefix "SFC_Child_",
        /// programs then add their descriptor's ProgramLanguage text, and any other item adds
        /// "File". For example, an SFC child of a non-program item yields "SFC_Child_File".
        /// </summary>
        private static string GetEditorTypeString(IECItem context, SFCChildContext childContext)
        {
            StringBuilder typeBuilder = new StringBuilder();

            if (childContext != null)
            {
                typeBuilder.Append("SFC_Child_");
            }

            if (context is ProjectItemProgram)
            {
                ProjectItemProgram progContext = (context as ProjectItemProgram);
                IECControllerItemFactory.IECSubItemDescriptor progDescriptor = (progContext.Descriptor as IECControllerItemFactory.IECSubItemDescriptor);
                typeBuilder.Append(progDescriptor.ProgramLanguage.ToString());
            }
            else
            {
                typeBuilder.Append("File");
            }

            return typeBuilder.ToString();
        }

        /// <summary>
        /// Finds the owning IEC item through context.Parent.Context; if there is none, nothing is
        /// wired at all. The IECItem overload does the wiring, and this method then overwrites the
        /// title it set with item name, formatted block id and a localized level label. A level
        /// missing from the switch leaves the title ending in a space.
        /// </summary>
        private void InitContainer(SFCChildContext context, IDocumentContainer container)
        {
            var parent = context.Parent;
            var iecItem = parent != null ? parent.Context : null;
            if (iecItem != null)
            {
                InitContainer(iecItem, container);
                if (container != null)
                {
                    string title = iecItem.DisplayName;
                    title += " ";
                    title += string.Format(Properties.Localizable.FormatSFCBlock, this.SFCChildContext.ItemID);
                    title += " ";
                    switch (this.SFCChildContext.Level)
                    {
                        case Level2Item.L2I_STEP_DEFAULT:
                            title += Properties.Localizable.SFCLevelStepDefault;
                            break;
                        case Level2Item.L2I_STEP_N:
                            title += Properties.Localizable.SFCLevelN;
                            break;
                        case Level2Item.L2I_STEP_NOTES:
                            title += Properties.Localizable.SFCLevelStepNotes;
                            break;
                        case Level2Item.L2I_STEP_P0:
                            title += Properties.Localizable.SFCLevelP0;
                            break;
                        case Level2Item.L2I_STEP_P1:
                            title += Properties.Localizable.SFCLevelP1;
                            break;
                        case Level2Item.L2I_TRAN_CODE:
                            title += Properties.Localizable.SFCLevelTransCode;
                            break;
                        case Level2Item.L2I_TRAN_NOTES:
                            title += Properties.Localizable.SFCLevelTransNote;
                            break;
                    }
                    container.Title = title;
                }
            }
        }
        /// <summary>
        /// Does nothing unless both container and item are non-null. Registers the container in the
        /// project's OpenEditors list, makes this control its content and uses the item as
        /// DataContext. Container_Closed later reads that DataContext back to unsubscribe these
        /// handlers.
        /// </summary>
        private void InitContainer(IECItem iecItem, IDocumentContainer container)
		{
			if (container != null && iecItem != null)
			{
                // iecItem_Disposing searches this list to find the editor to close;
                // Container_Closed and EditorClosed remove the entry again.
                iecItem.IECProject.OpenEditors.Add(container);

				this.Container = container;
				container.Content = this;
				container.DataContext = iecItem;
				container.Title = iecItem.DisplayName;
				container.Closed += Container_Closed;
				container.Closing += Container_Closing;

				// Add project closing event
                // action for closing the K5 Editor content if controller deleted.
                iecItem.IECProject.CanRemoveProgram+= Project_CanRemoveProgram;
                iecItem.Disposing += iecItem_Disposing;

                // Reads _sfcChildContext, which only the SFC constructor sets before this call;
                // other editors get a key without the child prefix.
                _toolBarContainer = new ToolBarContainerBase(GetEditorTypeString(iecItem, _sfcChildContext));
                _toolBarContainer.RegisterToolbar(_keyToolBarDebug, __toolbarDebug, iecItem.MainWindow.ToolBarManager);
                _toolBarContainer.RegisterToolbar(_keyToolBarEdit, __toolbar, iecItem.MainWindow.ToolBarManager);
                _toolBarContainer.RegisterToolbar(_keyToolBarSpecific, __toolbarSpecific, iecItem.MainWindow.ToolBarManager);
			}
		}

        /// <summary>
        /// When an item is disposed, force-closes the first open editor whose control's context is
        /// that item, so no prompts appear. The loop stops after that one match. It returns at once
        /// if the item has no project.
        /// </summary>
        void iecItem_Disposing(IECItem sender, ProjectItemEventArgs args)
        {
            if (sender.IECProject == null) return;
            foreach (IDocumentContainer doc in sender.IECProject.OpenEditors)
            {
                K5EditorControl m = doc.Content as K5EditorControl;
                if (m != null &&m.Control!=null && m.Control.Context == sender)
                {
                    m.Close(true);
                    break;
                }
            }
        }

        public SFCChildContext SFCChildContext
        {
            get { return _sfcChildContext; }
        }

        /// <summary>
        /// Maps the chosen combo item to the integer passed to OnLanguageSelected: __langFBD gives
        /// 3, __langLD gives 2 and __langSTIL gives 1.
        /// </summary>
        private void __comboLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = __comboLanguages.SelectedItem as ComboBoxItem;
            if (item.Name == __langFBD.Name)
                OnLanguageSelected(3);
            if (item.Name == __langLD.Name)
                OnLanguageSelected(2);
            if (item.Name == __langSTIL.Name)
                OnLanguageSelected(1);
        }
        /// <summary>
        /// Selects the combo item that matches the control's runtime type. The guard flag brackets
        /// it so that selection events raised here are ignored. A control of any other type changes
        /// no selection.
        /// </summary>
        protected void SetSelectedLanguage()
        {
            this._isChangingLanguage = true;
            IK5Control thisControl = Control;
            if (thisControl is EditFBD)
            {
                __langFBD.IsSelected = true;
            }
            if (thisControl is EditLD)
            {
                __langLD.IsSelected = true;
            }
            if (thisControl is EditST)
            {
                __langSTIL.IsSelected = true;
            }
            this._isChangingLanguage = false;
        }
        /// <summary>
        /// Asks the user to confirm; any answer but Yes re-selects the current language under the
        /// guard. On Yes, the SFC parent returns a control for this item in the new language.
        /// LoadContent swaps it in and disposes the old one, then the new control is cleared and
        /// marked modified so that closing will offer to save. A null result leaves the current
        /// editor untouched.
        /// </summary>
        private void OnLanguageSelected(int language)
        {
            if (_isChangingLanguage)
            {
                return;
            }

            var confirm = MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this), Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleSaveChanges, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FormatThisDocIsChanged, TaskDialogButton.YesNo, TaskDialogResult.Yes);
            if (confirm != TaskDialogResult.Yes)
            {
                SetSelectedLanguage();
                return;
            }
            // Relies on _sfcChildContext, which only the SFC constructor sets; that constructor is
            // also the only one that enables the language selector.
            var control = _sfcChildContext.Parent.ChangeItemLanguage(_sfcChildContext.ItemID, _sfcChildContext.Level, language);
            if (control != null)
            {
                LoadContent(control);
                control.ClearContents();
                control.IsModified = true;
                Container.Activate();
            }
        }
		/// <summary>
		/// The setter acts only when the value changes. It first removes the four caret bindings
		/// and hides the status bar. If the new value is true and the control reports caret info,
		/// it rebinds them to the control's caret properties. Setting false therefore leaves the
		/// status bar hidden.
		/// </summary>
		public bool DisplayStatusBar
		{
			get
			{
				return _displayStatusBar;
			}
			set
			{
				if (_displayStatusBar != value)
				{
					_displayStatusBar = value;

					if (__caretPosition != null)
					{
						__caretPosition.Visibility = Visibility.Collapsed;
						BindingOperations.ClearBinding(__caretLineText, TextBlock.TextProperty);
						BindingOperations.ClearBinding(__caretColText, TextBlock.TextProperty);
                        BindingOperations.ClearBinding(__caretLineTextPrefix, TextBlock.TextProperty);
                        BindingOperations.ClearBinding(__caretColTextPrefix, TextBlock.TextProperty);
						__statusBar.Visibility = Visibility.Collapsed;
					}

					if (_displayStatusBar && __caretPosition != null && _control.HasCaretInfo && DisplayStatusBar)
					{
						__statusBar.Visibility = Visibility.Visible;

						Binding binding = new Binding("CaretLine");
						binding.Source = _control;
						__caretLineText.SetBinding(TextBlock.TextProperty, binding);

                        binding = new Binding("CaretLineText");
                        binding.Source = _control;
                        __caretLineTextPrefix.SetBinding(TextBlock.TextProperty, binding);

						binding = new Binding("CaretColumn");
						binding.Source = _control;
						__caretColText.SetBinding(TextBlock.TextProperty, binding);

                        binding = new Binding("CaretColumnText");
                        binding.Source = _control;
                        __caretColTextPrefix.SetBinding(TextBlock.TextProperty, binding);

						__caretPosition.Visibility = Visibility.Visible;
					}
				}
			}
		}

		/// <summary>
		/// Set in InitContainer; it stays null for the variable-group constructor, in which case
		/// Close only records the force flag.
		/// </summary>
		public IDocumentContainer Container
		{
			get;
			set;
		}

		/// <summary>
		/// The setter detaches the old control's PropertyChanged handler and command bindings,
		/// attaches the new handler, and raises Control and ControlStatus, since the status text
		/// depends on the control. It does not dispose the old control; LoadContent and
		/// Container_Closed do that.
		/// </summary>
		public IK5Control Control
		{
			get
			{
				return _control;
			}

			private set
			{
				if (_control != null)
				{
					_control.PropertyChanged -= _control_PropertyChanged;

					foreach (CommandBinding binding in _control.CommandBindings)
						this.CommandBindings.Remove(binding);
				}

				_control = value;

				if (_control != null)
				{
					_control.PropertyChanged += _control_PropertyChanged;
				}

				NotifyPropertyChanged("Control");
				NotifyPropertyChanged("ControlStatus");
			}
		}

		/// <summary>
		/// Passes control state to the container. IsReadOnly refreshes ControlStatus, CanClose is
		/// copied to Container.CanClose, and any property change re-syncs Container.IsLocked with
		/// IsReadOnly.
		/// </summary>
		void _control_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (string.Compare(e.PropertyName, "IsReadOnly") == 0)
			{
				NotifyPropertyChanged("ControlStatus");
			}

			if (string.Compare(e.PropertyName, "CanClose") == 0 && Container != null && _control != null)
			{
				Container.CanClose = _control.CanClose;
			}

			if (Container != null && _control != null)
			{
				Container.IsLocked = _control.IsReadOnly;
			}
		}

		/// <summary>
		/// Empty when no control is loaded; otherwise the localized read-only or edit-mode label.
		/// </summary>
		public string ControlStatus
		{
			get
			{
				string status = String.Empty;

				if (_control != null)
				{
					if (_control.IsReadOnly)
					{
						status = Properties.Localizable.StrReadOnly;
					}
					else
					{
						status = Properties.Localizable.StrEditMode;
					}
				}

				return status;
			}
		}

		public UIElement UIContent
		{
			get
			{
				return _editorContent;
			}
		}

		public List<object> Commands
		{
			get
			{
				return _commands;
			}
		}

		public List<object> CommandsDebug
		{
			get
			{
				return _commandsDebug;
			}
		}

		public List<object> CommandsSpecific
		{
			get
			{
				return _commandsSpecific;
			}
		}


		/// <summary>
		/// F1 is the input gesture of Cmd_Help.
		/// </summary>
		private static KeyGesture Cmd_Help_KeyGesture = new KeyGesture(Key.F1);
		public static readonly RoutedUICommand Cmd_Help = new RoutedUICommand(Properties.Localizable.Cmd_IECHelp, "Cmd_IECHelp", typeof(K5EditorControl), new InputGestureCollection(new KeyGesture[] { Cmd_Help_KeyGesture }));

		/// <summary>
		/// Created once on first use and then reused. LoadContent clears all CommandBindings, so
		/// AddHelpCommandBinding adds this same instance back, and the Contains check prevents a
		/// duplicate.
		/// </summary>
		private CommandBinding Cmd_Help_Binding = null;

		private void AddHelpCommandBinding()
		{
			if (Cmd_Help_Binding == null)
			{
				Cmd_Help_Binding = new CommandBinding(Cmd_Help, Cmd_Help_Execute);
			}

			if (!this.CommandBindings.Contains(Cmd_Help_Binding))
			{
				this.CommandBindings.Add(Cmd_Help_Binding);
			}
		}

		/// <summary>
		/// Marks the command handled even when no control is loaded, in which case no help is
		/// shown.
		/// </summary>
		private void Cmd_Help_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			if (Control != null)
			{
				Control.ShowHelp(IECResourceDictionary.IECHelp);
			}
		}

		/// <summary>
		/// Creates a control for the item through the factory and loads it; UnloadContent passes a
		/// null item here.
		/// </summary>
		public void LoadContent(IECItem item)
		{
			LoadContent(ControlFactory.CreateControl(item));
		}

		/// <summary>
		/// The new control is assigned and loaded before the old one is disposed. By then the
		/// Control setter has detached the old control's handler and bindings, and LoadContent has
		/// removed its UI element.
		/// </summary>
		public void LoadContent(IK5Control content)
		{
			IDisposable oldControl = _control;

			Control = content;
			LoadContent();

			if (oldControl != null)
			{
				// Free old control only after the new has been loaded.
				oldControl.Dispose();
			}
		}

		/// <summary>
		/// Delegates to LoadContent with a null item; whatever the factory returns replaces the
		/// current control, which is then disposed.
		/// </summary>
		public void UnloadContent()
		{
			LoadContent((IECItem) null);
		}

		/// <summary>
		/// Rebuild steps: remove the old UI, reset the three toolbars, clear the command lists and
		/// every CommandBinding, and hide the caret status bar. With a control, it then adds its
		/// UI, fills the lists, copies its bindings and shows each toolbar only when its list is
		/// non-empty. With no control, everything stays empty except the help binding added at the
		/// end.
		/// </summary>
		private void LoadContent()
		{
			if (_editorContent != null)
			{
				this.__dockPanel.Children.Remove(_editorContent);
			}

			this.__toolbar.ItemsSource = null;
			this.__toolbar.Visibility = Visibility.Collapsed;

            this.__toolbarDebug.ItemsSource = null;
            this.__toolbarDebug.Visibility = Visibility.Collapsed;

            this.__toolbarSpecific.ItemsSource = null;
            this.__toolbarSpecific.Visibility = Visibility.Collapsed;

			this.Commands.Clear();
			this.CommandsDebug.Clear();
			this.CommandsSpecific.Clear();

			// Clears every binding, not just the old control's ones, so the help binding has to be
			// added again at the end.
			this.CommandBindings.Clear();

			__caretPosition.Visibility = Visibility.Collapsed;
			BindingOperations.ClearBinding(__caretLineText, TextBlock.TextProperty);
			BindingOperations.ClearBinding(__caretColText, TextBlock.TextProperty);
            BindingOperations.ClearBinding(__caretLineTextPrefix, TextBlock.TextProperty);
            BindingOperations.ClearBinding(__caretColTextPrefix, TextBlock.TextProperty);
			__statusBar.Visibility = Visibility.Collapsed;

			if (_control != null)
			{
				// The control builds its UI with this editor passed as host.
				_editorContent = this._control.CreateControl(this);
				this.__dockPanel.Children.Add(_editorContent);

				this.Commands.AddRange(_control.EditCommands);
				// This separator is added even when the control has no edit or tool commands, so
				// Commands.Count is at least 1 and the edit toolbar is shown whenever a control is
				// loaded.
				this.Commands.Add(new Separator());
				this.Commands.AddRange(_control.ToolCommands);

                this.CommandsDebug.AddRange(_control.DebugCommands);


				this.CommandsSpecific.AddRange(_control.ControlCommands);

				foreach (CommandBinding binding in _control.CommandBindings)
				{
					this.CommandBindings.Add(binding);
				}

                this.__toolbar.ItemsSource = Commands;
                if (Commands.Count > 0)
                {
                    this.__toolbar.Visibility = System.Windows.Visibility.Visible;
                    this.__toolbar.UpdateLayout();
                }

                this.__toolbarDebug.ItemsSource = CommandsDebug;
                if (CommandsDebug.Count > 0)
                {
                    this.__toolbarDebug.Visibility = System.Windows.Visibility.Visible;
                    this.__toolbarDebug.UpdateLayout();
                }

                this.__toolbarSpecific.ItemsSource = CommandsSpecific;
                if (CommandsSpecific.Count > 0)
                {
                    this.__toolbarSpecific.Visibility = System.Windows.Visibility.Visible;
                    this.__toolbarSpecific.UpdateLayout();
                }

                // Same caret binding as in the DisplayStatusBar setter: line and column values
                // plus their prefix texts, all bound to the control.
                if (_control.HasCaretInfo && this.DisplayStatusBar)
                {
                    __statusBar.Visibility = Visibility.Visible;

                    Binding binding = new Binding("CaretLine");
                    binding.Source = _control;
                    __caretLineText.SetBinding(TextBlock.TextProperty, binding);

                    binding = new Binding("CaretLineText");
                    binding.Source = _control;
                    __caretLineTextPrefix.SetBinding(TextBlock.TextProperty, binding);

                    binding = new Binding("CaretColumn");
                    binding.Source = _control;
                    __caretColText.SetBinding(TextBlock.TextProperty, binding);

                    binding = new Binding("CaretColumnText");
                    binding.Source = _control;
                    __caretColTextPrefix.SetBinding(TextBlock.TextProperty, binding);

                    __caretPosition.Visibility = Visibility.Visible;
                }
            }
            AddHelpCommandBinding();
        }

		/// <summary>
		/// Records the force flag and asks the container to close. It then returns the current
		/// _wasClosed, which Common_Closing sets to false when a prompt is cancelled. Without a
		/// container, nothing is closed.
		/// </summary>
		public bool Close(bool force)
		{           
			_forceClosing = force;

			if (Container != null)
			{
				Container.Close();
			}

			return _wasClosed;
		}

		/// <summary>
		/// Runs only for the program this editor shows. It applies the normal closing checks with
		/// force turned off, so the user is always prompted, then restores the previous flag. A
		/// cancel sets e.Cancel, which vetoes the removal.
		/// </summary>
		public void Project_CanRemoveProgram(object sender, CancelEventArgs e)
		{
			ProjectItemProgram program = sender as ProjectItemProgram;

			if (Control != null && program == Control.Context)
			{
				bool forceClose = _forceClosing;
				_forceClosing = false;
                Common_Closing(e);
				_forceClosing = forceClose;
			}
		}

		/// <summary>
		/// Removes the container from OpenEditors and disposes the control. Unlike
		/// Container_Closed, it neither sets Control to null nor unsubscribes from events.
		/// </summary>
		public void EditorClosed(Object sender, EventArgs e)
		{
			if (Control != null)
			{
				if (Control.Context != null)
				{
					Control.Context.IECProject.OpenEditors.Remove(this.Container);
				}

				Control.Dispose();
			}
		}

        /// <summary>
        /// Builds the menu from the control each time it opens, and closes it at once when no
        /// control is loaded or the control returns no items.
        /// </summary>
        private void __contextMenu_Opened(object sender, RoutedEventArgs e)
		{
            if (Control == null)
            {
                __contextMenu.IsOpen = false;
                return;
            }

            __contextMenu.ItemsSource = Control.BuildContextMenuItems();

            if (__contextMenu.Items.Count == 0)
            {
                __contextMenu.IsOpen = false;
            }
		}

		public void Container_Closing(Object sender, CancelEventArgs e)
		{
            Common_Closing(e);
		}

        /// <summary>
        /// _wasClosed is set first and reset on every cancel path. If the control refuses to close,
        /// a non-forced close asks the user and No cancels. Otherwise an EditSFC closes its child
        /// editors. Then, unless forced, a modified control gets a Yes/No/Cancel save prompt:
        /// Cancel vetoes, Yes saves, No discards. A forced close skips both prompts and never
        /// saves, but still closes SFC children.
        /// </summary>
        private void Common_Closing(CancelEventArgs e)
        {
            _wasClosed = true;
            if (Control != null)
            {
                var canclose = Control.CanClose;
                if (!canclose)
                {
                    if (!_forceClosing)
                    {
                        TaskDialogResult result =
                            MPMessageBox.Show(MPMessageBox.Outlook.Question,
                                              Window.GetWindow(this),
                                              Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleCloseEditors,
                                              Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.
                                                  FormatCanCloseSFCReason,
                                              TaskDialogButton.YesNo, TaskDialogResult.Yes);
                        if (result == TaskDialogResult.No)
                        {
                            e.Cancel = true;
                            _wasClosed = false;
                            return;
                        }
                    }

                    var sfc = Control as EditSFC;
                    if (sfc != null)
                    {
                        sfc.CloseChildEditors(true);
                    }
                }
                if (!_forceClosing)
                {
                    if (Control != null && Control.IsModified)
                    {
                        TaskDialogResult result = MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this),
                                                                    Jalvador.PlugIns.IECProjectProvider.Properties.Localizable
                                                                        .TitleSaveChanges,
                                                                    string.Format(
                                                                        Jalvador.PlugIns.IECProjectProvider.Properties.
                                                                            Localizable.FormatSaveChanges,
                                                                        Control.Context.DisplayName),
                                                                    TaskDialogButton.YesNoCancel, TaskDialogResult.Yes);

                        if (result == TaskDialogResult.Cancel)
                        {
                            e.Cancel = true;
                            _wasClosed = false;
                            return;
                        }

                        if (result == TaskDialogResult.Yes && Control != null)
                        {
                            Control.SaveContents(null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the container's DataContext, set in InitContainer, to unsubscribe from the project
        /// and the item's Disposing event and to leave OpenEditors. It then disposes the control
        /// and nulls it through the setter, which detaches its handler and bindings. Finally it
        /// marks the editor closed and unregisters the toolbars under the same keys.
        /// </summary>
        public void Container_Closed(Object sender, EventArgs e)
		{
			IECItem closedItem = Container != null ? Container.DataContext as IECItem : null;
			if (closedItem != null && closedItem.IECProject != null)
			{
				closedItem.IECProject.CanRemoveProgram -= Project_CanRemoveProgram;
				closedItem.IECProject.OpenEditors.Remove(Container);
			}
			if (closedItem != null)
			{
				closedItem.Disposing -= iecItem_Disposing;
			}

			if (Control != null)
			{
				Control.Dispose();
				Control = null;
			}

			_wasClosed = true;

            if (_toolBarContainer != null)
            {
                _toolBarContainer.UnregisterToolbar(_keyToolBarDebug);
                _toolBarContainer.UnregisterToolbar(_keyToolBarEdit);
                _toolBarContainer.UnregisterToolbar(_keyToolBarSpecific);
            }
        }

        /// <summary>
        /// The loaded control's UI element; null before any content is loaded.
        /// </summary>
        IInputElement IDocumentControl.DefaultFocusedElement
        {
            get { return UIContent; }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		#endregion
        
        #region Implementation of IToolBoxContentProvider

        /// <summary>
        /// Only reads ToolBoxContent and has no other effect here.
        /// </summary>
        public void UpdateToolbox()
        {
            object t = ToolBoxContent;
        }

        /// <summary>
        /// Returns the control's toolbox content when the control implements
        /// IToolBoxContentProvider, and null otherwise.
        /// </summary>
        public UIElement ToolBoxContent
        {
            get
            {
                if (Control != null && Control is IToolBoxContentProvider)
                {
                    return (Control as IToolBoxContentProvider).ToolBoxContent;
                }
                return null;
            }
        }
        #endregion

        #region Implementation of IFindReplaceTextProvider

        /// <summary>
        /// All find/replace members forward to the control. Without a provider, searches return
        /// false, ReplaceAll returns 0 and SelectedText returns an empty string.
        /// </summary>
        bool IFindReplaceTextProvider.FindNext(IFindReplaceTextParams search, bool forward)
        {
            var provider = Control as IFindReplaceTextProvider;
            return provider != null && provider.FindNext(search, forward);
        }

        bool IFindReplaceTextProvider.ReplaceNext(IFindReplaceTextParams search, bool forward)
        {
            var provider = Control as IFindReplaceTextProvider;
            return provider != null && provider.ReplaceNext(search, forward);
        }

        int IFindReplaceTextProvider.ReplaceAll(IFindReplaceTextParams search)
        {
            var provider = Control as IFindReplaceTextProvider;
            if (provider != null)
            {
                return provider.ReplaceAll(search);
            }
            return 0;
        }

        bool IFindReplaceTextProvider.CanReplace
        {
            get
            {
                var provider = Control as IFindReplaceTextProvider;
                return provider != null && provider.CanReplace;
            }
        }

        bool IFindReplaceTextProvider.CanSearchBackwards
        {
            get
            {
                var provider = Control as IFindReplaceTextProvider;
                return provider != null && provider.CanSearchBackwards;
            }
        }

        string IFindReplaceTextProvider.SelectedText
        {
            get
            {
                var provider = Control as IFindReplaceTextProvider;
                if (provider != null)
                {
                    return provider.SelectedText;
                }
                return string.Empty;
            }
        }
        #endregion

        #region Implementation of IXmlSerializable

        public void FromXml(XElement element)
        {
        }

        public XElement ToXml(string elementName)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Null when the editor was created without a container.
        /// </summary>
        public IToolBarContainer ToolBars
        {
            get { return _toolBarContainer; }
        }


        #region HIBERNATION MANAGER
        /// <summary>
        /// Hibernation Manager
        /// </summary>
        public class HibernationManager : IHibernationManager
        {
            #region Implementation of IHibernator

            /// <summary>
            /// Same localized title for every editor this manager handles.
            /// </summary>
            public string EditorTitle
            {
                get { return Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.StrEditor; }
            }

            public Uri EditorIcon
            {
                get { return new Uri("", UriKind.Relative); }
            }

            /// <summary>
            /// Rebuilds hibernated content from XML and returns null, never a partial object, when
            /// Hibernated reports itself incomplete.
            /// </summary>
            public IHibernatedContent CreateHibernation(XElement element)
            {
                Hibernated hibernated = new Hibernated(element);

                if (!hibernated.IsComplete)
                {
                    return null;
                }
                return hibernated;
            }

            /// <summary>
            /// Returns null for any document control that is not a K5EditorControl.
            /// </summary>
            public IHibernatedContent CreateHibernation(IDocumentControl parameter)
            {
                if (!(parameter is K5EditorControl))
                {
                    return null;
                }

                return new Hibernated(parameter as K5EditorControl);
            }

            /// <summary>
            /// Only for items this manager edits by default, as decided by IsEditorFor; the
            /// parameter argument is not used.
            /// </summary>
            public IHibernatedContent CreateHibernation(IItemBase program, Object parameter)
            {
                if (!IsDefaultEditorFor(program))
                {
                    return null;
                }

                return new Hibernated(program);
            }

            public bool IsHibernatorOf(IDocumentControl doc)
            {
                return (doc is K5EditorControl);
            }

            public bool IsDefaultEditorFor(IItemBase item)
            {
                return IsEditorFor(item.Descriptor);
            }

            /// <summary>
            /// The decision rests on the descriptor type alone: library, sub-item or task
            /// descriptors from IECControllerItemFactory.
            /// </summary>
            public bool IsEditorFor(IItemDescriptorBase item)
            {
                return item is IECControllerItemFactory.IECLibraryItemDescriptor ||
                    item is IECControllerItemFactory.IECSubItemDescriptor ||
                    item is IECControllerItemFactory.IECTaskItemDescriptor;
            }

            /// <summary>
            /// Every call returns the same shared IECDocumentContentSerializer instance.
            /// </summary>
            public IDocumentContentSerializer GetSerializer()
            {
                return Singleton<IECDocumentContentSerializer>.Instance;
            }

            #endregion
        }
        #endregion
    }
}

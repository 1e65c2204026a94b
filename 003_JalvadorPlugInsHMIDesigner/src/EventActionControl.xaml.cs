using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Drawing.Design;

using static Jalvador.HMIComponents.Editor.ContentHost;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.HMIDesigner.Properties;

using F = System.Windows.Forms;

namespace Jalvador.PlugIns.HMIDesigner
{
	/// <summary>
	/// Interaction logic for EventActionControl.xaml
	/// </summary>
	public partial class EventActionControl : UserControl
	{
		public static readonly DependencyProperty ActionListProperty = DependencyProperty.Register("ActionList", typeof(EventActionList), typeof(EventActionControl));
		public static readonly DependencyProperty GrowOnlyProperty = DependencyProperty.Register("GrowOnly", typeof(bool), typeof(EventActionControl));

		/// <summary>
		/// The list of actions edited by this control
		/// </summary>
		public EventActionList ActionList
		{
			get { return (EventActionList)GetValue(ActionListProperty); }
			set { SetValue(ActionListProperty, value); }
		}

		/// <summary>
		/// Makes the control grow with size changes, but never shrink
		/// </summary>
		public bool GrowOnly
		{
			get { return (bool)GetValue(GrowOnlyProperty); }
			set { SetValue(GrowOnlyProperty, value); }
		}

		public static TypeUIInfo[] ActionTypes = new TypeUIInfo[] {
			new TypeUIInfo(Localizable.StrSetVariable, new Uri("/HMIDesigner.MPV3PlugIn;component/Images/EventActionSetVariable.png", UriKind.RelativeOrAbsolute), typeof(EventActionSetVariable), new KeyBinding { Key = Key.V }),
			new TypeUIInfo(Localizable.StrGoToPage, new Uri("/HMIDesigner.MPV3PlugIn;component/Images/EventActionGotoPage.png", UriKind.RelativeOrAbsolute), typeof(EventActionGotoPage), new KeyBinding { Key = Key.P }),
			new TypeUIInfo(Localizable.StrExecuteCommand, new Uri("/HMIDesigner.MPV3PlugIn;component/Images/EventActionExecCommand.png", UriKind.RelativeOrAbsolute), typeof(EventActionExecCommand), new KeyBinding { Key = Key.E }),
			new TypeUIInfo(Localizable.StrOpenKeypad, new Uri("/HMIDesigner.MPV3PlugIn;component/Images/EventActionOpenKeyPad.png", UriKind.RelativeOrAbsolute), typeof(EventActionOpenKeyPad), new KeyBinding { Key = Key.K }),
			new TypeUIInfo(Localizable.StrChangeBy, new Uri("/HMIDesigner.MPV3PlugIn;component/Images/EventActionIncDec.png", UriKind.RelativeOrAbsolute), typeof(EventActionIncDec), new KeyBinding { Key = Key.H }),
			new TypeUIInfo(Localizable.StrCopyValue, new Uri("/HMIDesigner.MPV3PlugIn;component/Images/EventActionCopyValue.png", UriKind.RelativeOrAbsolute), typeof(EventActionCopyValue), new KeyBinding { Key = Key.C }),
			new TypeUIInfo(Localizable.StrToggleValue, new Uri("/HMIDesigner.MPV3PlugIn;component/Images/EventActionToggle.png", UriKind.RelativeOrAbsolute), typeof(EventActionToggleValue), new KeyBinding { Key = Key.T })
		};

		readonly ContextMenuEmptySourceHelper _cmEmptySourceHelper;

		public EventActionControl()
		{
			// With GrowOnly set, every larger size is raised into MinWidth/MinHeight, so the
			// control keeps its largest size and never shrinks when content gets smaller.
			SizeChanged += (s, a) => {
				if(GrowOnly) {
					if(a.NewSize.Height > MinHeight)
						MinHeight = a.NewSize.Height;
					if(a.NewSize.Width > MinWidth)
						MinWidth = a.NewSize.Width;
				}
			};
			// The minimums are cleared on unload so that a reused control starts again from its
			// XAML size rather than the largest size it reached earlier.
			Unloaded += (s, a) => MinWidth = MinHeight = 0;
			InitializeComponent();

			var src = Resources["EmptyContextMenu"] as System.Collections.IEnumerable;
			_cmEmptySourceHelper = new ContextMenuEmptySourceHelper(src);
		}

		void OnEventActionType_Click(object sender, RoutedEventArgs e)
		{
			var mnu = sender as System.Windows.Controls.MenuItem;
			if(mnu == null) return;
			var type = mnu.DataContext as TypeUIInfo;
			if(type == null || type.Type == null || !type.Type.IsSubclassOf(typeof(EventActionBase))) return;
			EventActionBase ea = null;
			// recover index position from context menu window
			var contextMenu = mnu.CommandParameter as FrameworkElement;
			if(contextMenu != null) {
				ea = contextMenu.DataContext as EventActionBase;
			}
			// The context menu's DataContext is the action it was opened on, or not an action when
			// opened on the empty list area, which gives -1 and appends.
			AddActionFromType(type, ActionList.Actions.IndexOf(ea));
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// This handler only acts while the list is empty, so a shortcut key adds the first
			// action; once actions exist, shortcuts go through the context menu's own key handler.
			if(ActionList != null && !ActionList.Actions.Any()) {
				var contextMenu = e.Source as FrameworkElement;
				EventActionBase ea = null;
				if(contextMenu != null) {
					ea = contextMenu.DataContext as EventActionBase;
				}
				if(AddActionFromKeyGesture(e.Key, ActionList.Actions.IndexOf(ea))) {
					e.Handled = true;
					return;
				}
			}
			base.OnPreviewKeyDown(e);
		}

		void OnActionTypes_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			var contextMenu = sender as System.Windows.Controls.ContextMenu;
			if(contextMenu == null) return;
			// recover index position from context menu window
			var ea = contextMenu.DataContext as EventActionBase;
			if(AddActionFromKeyGesture(e.Key, ActionList.Actions.IndexOf(ea))) {
				contextMenu.IsOpen = false;
				e.Handled = true;
			}
		}

		private bool AddActionFromKeyGesture(Key key, int pos)
		{
			// The first entry in ActionTypes whose key matches wins, so each key in that table
			// must be unique.
			foreach(TypeUIInfo type in ActionTypes) {
				if(type.KeyBinding.Key == key) {
					AddActionFromType(type, pos);
					return true;
				}
			}
			return false;
		}
		private void AddActionFromType(TypeUIInfo t, int pos)
		{
			// The type is checked to derive from EventActionBase before this call and is created
			// through its parameterless constructor, which every listed action type therefore
			// needs.
			var ea = Activator.CreateInstance(t.Type) as EventActionBase;
			var coll = ActionList.Actions;
			if(pos >= 0) {
				// A non-negative position replaces the action at that index rather than inserting
				// before it; -1, from IndexOf on a null or unknown action, appends to the end.
				coll[pos] = ea;
			} else {
				coll.Add(ea);
			}
		}

		/// <summary>
		/// Runs the action with this control's validator and the event action the menu was opened on
		/// (its placement target's data context), when that action is a T.
		/// </summary>
		void ExecuteForEventAction<T>(System.Windows.Controls.ContextMenu cm, Action<IBindingAndEventActionValidator, T> action) where T : class
		{
			if(cm == null) return;
			var target = cm.PlacementTarget as FrameworkElement;
			var ea = (target != null ? target.DataContext : cm.DataContext) as T;
			var v = ValidatorHelper.GetValidator(this);
			if(ea != null && v != null)
				action(v, ea);
		}

		void OnPageName_Click(object sender, RoutedEventArgs e)
		{
			var mnu = sender as System.Windows.Controls.MenuItem;
			if(mnu != null) {
				var varName = mnu.DataContext as string;
				if(varName == null)
					return;
				var cm = mnu.CommandParameter as System.Windows.Controls.ContextMenu;
				ExecuteForEventAction<EventActionGotoPage>(cm, (v, ea) => {
					ea.PageName = varName;
					ea.ValidateAgainst(v);
				});
			}
		}

		void PageNameContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			var cm = sender as System.Windows.Controls.ContextMenu;
			// Menu items are filled each time the menu loads, so pages added since the last
			// opening appear; the helper receives the empty array resource for the case of no
			// entries.
			ExecuteForEventAction<EventActionGotoPage>(cm, (v, ea) => _cmEmptySourceHelper.SetItemsSource(cm, v.PageNames));
		}

		void OnControlName_Click(object sender, RoutedEventArgs e)
		{
			var mnu = sender as System.Windows.Controls.MenuItem;
			if(mnu != null) {
				var c = mnu.DataContext as F.Control;
				if(c == null)
					return;
				var cm = mnu.CommandParameter as System.Windows.Controls.ContextMenu;
				ExecuteForEventAction<EventActionOpenKeyPad>(cm, (v, ea) => {
					ea.ControlName = c.Name;
					ea.ValidateAgainst(v);
				});
			}
		}

		void ControlNameContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			var cm = sender as System.Windows.Controls.ContextMenu;
			// Only controls the validator reports as accepting text input are offered as keypad
			// targets.
			ExecuteForEventAction<EventActionOpenKeyPad>(cm, (v, ea) => _cmEmptySourceHelper.SetItemsSource(cm, v.Controls.Where(c => v.CanInputText(c.GetType().FullName) )));
		}

		void OnKeyPadInputType_Click(object sender, RoutedEventArgs e)
		{
			var mnu = sender as System.Windows.Controls.MenuItem;
			if(mnu != null) {
				var inputType = mnu.DataContext as string;
				if(inputType == null)
					return;
				var cm = mnu.CommandParameter as System.Windows.Controls.ContextMenu;
				ExecuteForEventAction<EventActionOpenKeyPad>(cm, (v, ea) => {
					ea.InputType = inputType;
					ea.ValidateAgainst(v);
				});
			}
		}

		void KeyPadInputTypeContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			var cm = sender as System.Windows.Controls.ContextMenu;
			ExecuteForEventAction<EventActionOpenKeyPad>(cm, (v, ea) => _cmEmptySourceHelper.SetItemsSource(cm, v.KeyPadInputTypes));
		}

		void EventActionOpenKeyPad_Loaded(object sender, RoutedEventArgs e)
		{
			var fe = e.OriginalSource as FrameworkElement;
			if(fe == null) return;
			var action = fe.DataContext as EventActionOpenKeyPad;
			if(action == null) return;
			
			// due to the structure of the data context, the ActionList object does not exist when we get the 
			// temporary EventActionBase instance from the TypesUIInfo. So we need to search for the ActionList
			// parent and take the Owner Property
			if(ActionList.Owner != null) {
				// The owner is cast to MemberHost without a check, so an owner of any other type
				// throws here.
				EventActionOpenKeyPad.PatchAction(((MemberHost)ActionList.Owner).Host.Content, action);
			}
			
			// When the keypad action still has no valid control name, the name of the control that
			// owns the enclosing list is used as the default and then validated.
			if(!action.HasValidControlName) {
				FrameworkElement eventActionPreFe = fe.TryFindParentWithDataContext<EventActionList>();
				if(eventActionPreFe != null) {
					var eventActionPre = eventActionPreFe.DataContext as EventActionList;
					if(eventActionPre == null) return;
					if(eventActionPre.Owner != null) {
						action.ControlName = ((MemberHost)eventActionPre.Owner).Host.Content.Name;
						IBindingAndEventActionValidator validator = ValidatorHelper.GetValidator(this);
						if(validator == null) return;
						action.ValidateAgainst(validator);
					}
				}
			}
		}

		void DeleteAction_Click(object sender, RoutedEventArgs e)
		{
			var fe = e.OriginalSource as FrameworkElement;
			if(fe == null) return;
			var action = fe.DataContext as EventActionBase;
			if(ActionList != null) {
				ActionList.Actions.Remove(action);
			}
		}

		void MoveUpAction_Click(object sender, RoutedEventArgs e)
		{
			var fe = e.OriginalSource as FrameworkElement;
			if(fe == null) return;
			var action = fe.DataContext as EventActionBase;
			if(ActionList != null) {
				var coll = ActionList.Actions;
				var pos = coll.IndexOf(action);
				// Position 0 cannot move up, and -1 (action not found) is excluded by the same
				// test.
				if(pos > 0) {
					coll.Move(pos, pos - 1);
				}
			}
		}

		void MoveDownAction_Click(object sender, RoutedEventArgs e)
		{
			var fe = e.OriginalSource as FrameworkElement;
			if(fe == null) return;
			var action = fe.DataContext as EventActionBase;
			if(ActionList != null) {
				var coll = ActionList.Actions;
				var pos = coll.IndexOf(action);
				// The last item cannot move down; -1 is excluded explicitly.
				if(pos >= 0 && pos < coll.Count - 1) {
					coll.Move(pos, pos + 1);
				}
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			switch(e.Key) {
				case Key.Return:
				case Key.Escape:
				case Key.Tab:
					// Return, Escape and Tab move focus away from a text box, and the lost focus
					// pushes its explicit binding into the source.
					var t = Keyboard.FocusedElement as TextBox;
					if(t != null) {
						t.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
					}
					break;
			}
		}

		/// <summary>
		/// When a TextBox is focused, any changes to Source are commited when focus is lost.
		/// Changing content of a TextBox with open popup and then clicking OK button would not update source, 
		/// cause a click forces the popup to close, because focus is lost.
		/// That seems to be correct according to MSDN, but we want the content of focused and unfocused
		/// TextBox to be commited to it's source, a the OK button is clicked.
		/// We could add a ChangedBinding to the TextBox, which forces Source update, but that marks the Popup as
		/// changed, when it was originally inactive. We only need an update of the source without flagging the 
		/// popup as changed, cause if the user clicks the button, he intents to close the popup and commit changes,
		/// so we catch the Keyboard lost focus, to update the source - but when the binding is explicitly 
		/// forced by calling UpdateSource, no change event occur, so there is no load on the eyes with this change.
		/// </summary>
		void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			var textBox = e.OriginalSource as TextBox;
			if(textBox == null) return;
			var beTextBoxContent = textBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
			if(beTextBoxContent != null) {
				try {
					// The bindings use UpdateSourceTrigger=Explicit, so this call on losing focus
					// is the only point where typed text reaches the action.
					beTextBoxContent.UpdateSource();
				} catch(Exception) {
					// don't let the exception bubble up,
					//it's already handled by the Validation framework
				}
			}
		}

		/// <summary>
		/// When a binding is updated (after LostFocus or call to UpdateSource), the Validation is performed
		/// on the new updated content. This is used to instantly update the BoundingToggleContent window,
		/// after the binding target is updated.
		/// </summary>
		void TextBox_SourceUpdated(object sender, DataTransferEventArgs e)
		{
			var textBox = e.OriginalSource as TextBox;
			if(textBox == null) return;
			var action = textBox.DataContext as EventActionBase;
			if(action == null) return;
			IBindingAndEventActionValidator validator = ValidatorHelper.GetValidator(this);
			if(validator == null) return;
			// The action is validated again right after its source changes, so its invalid marker
			// and message refresh at once.
			action.ValidateAgainst(validator);
		}

		void IncDecOperationMenuItem_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement item = sender as FrameworkElement;
			if(item != null) {
				EventActionIncDec action = item.DataContext as EventActionIncDec;
				if (action != null) {
					// The menu item's Tag holds "+" or "-"; its first character becomes the
					// operation, and a missing Tag throws.
					action.Operation = item.Tag.ToString()[0];
				}
			}
		}
	}
}

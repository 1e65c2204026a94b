/*
 * Edits an event's action list: applying, by button or Enter, validates the EventActionList in
 * DataContext and, if valid, stores it on the HMIEventItemDescriptor held in Tag before closing.
 * An empty list clears the host's list instead, while an invalid list leaves the popup open and
 * shows an error tooltip on the Apply button, hidden when the mouse leaves it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Jalvador.SharedLibrary;
using Jalvador.HMIComponents;
using static Jalvador.HMIComponents.Editor.ContentHost;

using W = System.Windows.Forms;

namespace Jalvador.PlugIns.HMIDesigner
{
	public partial class EventActionPopup : EditorPopup
	{
		IncompleteItemError _errorTooltipContent;

		public EventActionPopup()
		{
			Locked = true;
			InitializeComponent();
			__btnApply.MouseLeave += (s, a) => HideErrorTooltip();
			__ActionList.SetBinding(EventActionControl.MinWidthProperty, new Binding("ActualWidth") { Source = __ActionList, Converter = new GrowOnlyConverter() { StartValue = 100 } });
		}

		protected override void OnEnterPressed(KeyEventArgs e)
		{
			// Moving focus off a focused TextBox first ends its edit, so the typed text reaches
			// the bound action before ApplyAndClose validates the list.
			var t = Keyboard.FocusedElement as TextBox;
			if(t != null) {
				t.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
			_isClosedByKey = true;
			ApplyAndClose();
		}

		/// <summary>
		/// Gets the element which has keyboard focus, when this popup is intialized (to focus
		/// controls from base class)
		/// </summary>
		public override IInputElement FocusTarget { get { return __ActionList; } }

		void ShowErrorTooltip()
		{
			// The tooltip content is created on the first failed apply and reused afterwards.
			if(_errorTooltipContent == null) {
				_errorTooltipContent = new IncompleteItemError(Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrIncompleteOrFaultyAction);
			}
			ShowErrorTooltipFor(__btnApply, _errorTooltipContent, 2000);
		}

		protected override void ApplyAndClose()
		{
			var host = Tag as HMIEventItemDescriptor;
			var list = DataContext as EventActionList;
			// An empty list skips validation and sets the host's list to null rather than storing
			// an empty one.
			if(list.Actions.Count == 0) {
				host.EventHost.ActionList = null;
				ForceClose(false);
				return;
			}
			var validator = ValidatorHelper.GetValidator(this);
			list.ValidateAgainst(validator);
			if(list.IsValid) {
				host.EventHost.ActionList = list;
				ForceClose(false);
			} else {
				ShowErrorTooltip();
			}
		}
	}
}

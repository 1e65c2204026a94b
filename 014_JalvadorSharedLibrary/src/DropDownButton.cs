/*
 * A button that opens its ContextMenu as a drop-down, with an arrow button merged into its
 * template. A plain click opens the menu only when no Command is set; with a Command, the click
 * runs it and the arrow is the way to the menu. The menu is first raised by reflection through
 * WPF's internal PopupControlService at the mouse position; if any step of that lookup is missing
 * or the call returns false, the menu is anchored below the button instead.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
	public class DropDownButton : Button
	{
		public static readonly DependencyProperty ArrowVisibilityProperty = 
			DependencyProperty.Register("ArrowVisibility", typeof(Visibility), typeof(DropDownButton), new UIPropertyMetadata(Visibility.Visible));
		
		public Visibility ArrowVisibility
		{
			get { return (Visibility)GetValue(ArrowVisibilityProperty); }
			set { SetValue(ArrowVisibilityProperty, value); }
		}

		public bool IsArrowClickable
		{
			get { return Command != null; }
		}

		protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
		{
			base.OnTemplateChanged(oldTemplate, newTemplate);
			// Repeated on every template change so each new template gets the arrow; the resource
			// path uses the assembly of the runtime type, so a subclass in another assembly must
			// carry its own copy of the file.
			TemplateInserter.InsertTemplate(this, typeof(ContentPresenter), "/" + this.GetType().Assembly.GetName().Name + ";component/Resources/DropDownButtonCTI.xml");
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Without a Button named __arrow in the template, the menu opens only through a plain
			// click.
			var o = Template.FindName("__arrow", this);
			var arrow = o as Button;
			if (arrow != null)
				arrow.Click += OnArrowClick;
		}

		protected override void OnClick()
		{
			base.OnClick();

			if (Command != null)
				return;

			DisplayContextMenu();
		}

		protected void DisplayContextMenu()
		{
			if (ContextMenu == null)
				return;

			if (!ShowContextMenuUsingReflection())
			{
				// There are cases when there is no mouse over the component to show the menu (when button press was invoked by other button).
				// In this case, using MousePosition does not work - use the current button as a menu anchor.

				ContextMenu.PlacementTarget = this;
				ContextMenu.Placement = PlacementMode.Bottom;

				if (!ContextMenu.IsOpen)
					ContextMenu.IsOpen = true;
			}
		}

		private bool ShowContextMenuUsingReflection()
		{
			// Taken relative to this button and handed to the popup service as the menu location.
			var p = Mouse.PrimaryDevice.GetPosition(this);

			var mscorwlib = Assembly.GetAssembly(typeof(FrameworkElement));
			if (mscorwlib == null)
				return false;

			var popupServiceType = mscorwlib.GetType("System.Windows.Controls.PopupControlService");
			if (popupServiceType == null)
				return false;

			var popupService = popupServiceType.InvokeMember("Current", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetProperty, null, null, null);
			if (popupService == null)
				return false;

			return (bool)popupServiceType.InvokeMember("RaiseContextMenuOpeningEvent", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, popupService, new object[] { this, p.X, p.Y, true });
		}

		static DropDownButton()
		{
			// Lets themes supply a default style keyed by DropDownButton rather than by Button.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
		}

		private void OnArrowClick(object sender, RoutedEventArgs e)
		{
			DisplayContextMenu();
		}
	}
}

/*
 * A popup that edits the binding of the ProjectItemVar given as its DataContext, which it passes
 * on to the __Binding element. On Enter, or whenever ApplyAndClose runs, it applies the chosen
 * binding to that variable and raises BindingApplied with the binding that ApplyTo returned. It
 * then closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
	public partial class BindingPopup : Jalvador.SharedLibrary.EditorPopup
	{
		#region Event and Event args class

		public class BindingEventArgs : EventArgs
		{
			public BindingEventArgs(ProjectItemVar variable, VariableBinding previousBinding)
			{
				Variable = variable;
				PreviousBinding = previousBinding;
			}
			public ProjectItemVar Variable { get; private set; }
			public VariableBinding PreviousBinding { get; private set; }
		}

		public event EventHandler<BindingEventArgs> BindingApplied;

		void OnBindingApplied(VariableBinding previousBinding)
		{
			if (BindingApplied != null)
			{
				BindingApplied (this, new BindingEventArgs (__Binding.Variable, previousBinding));
			}
		}

		#endregion

		public override IInputElement FocusTarget
		{
			get 
			{
				return __Binding;
			}
		}

		public BindingPopup()
		{
			DataContextChanged += OnBindingPopupDataContextChanged;
			Locked = false;
			InitializeComponent();
		}

		void OnBindingPopupDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// A DataContext that isn't a ProjectItemVar leaves __Binding.Variable null, which
			// makes ApplyAndClose close without applying anything.
			__Binding.Variable = DataContext as ProjectItemVar;
		}

		protected override void OnEnterPressed(KeyEventArgs e)
		{
			// The flag is set before ApplyAndClose so the close that follows counts as
			// keyboard-driven, and the key is marked handled so it goes no further.
			_isClosedByKey = true;
			ApplyAndClose();
			e.Handled = true;
		}


		protected override void ApplyAndClose()
		{
			if (__Binding.Variable != null)
			{
				// With no binding chosen, VariableBindingNone.Instance is applied instead, so
				// clearing the choice still changes the variable rather than being skipped.
				VariableBinding newBinding = __Binding.Binding != null ? __Binding.Binding : VariableBindingNone.Instance;
				OnBindingApplied (newBinding.ApplyTo(__Binding.Variable));			
			}
			// ForceClose runs whether or not a variable was set, so the popup always closes here.
			ForceClose(false);
		}
	}
}

using System;
using System.Windows;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// As a Freezable placed in resources it gets an inheritance context, so a binding on
	/// BindingTarget can reach the surrounding DataContext.
	/// </summary>
	public class DataResource : Freezable
	{
		public DataResource()
		{ }     // constructor

		public static readonly DependencyProperty BindingTargetProperty =
			DependencyProperty.Register("BindingTarget", typeof(object),
			typeof(DataResource), new UIPropertyMetadata(null));
		// *** name of property is BindingTarget in XAML examples.
		// objects of this type are bound to things RHS of binding target

		public object BindingTarget
		{
			get { return GetValue(BindingTargetProperty); }
			set { SetValue(BindingTargetProperty, value); }
		}

		protected override Freezable CreateInstanceCore()
		{
			// Creates the runtime type, so clones of subclasses keep their own type.
			return (Freezable)Activator.CreateInstance(GetType());
		}

		protected sealed override void CloneCore(Freezable sourceFreezable)
		{
			base.CloneCore(sourceFreezable);
		}
	} // END CLASS

}

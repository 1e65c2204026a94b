#region

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using F = System.Windows.FrameworkPropertyMetadata;

#endregion

namespace Jalvador.SharedLibrary
{
	///<summary>
	/// Provides a mechanism that allows notification of value changes for properties.
	///</summary>
	public sealed class PropertyChangeNotifier : DependencyObject, IDisposable
	{
		///<summary>
		/// Backing store for the Value property which causes observers to be informed
		/// of the change in the Value property.
		///</summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof (object), typeof (PropertyChangeNotifier),
		                                                                                      new F(null, OnPropertyChanged));

		/// <summary>
		/// A weak reference so the notifier does not keep the watched object alive.
		/// </summary>
		private WeakReference _propertySource;

		///<exception cref = "ArgumentNullException"><paramref name = "propertySource"/> is <see langword = "null" />.</exception>
		public PropertyChangeNotifier(DependencyObject propertySource, string path)
			: this(propertySource, new PropertyPath(path))
		{
		}

		///<exception cref = "ArgumentNullException"><paramref name = "propertySource"/> is <see langword = "null" />.</exception>
		public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
			: this(propertySource, new PropertyPath(property))
		{
		}

		///<exception cref = "ArgumentNullException"><paramref name = "propertySource"/> is <see langword = "null" />.</exception>
		///<exception cref = "ArgumentNullException"><paramref name = "property"/> is <see langword = "null" />.</exception>
		public PropertyChangeNotifier(DependencyObject propertySource, PropertyPath property)
		{
			if (propertySource == null)
			{
				throw new ArgumentNullException("propertySource");
			}
			if (property == null)
			{
				throw new ArgumentNullException("property");
			}
			_propertySource = new WeakReference(propertySource);
			// One-way binding so the notifier observes the source without ever writing back to it.
			const BindingMode mode = BindingMode.OneWay;
			var binding = new Binding
			              	{
			              		Path = property,
			              		Mode = mode,
			              		Source = propertySource
			              	};
			// The binding pushes each source change into Value, whose change callback raises
			// ValueChanged.
			BindingOperations.SetBinding(this, ValueProperty, binding);
		}

		///<summary>
		/// Gets reference to the original property source object.
		///</summary>
		///<remarks>
		///May be null if the source has already been garbage collected or the PropertyChangeNotifier
		///has already been disposed.
		///</remarks>
		public DependencyObject PropertySource
		{
			get
			{
				try
				{
					// Returns null rather than throwing once the source has been collected.
					return _propertySource.IsAlive ? _propertySource.Target as DependencyObject : null;
				}
				catch
				{
					return null;
				}
			}
		}

		///<summary>
		/// Event raised when dynamically fetched value has been changed.
		///</summary>
		public event EventHandler ValueChanged;

		///<summary>
		/// Returns/sets the value of the property
		///</summary>
		[Bindable(true)]
		[Category("Behavior")]
		[Description("Returns/sets the value of the property")]
		public object Value
		{
			get
			{
				return GetValue(ValueProperty);
			}
			set { SetValue(ValueProperty, value); }
		}

		#region IDisposable Members
		///<summary>
		/// Disposes the object instance.
		///</summary>
		public void Dispose()
		{
			// Clearing the binding stops change notifications; the weak source reference is left
			// as it is.
			BindingOperations.ClearBinding(this, ValueProperty);
		}

		private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var pcn = (PropertyChangeNotifier) d;
			if (pcn.ValueChanged != null)
			{
				pcn.ValueChanged(pcn, EventArgs.Empty);
			}
		}

		#endregion
	}
}

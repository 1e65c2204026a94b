using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary {
	public class PropertyItemDescriptorWithMetadata : PropertyItemDescriptor {
		private PropertyGridDescriptorMetadata _metadata;

		/// <summary>
		/// Specifies the attributes of the property. Setting this property to null will revert all of the property's values to their defaults.
		/// </summary>
		public PropertyGridDescriptorMetadata Metadata {
			get { return _metadata; }
			set {
				// Same instance: no unlink, no change notification.
				if (_metadata == value)
					return;
				// Unlinks the old metadata so its GetHelper and SetHelper stop reaching this
				// descriptor.
				if (_metadata != null)
					_metadata.Descriptor = null;
				_metadata = value;
				NotifyPropertyChanged("Metadata");
				if (_metadata != null) {
					// Metadata belongs to one descriptor at a time; the previous owner loses it
					// before this one takes it.
					if (_metadata.Descriptor != null)	// This happened, though it doesn't seem to cause any issues. Not sure how it happenes. Most likely it's doen when we're replacing attributes, and the old property descriptor doesn't get
														// released when we're reassigning. But the old one gets its metadata cleared first, so it shouldn't exist anyway.
						_metadata.Descriptor.Metadata = null;
					_metadata.Descriptor = this;
				}
			}
		}

		public override string Name {
			get { return (Metadata != null && Metadata.Name != null) ? Metadata.Name : base.Name; }
		}

		public override object DisplayName {
			get { return (Metadata != null && Metadata.DisplayName != null) ? Metadata.DisplayName : base.DisplayName; }
		}

		public override DataTemplate DisplayNameTemplate {
			// With metadata present, its template wins even when null; there is no fallback to the
			// base template.
			get { return (Metadata != null) ? Metadata.DisplayNameTemplate : base.DisplayNameTemplate; }
		}

		public override object Description {
			get { return (Metadata != null && Metadata.Description != null) ? Metadata.Description : base.Description; }
		}

		public override string Category {
			// An empty category counts as unset, unlike Name and Description, where only null
			// falls back.
			get { return (Metadata != null && !string.IsNullOrEmpty(Metadata.Category)) ? Metadata.Category : base.Category; }
		}

		public override System.Windows.DataTemplate EditorTemplate {
			get { return (Metadata != null) ? Metadata.EditorTemplate : base.EditorTemplate; }
		}

		public override Type Type {
			get { return (Metadata != null && Metadata.Type != null) ? Metadata.Type : base.Type; }
		}

		public override Object Value {
			get {
				// With metadata, reads and writes go through GetHelper and SetHelper, which by
				// default forward to BaseValue.
				return (Metadata != null) ? Metadata.GetHelper() : base.Value;
			}
			set {
				if (Metadata == null)
					base.Value = value;
				else
					Metadata.SetHelper(value);
			}
		}

		/// <summary>
		/// Earlier versions of MinoLin Editor had Metadata.Value concept of what this is now. At least JobPresenter depends on this property being named this way to implement the job notes presenter.
		/// </summary>
		public object BaseValue {
			// Always bypasses the metadata, so the helpers can reach the real value without
			// recursing.
			get { return base.Value; }
			set { base.Value = value; }
		}

		/// <summary>
		/// Tells the grid that Value changed, for values the metadata reads from elsewhere (e.g. an
		/// element of a collection).
		/// </summary>
		public void NotifyValueChanged() {
			NotifyPropertyChanged("Value");
		}

		public PropertyItemDescriptorWithMetadata(object[] objects, System.ComponentModel.PropertyDescriptor[] descriptors, PropertyGridDescriptorMetadata metadata)
			: base(objects, descriptors) {
			Metadata = metadata;
		}

		public override void Dispose() {
			base.Dispose();
			// Releases the metadata so it can be attached to another descriptor.
			Metadata = null;
		}
	}

	public class EventItemDescriptor : MemberItemDescriptor, IEventItemDescriptor {
		private EventDescriptor[] _descriptors;

		public IEnumerable<EventDescriptor> PropertyDescriptors { get { return _descriptors; } }

		/// <summary>
		/// Assumes at least one descriptor; all of them are taken to share the first one's event
		/// type.
		/// </summary>
		public override Type Type { get { return _descriptors[0].EventType; } }

		public EventItemDescriptor(object[] objects, EventDescriptor[] descriptors)
			: base(objects, descriptors) {
			_descriptors = descriptors;
		}
	}
	#region Converters
	/// <summary>
	/// Implement more expansive TypeConverter type conversion.
	/// </summary>
	public class PropertyGridDescriptorValueConverter : Singleton<PropertyGridDescriptorValueConverter>, System.Windows.Data.IValueConverter {

		object System.Windows.Data.IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return TypeConverter(value, targetType);
		}

		object System.Windows.Data.IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return TypeConverter(value, targetType);
		}

		private static object TypeConverter(object value, Type targetType) {
			// Null and object targets pass through unchanged. Both directions use the value's own
			// converter where it can give the target type, else the target type's converter, which
			// reads e.g. an edited text back into a number or an enum.
			if (value == null || targetType == typeof(object))
				return value;
			var converter = System.ComponentModel.TypeDescriptor.GetConverter(value);
			if (converter != null && converter.CanConvertTo(targetType))
				return converter.ConvertTo(value, targetType);
			converter = System.ComponentModel.TypeDescriptor.GetConverter(targetType);
			if (converter != null && converter.CanConvertFrom(value.GetType()))
				return converter.ConvertFrom(value);
			return DependencyProperty.UnsetValue;
		}
	}
	#endregion

	/// <summary>
	/// Attributes/metadata for so-called sullastorepeat pages that may use any amount of metadata and have any number of pages detemined by variables.
	/// </summary>
	[ContentProperty("EditorTemplate")]
	[DefaultProperty("EditorTemplate")]
	public class PropertyGridDescriptorMetadata {
		/// <summary>
		/// A short name/token to identify this attribute, such as "arrow". Those should be unique, but be cognizant that the page descriptor returned may use the same name
		/// for these, so that's why we TryGetValue instead of using just a converter in the xaml.
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// The name to be displayed for this attribute, such as "Use arrow pad". May also be used for debugging stuff in the VS designer?
		/// </summary>
		public object DisplayName { get; set; }
		/// <summary>
		/// A template for displaying DisplayName.
		/// </summary>
		public DataTemplate DisplayNameTemplate { get; set; }
		/// <summary>
		/// Description to be displayed when editing this, such as "Set to True to allow recording additional arrow keypresses...".
		/// </summary>
		public object Description { get; set; }
		/// <summary>
		/// Allows visually grouping attributes and/or pages. Will combine them at the front of the page window. Pages may not have their own categories.
		/// </summary>
		public string Category { get; set; }
		/// <summary>
		/// Allows an explicit order to be specified for the properties. The default sort value for all properties is zero.
		/// Properties are sorted first by SortOrder value and then by the order in which they were discovered via reflection.
		/// *Don't* use this to display the attributes in a panel as these will be ignored. Use only EditorTemplate to display.
		/// </summary>
		public int SortOrder { get; set; }
		/// <summary>
		/// A template displaying the value for this attribute. It must have a TwoWay or OneWayToSource Binding to 'Value' to be of any use though.
		/// </summary>
		public DataTemplate EditorTemplate { get; set; }

		/// <summary>
		/// Type of the attribute. Should only need to be specified if Value is not set and it's not even known initially which attributes will have a value in it.
		/// If the value is typed, chances are if you specify it here, it will cause a conversion exception later.
		/// </summary>
		public Type Type { get; set; }

		/// <summary>
		/// This gets set automatically when the descriptor is created.
		/// </summary>
		public virtual PropertyItemDescriptorWithMetadata Descriptor { get; set; }

		/// <summary>
		/// Returns null until the metadata is attached to a descriptor.
		/// </summary>
		public virtual object GetHelper() {
			if (Descriptor != null)
				return Descriptor.BaseValue;
			return null;
		}

		public virtual void SetHelper(object value) {
			// Writes are dropped silently while the metadata is unattached.
			if (Descriptor != null)
				Descriptor.BaseValue = value;
		}
	}
	public class SingletonPerThread<T> where T : new() {
		/// <summary>
		/// Each thread gets its own instance, created lazily on first access. A value type T never
		/// compares equal to null, so it is replaced on every read.
		/// </summary>
		[ThreadStatic]
		private static T _theInstance;

		public static T Instance {
			get {
				if (_theInstance == null)
					_theInstance = new T();
				return _theInstance;
			}
		}
	}
}

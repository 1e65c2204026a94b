/*
 * Hosts a property grid whose rows are chosen, named, grouped and ordered by metadata entries. The
 * entries come from MetadataItems when it has elements, and from MetadataSource otherwise. Any
 * change to either source installs PropertyDescriptorWithMetadataProvider, which matches the
 * metadata by name to browsable descriptors of the inspected instances and wraps each match with
 * its metadata. Setting a non-null MetadataSource while MetadataItems has elements throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Jalvador.SharedLibrary
{
	[DefaultProperty("MetadataItems")]
	[System.Windows.Markup.ContentProperty("MetadataItems")]
	public class PropertyGridInstanceHostWithMetadataControl : PropertyGridInstanceHostControl
	{
		private ObservableCollection<PropertyGridDescriptorMetadata> _metadataItems;

		public IList MetadataItems
		{
			get
			{
				// Created lazily, so the provider is replaced only once items are actually added
				// or removed.
				if (_metadataItems == null)
				{
					_metadataItems = new ObservableCollection<PropertyGridDescriptorMetadata>();
					_metadataItems.CollectionChanged +=
						(o, e) => { this.PropertyDescriptorsProvider = PropertyDescriptorWithMetadataProvider; };
				}
				return _metadataItems;
			}
		}
		public static readonly DependencyProperty MetadataSourceProperty =
			DependencyProperty.Register("MetadataSource", typeof(IEnumerable<PropertyGridDescriptorMetadata>), typeof(PropertyGridInstanceHostControl));

		public IEnumerable<PropertyGridDescriptorMetadata> MetadataSource
		{
			get { return this.GetValue(MetadataSourceProperty) as IEnumerable<PropertyGridDescriptorMetadata>; }
			set { this.SetValue(MetadataSourceProperty, value); }
		}

		private IPropertyItemDescriptor[] PropertyDescriptorWithMetadataProvider(object[] instances)
		{
			IEnumerable<PropertyGridDescriptorMetadata> metadatas =
				_metadataItems != null && _metadataItems.Count > 0 ? (IEnumerable<PropertyGridDescriptorMetadata>)_metadataItems : MetadataSource;
			if (metadatas == null || metadatas.Count() == 0)
				return null;

			IEnumerable<PropertyDescriptor[]> pdcs =
				CreatePropertyIntersectionCollection(instances, (obj, pd) => { return pd.IsBrowsable; });

			if (pdcs == null || pdcs.Count() == 0)
				return null;

			// The join is an inner join, so metadata without a matching property and properties
			// without metadata are both dropped. Each later orderby re-sorts stably, which makes
			// SortOrder the primary key, then category, then display name. For example, an entry
			// with SortOrder 0 in category B comes before one with SortOrder 1 in category A.
			return
				(from c in
					 (from pm in metadatas
					  join pdc in pdcs on pm.Name equals pdc[0].Name
					  select new { pm, pdc })
				 orderby (object)(c.pm.DisplayName ?? c.pdc[0].DisplayName)
				 orderby c.pm.Category ?? c.pdc[0].Category
				 orderby c.pm.SortOrder
				 select (IPropertyItemDescriptor)new PropertyItemDescriptorWithMetadata(instances, c.pdc, c.pm))
				.ToArray();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			switch (e.Property.Name)
			{
				case "MetadataSource":
					if (e.NewValue != null && _metadataItems != null && _metadataItems.Count > 0)
						throw new ApplicationException(Properties.Localizable.StrAttemptToSetMetadataSourceWhenMetadatasAlreadyContainsElements);
					// Reassigned on every MetadataSource change, including a change to null, so
					// the provider reads the new source.
					this.PropertyDescriptorsProvider = PropertyDescriptorWithMetadataProvider;
					break;
			}
		}
	}
}

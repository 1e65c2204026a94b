/*
 * Helpers that let an ItemsControl show only a limited number of items, moving the rest under one
 * extra element. CoerceItemsSourceValue wraps an items source in a LimitedItemsControlCollection,
 * and CreateExtenderMenuItem builds a menu item that can serve as that extra element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
	public static class ItemsControlItemLimitExtension
	{
		/// <summary>
		/// The header is bold, and the item container style is bound to the source control's, so
		/// overflow items get the same container style as the items shown directly.
		/// </summary>
		public static MenuItem CreateExtenderMenuItem(this ItemsControl This, object header, IEnumerable subItems)
		{
			ContentControl header2 = new ContentControl();
			header2.Content = header;
			TextBlock.SetFontWeight(header2, FontWeights.Bold);
			MenuItem menuItem = new MenuItem();
			menuItem.Header = header2;
			menuItem.ItemsSource = subItems;
			menuItem.Command = null;
			menuItem.SetBinding(ItemsControl.ItemContainerStyleProperty, new Binding { Path = new PropertyPath("ItemContainerStyle"), Source = This});
			return menuItem;
		}

		/// <summary>
		/// Returns baseValue unchanged for a null control or value, a negative limit, an already
		/// wrapped value, or a value that is not enumerable; otherwise wraps it. Example: limit 3
		/// on a list of 5 shows the first 3 items plus one extra element holding the other 2.
		/// </summary>
		public static object CoerceItemsSourceValue(this ItemsControl This, object baseValue, int itemLimit, Func<IEnumerable, ItemsControl> extraElementProvider)
		{
			if (This == null || baseValue == null)
			{
				return baseValue;
			}

			int limit = itemLimit;
			if (limit < 0)
			{
				return baseValue;
			}

			LimitedItemsControlCollection limitedCollection = baseValue as LimitedItemsControlCollection;
			if (limitedCollection != null)
			{
				return baseValue;
			}

			IEnumerable ienumerable = baseValue as IEnumerable;
			if (ienumerable != null)
			{
				return new LimitedItemsControlCollection(ienumerable, limit, extraElementProvider);
			}
			return baseValue;
		}
	}
}

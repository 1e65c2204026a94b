/*
 * Shows a controller's axes in a grid where each can be checked as in use and renamed, with edits
 * held in AxisInt wrappers rather than on the axes themselves. InitAxes must run first: it
 * refreshes the controller's axes, rebuilds the wrapper list and checks the axes whose Index
 * appears in the given array. ApplyChanges then writes changed names back to the axes and
 * recomputes AxesInUse from the checked rows, in grid order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
	public partial class AxisSelectControl
	{
		private IEnumerable<IAxis> _axesOriginal;
		private readonly ObservableCollectionEx<AxisInt> _axesCopy = new ObservableCollectionEx<AxisInt>();
		public int[] AxesInUse { get; private set; }

		/// <summary>
		/// Edit copy of one axis; Name reads through to Axis.FriendlyName until a different name is
		/// set, and nothing reaches the axis before ApplyChange.
		/// </summary>
		private class AxisInt : NotifyPropertyChangedBase
		{
			public IAxis Axis { get; private set; }

			private bool _used;
			public bool Used
			{
				get { return _used; }
				set
				{
					if (_used == value) return;
					_used = value;
					NotifyPropertyChanged("Used");
				}
			}

			private string _name;
			public string Name
			{
				get { return _name ?? Axis.FriendlyName; }
				set
				{
					if (Name == value) return;
					_name = value;
					NotifyPropertyChanged("Name");
				}
			}

			public AxisInt(IAxis axis)
			{
				Axis = axis;
				_used = false;
			}

			public void ApplyChange()
			{
				if (_name != null && _name != Axis.FriendlyName)
					Axis.FriendlyName = _name;
			}
		}

		public AxisSelectControl()
		{
			InitializeComponent();
			__NameColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
			__dgAxisSelectionContainer.ItemsSource = _axesCopy;
		}

		public void InitAxes(IController controller, int[] axesInUse)
		{
			try
			{
				// A failed refresh is only logged; the list is still rebuilt from whatever
				// controller.Axes then holds.
				CancelableOperation.ExecuteInThread(oc => controller.UpdateAxes(oc), new SimpleCommunicationsContext(), 500);
			}
			catch(Exception e)
			{
				Logger.LogMessage(LogMessageType.Error, Localizable.StrFailedToUpdateAxesInfo + e.Message);
			}

			var axes = controller.Axes;
			_axesOriginal = axes;
			AxesInUse = axesInUse;

			_axesCopy.Clear();
			if (axes != null)
				foreach (var axis in axes)
					_axesCopy.Add(new AxisInt(axis) { Used = axesInUse != null && axesInUse.Any(index => index == axis.Index) });
		}

		[SuppressMessage("ReSharper", "InconsistentNaming")]
		private static readonly PropertyDescriptor _pdUsed = TypeDescriptor.GetProperties(typeof(AxisInt)).Find("Used", false);

		private void Selection_CheckUncheck(object sender, RoutedEventArgs e)
		{
			UIExtensions.MultiSelection_ApplyValue(_pdUsed, sender, e);
		}

		public void ApplyChanges()
		{
			if (_axesOriginal != null)
				foreach (var item in _axesCopy)
					item.ApplyChange();
			// Rebuilt on every call; with no rows the result is an empty array.
			AxesInUse = _axesCopy.Where(axis => axis.Used).Select(axis => axis.Axis.Index).ToArray();
		}
	}
}

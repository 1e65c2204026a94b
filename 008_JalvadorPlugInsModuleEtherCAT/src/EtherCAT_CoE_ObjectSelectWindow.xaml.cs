/*
 * Edits an EtherCAT device's CoE object categories through a view model that works on an
 * EtherCAT_CoE_Info built from the one it is given. Objects is a working list for one category at
 * a time. The _shownCategory field remembers which category the list belongs to, so that when
 * SelectedCategory changes the list can be written back there before the new category is loaded.
 * The list is also written back before any step that reads the whole configuration: returning it,
 * importing and exporting. KnownObjects asks the device only once and then filters the cached
 * result by the selected index range.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Sid.Windows.Controls;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Interaction logic for EtherCAT_CoE_ObjectSelectWindow.xaml: edits a copy of the device's CoE
	/// categories (which objects each category shows in the CoE Objects tab); OK hands the copy back
	/// through <see cref="GetModifiedCoE_Info"/>.
	/// </summary>
	public partial class EtherCAT_CoE_ObjectSelectWindow : Window
	{
		private ViewModel _viewModel;

		internal EtherCAT_CoE_ObjectSelectWindow(EtherCAT_CoE_Info info)
		{
			// DataContext is set before InitializeComponent, so the XAML bindings find the view
			// model as soon as they are created.
			DataContext = _viewModel = new ViewModel(info);
			InitializeComponent();
		}

		/// <summary>
		/// The caller receives the view model's instance, not the object passed to the constructor,
		/// so it decides whether to adopt the edits.
		/// </summary>
		internal EtherCAT_CoE_Info GetModifiedCoE_Info()
		{
			// The list being edited is written back into the selected category first.
			_viewModel.UpdateCategoryFromList(_viewModel.CoE_Info.SelectedCategory);
			return _viewModel.CoE_Info;
		}

		internal class ViewModel : NotifyPropertyChangedBase
		{
			public ViewModel(EtherCAT_CoE_Info info)
			{
				CoE_Info = new EtherCAT_CoE_Info(info);
				// Both bounds are inclusive, and the first range covers every index.
				Ranges = new[]
				{
					new ObjectRange(Localizable.Str_0000_FFFF_AllObjects, 0x0000, 0xFFFF),
					new ObjectRange(Localizable.Str_0000_1FFF_CommunicationProfile, 0x0000, 0x1FFF),
					new ObjectRange(Localizable.Str_2000_5FFF_ManufacturerObjects, 0x2000, 0x5FFF),
					new ObjectRange(Localizable.Str_6000_6FFF_CiA402Objects, 0x6000, 0x6FFF),
				};
				_selectedRange = Ranges[0];
				// SelectedCategory already holds the new value when PropertyChanged fires, so the
				// previous category has to be kept here to know where to write the edited list.
				_shownCategory = CoE_Info.SelectedCategory;
				LoadListFromCategory();
				CoE_Info.PropertyChanged += (o, e) =>
					{
						if (e.PropertyName == "SelectedCategory")
						{
							// The list edited so far goes back into the category it came from.
							UpdateCategoryFromList(_shownCategory);
							_shownCategory = CoE_Info.SelectedCategory;
							LoadListFromCategory();
						}
					};
			}

			private Category_t _shownCategory;

			public EtherCAT_CoE_Info CoE_Info { get; private set; }

			/// <summary>The objects of the selected category, in display order.</summary>
			public ObservableCollection<Object_t> Objects { get; } = new ObservableCollection<Object_t>();

			/// <summary>The objects the device reports through its CoE info service (read on first use).</summary>
			public IEnumerable<Object_t> KnownObjects
			{
				get
				{
					if (_knownObjects == null)
					{
						uint[] indexes = CoE_Info.InfoService.GetKnownObjects();
						// A null reply counts as no objects. The list is cached even when it is
						// empty, so the device is asked at most once per view model.
						_knownObjects = (indexes ?? new uint[0]).Select(i => new Object_t(i)).ToList();
					}
					// The filter runs on every read. With range 0x2000–0x5FFF, 0x2000 and 0x5FFF
					// are kept and 0x6000 is dropped. This is why the SelectedRange setter also
					// raises a change for KnownObjects.
					return _knownObjects.Where(o => o.Index >= _selectedRange.From && o.Index <= _selectedRange.To);
				}
			}
			private List<Object_t> _knownObjects;

			public ObjectRange[] Ranges { get; private set; }

			private ObjectRange _selectedRange;
			public ObjectRange SelectedRange
			{
				get { return _selectedRange; }
				set
				{
					// Choosing the same range again, or null, changes nothing and raises no
					// notification.
					if (_selectedRange != value && value != null)
					{
						_selectedRange = value;
						NotifyPropertyChanged("SelectedRange");
						NotifyPropertyChanged("KnownObjects");
					}
				}
			}

			private void LoadListFromCategory()
			{
				// A null category, or one with no objects, leaves the list empty.
				Objects.Clear();
				if (_shownCategory != null && _shownCategory.Objects != null)
				{
					foreach (var o in _shownCategory.Objects)
						Objects.Add(o);
				}
			}

			/// <summary>Writes the edited list into the category (nothing for a null category).</summary>
			public void UpdateCategoryFromList(Category_t category)
			{
				if (category != null)
					category.Objects = Objects.ToArray();
			}

			/// <summary>Adds objects at the end of the list; one already in the list is replaced only when asked to.</summary>
			public void AddObjects(IEnumerable<Object_t> objects)
			{
				// The selection is taken as a snapshot before the list changes. Duplicates are
				// found with Object_t's own equality.
				var toAdd = objects.ToList();
				if (toAdd.Any(o => Objects.Contains(o)))
				{
					// The default answer, No, skips objects already in the list. Yes removes their
					// current entries, so they are added again at the end.
					if (MPMessageBox.Show(MPMessageBox.Outlook.Question, null, Localizable.StrAddObjects, Localizable.StrSomeOfTheSelectedObjectsAreAlreadyAdded___, TaskDialogButton.Yes | TaskDialogButton.No, TaskDialogResult.No) != TaskDialogResult.Yes)
						toAdd = toAdd.Where(o => !Objects.Contains(o)).ToList();
					else
						foreach (var o in toAdd)
							Objects.Remove(o);
				}
				foreach (var o in toAdd)
					Objects.Add(o);
			}

			public void RemoveObjects(IEnumerable<Object_t> objects)
			{
				foreach (var o in objects.ToList())
					Objects.Remove(o);
			}

			/// <summary>Moves the objects one place up (delta -1) or down (+1), keeping their order.</summary>
			public void MoveObjects(IEnumerable<Object_t> objects, int delta)
			{
				// Indexes are read once, and objects not in the list are dropped. Up moves run in
				// ascending order of index and down moves in descending order. For example,
				// selected indexes 1 and 3 moving down are handled as 3 and then 1.
				var indexes = objects.Select(o => Objects.IndexOf(o)).Where(i => i >= 0).OrderBy(i => delta * -i).ToList();
				foreach (int i in indexes)
				{
					int j = i + delta;
					// A move past either end is skipped, so moving the last item down does
					// nothing. A move onto another selected item's starting index is also skipped.
					if (j < 0 || j >= Objects.Count || indexes.Contains(j) && j != i)
						continue;
					Objects.Move(i, j);
				}
			}

			public void RemoveSelectedCategory()
			{
				var category = CoE_Info.SelectedCategory;
				if (category == null)
					return;
				if (MPMessageBox.Show(MPMessageBox.Outlook.Question, null, Localizable.StrRemoveCategory, string.Format(Localizable.StrAreYouSureThatYouWantToRemove_0_Category, category.Name), TaskDialogButton.Yes | TaskDialogButton.No, TaskDialogResult.No) != TaskDialogResult.Yes)
					return;
				// Clearing _shownCategory first means the SelectedCategory handler writes nothing
				// into the removed category. Selecting the first remaining category, or null when
				// none is left, then reloads the list through that handler.
				_shownCategory = null;
				CoE_Info.Categories.Remove(category);
				CoE_Info.SelectedCategory = CoE_Info.Categories.FirstOrDefault();
			}
		}

		internal class ObjectRange
		{
			public ObjectRange(string name, uint from, uint to)
			{
				Name = name;
				From = from;
				To = to;
			}
			public string Name { get; private set; }
			public uint From { get; private set; }
			public uint To { get; private set; }
			/// <summary>
			/// The range name is returned so a list can show it as the label.
			/// </summary>
			public override string ToString() { return Name; }
		}

		private void AddCategory_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new EtherCAT_CoE_AddCategory(_viewModel) { Owner = this };
			dlg.ShowDialog();
		}

		private void RemoveCategory_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.RemoveSelectedCategory();
		}

		private void AddObjects_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.AddObjects(__listKnown.SelectedItems.Cast<Object_t>());
		}

		private void RemoveObjects_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.RemoveObjects(__listObjects.SelectedItems.Cast<Object_t>());
		}

		private void MoveUp_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.MoveObjects(__listObjects.SelectedItems.Cast<Object_t>(), -1);
		}

		private void MoveDown_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.MoveObjects(__listObjects.SelectedItems.Cast<Object_t>(), 1);
		}

		private void Import_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new FileOpenDialog("xml");
			dlg.Filter = "XML (*.xml)|*.xml";
			if (dlg.ShowDialog() != true)
				return;
			// The default, No, replaces the configuration with the file's contents. Yes merges
			// them.
			bool merge = MPMessageBox.Show(MPMessageBox.Outlook.Question, null, Localizable.StrImportCoEConfiguration, Localizable.StrDoYouWantToMergeExistingConfigurationWithDataImportedFromFile, TaskDialogButton.Yes | TaskDialogButton.No, TaskDialogResult.No) == TaskDialogResult.Yes;
			// The list being edited is saved into its category first, so the import starts from
			// the current edits.
			_viewModel.UpdateCategoryFromList(_viewModel.CoE_Info.SelectedCategory);
			_viewModel.CoE_Info.LoadFromFile(dlg.FileName, merge);
		}

		private void Export_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new Microsoft.Win32.SaveFileDialog { Filter = "XML (*.xml)|*.xml", DefaultExt = "xml", Title = Localizable.StrExportCoEConfiguration };
			if (dlg.ShowDialog(this) != true)
				return;
			// The list is written back first so the file includes edits made to the shown
			// category.
			_viewModel.UpdateCategoryFromList(_viewModel.CoE_Info.SelectedCategory);
			_viewModel.CoE_Info.SaveToFile(dlg.FileName);
		}

		private void Reset_Click(object sender, RoutedEventArgs e)
		{
			// The default answer, No, keeps the current configuration.
			if (MPMessageBox.Show(MPMessageBox.Outlook.Question, null, Localizable.StrResetConfiguration, Localizable.StrExisting__WillBeLost___DefaultConfiguration___, TaskDialogButton.Yes | TaskDialogButton.No, TaskDialogResult.No) == TaskDialogResult.Yes)
				_viewModel.CoE_Info.LoadDeviceDefault();
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// This closes the dialog with true, which signals that the caller may now fetch the
			// result through GetModifiedCoE_Info.
			DialogResult = true;
		}
	}
}

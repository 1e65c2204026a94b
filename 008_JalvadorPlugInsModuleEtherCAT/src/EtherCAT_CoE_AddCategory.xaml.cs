/*
 * Dialog that adds a new CoE object category to the model of the object select window. Its nested
 * view model starts from the parent's selected category and turns CopyObjects on when one exists.
 * CanAddCategory, which is recomputed from Name, gates the dialog. OK calls AddFilter, which
 * builds the category, appends it to the parent's list and makes it current, then closes the
 * dialog with a true result.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Interaction logic for EtherCAT_CoE_AddCategory.xaml
	/// </summary>
	public partial class EtherCAT_CoE_AddCategory : Window
	{
		internal EtherCAT_CoE_AddCategory(EtherCAT_CoE_ObjectSelectWindow.ViewModel viewModel)
		{
			// The DataContext is set before InitializeComponent, so bindings created while the
			// XAML loads resolve against the view model at once.
			DataContext = _viewModel = new ViewModel(viewModel);

			InitializeComponent();
		}

		private ViewModel _viewModel;

		internal class ViewModel : NotifyPropertyChangedBase
		{
			private Category_t _selectedCategory = null;
			private bool _copyObjects = false;
			private string _name = null;

			public ViewModel(EtherCAT_CoE_ObjectSelectWindow.ViewModel parentModel)
			{
				ParentModel = parentModel;
				SelectedCategory = parentModel.CoE_Info.SelectedCategory;
				// Copying is offered by default only when there is a selected category to copy
				// from.
				CopyObjects = SelectedCategory != null;
			}

			public EtherCAT_CoE_ObjectSelectWindow.ViewModel ParentModel { get; private set; }

			public Category_t SelectedCategory
			{
				get { return _selectedCategory; }
				set
				{
					if (_selectedCategory != value)
					{
						_selectedCategory = value;
						NotifyPropertyChanged("SelectedCategory");
					}
				}
			}
			public bool CopyObjects
			{
				get { return _copyObjects; }
				set
				{
					if (_copyObjects != value)
					{
						_copyObjects = value;
						NotifyPropertyChanged("CopyObjects");
					}
				}
			}
			public string Name
			{
				get { return _name; }
				set
				{
					if (_name != value)
					{
						_name = value;
						NotifyPropertyChanged("Name");
						// CanAddCategory has no field of its own, so its change must be raised
						// with Name or the OK enable state goes stale.
						NotifyPropertyChanged("CanAddCategory");
					}
				}
			}

			public bool CanAddCategory
			{
				// String equality is ordinal and case-sensitive, so "Foo" and "foo" count as
				// different names.
				get { return !string.IsNullOrWhiteSpace(Name) && !ParentModel.CoE_Info.Categories.Any(c => c.Name == Name); }
			}

			public void AddFilter()
			{
				var newCat = new Category_t();
				newCat.Name = Name;
				// With copying on and a category selected, the new category takes its Objects;
				// with none selected, the parent fills it from its list; with one selected but
				// copying off, it keeps its default objects.
				if (CopyObjects && SelectedCategory != null)
				{
					newCat.Objects = SelectedCategory.Objects;
				}
				else if (SelectedCategory == null)
				{
					ParentModel.UpdateCategoryFromList(newCat);
				}

				ParentModel.CoE_Info.Categories.Add(newCat);
				ParentModel.CoE_Info.SelectedCategory = newCat;
			}
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.AddFilter();

			// Setting DialogResult closes the window and makes ShowDialog return true.
			DialogResult = true;
		}
	}
}

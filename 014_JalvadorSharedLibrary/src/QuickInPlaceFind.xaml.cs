/*
 * A search box that filters a bound target as the user types or clicks its button. BeginSearch
 * marks a search as pending, then at ApplicationIdle priority builds a FindReplaceTextParamsBase
 * from the box text, passes it to SearchTarget.QuickFind and stores it as CurrentFilter. EndSearch
 * passes null instead, clears CurrentFilter and empties the box. IsSearchActive is just whether
 * CurrentFilter is set. The SearchStarted flag keeps more than one BeginSearch from being queued
 * at a time. The placeholder __searchLabel is hidden while a filter is active or the box has
 * focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;


namespace Jalvador.SharedLibrary
{
	public partial class QuickInPlaceFind : UserControl, INotifyPropertyChanged
	{
		#region Constructor

		public QuickInPlaceFind()
		{
			// Set before InitializeComponent, so bindings created from the XAML resolve against
			// this control's own properties.
			this.DataContext = this;
			this.InitializeComponent();
		}

		#endregion

		#region SearchTarget

		/// <summary>
		/// Registered without metadata, so assigning a new SearchTarget does not reapply the
		/// current filter to it.
		/// </summary>
		public static readonly DependencyProperty SearchTargetProprety = DependencyProperty.Register("SearchTarget", typeof(IQuickFindTarget), typeof(QuickInPlaceFind));

		public IQuickFindTarget SearchTarget
		{
			get { return (IQuickFindTarget)GetValue(SearchTargetProprety); }
			set { SetValue(SearchTargetProprety, value); }
		}

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		#region CurrentFilter

		private IFindReplaceTextParams _currentFilter;

		/// <summary>
		/// IsSearchActive is derived from this field, so both change notifications are raised, and
		/// the placeholder visibility is resynchronised in the same step.
		/// </summary>
		private IFindReplaceTextParams CurrentFilter
		{
			get { return _currentFilter; }
			set
			{
				if (_currentFilter != value)
				{
					_currentFilter = value;
					NotifyPropertyChanged("CurrentFilter");
					NotifyPropertyChanged("IsSearchActive");

					if (IsSearchActive)
					{
						__searchLabel.Visibility = System.Windows.Visibility.Collapsed;
					}
					else
					{
						__searchLabel.Visibility = System.Windows.Visibility.Visible;
					}
				}
			}
		}

        #endregion

		#region IsSearchActive

		public bool IsSearchActive
		{
            get { return (_currentFilter != null); }
		}

		#endregion

		#region SearchStarted

		private bool _searchStarted;

		/// <summary>
		/// True from the moment BeginSearch queues its callback until that callback has stored the
		/// new filter.
		/// </summary>
		private bool SearchStarted
		{
			get { return _searchStarted; }
			set
			{
				if (_searchStarted != value)
				{
					_searchStarted = value;
					NotifyPropertyChanged("SearchStarted");
				}
			}
		}

		#endregion

		#region OnSearchButtonClick

		/// <summary>
		/// The button toggles: with a filter active it clears it; otherwise it starts a search for
		/// the trimmed text, provided the text is non-empty and no search is pending.
		/// </summary>
		private void OnSearchButtonClick(object sender, RoutedEventArgs e)
		{
			if (IsSearchActive)
			{
				EndSearch();
				return;
			}

			string textToSearch = this.__searchText.Text;

			if (!this.SearchStarted && !string.IsNullOrEmpty(textToSearch))
			{
				BeginSearch(textToSearch.Trim());
			}
		}

		#endregion

		#region EndSearch

		private void EndSearch()
		{
			// Deferred to ApplicationIdle, so it runs after input and rendering work already
			// queued.
			this.Dispatcher.BeginInvoke(
				new Action(// Lambda expression
				() =>
					{
						if (this.SearchTarget != null)
						{
							this.SearchTarget.QuickFind(null);
						}

						// CurrentFilter is cleared before the text is emptied, so the TextChanged
						// raised by the next line sees no active search and does not queue another
						// EndSearch.
						this.CurrentFilter = null;
						this.SearchStarted = false;
						this.__searchText.Text = string.Empty;
					})
				, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
		}

		#endregion

		#region BeginSearch

		private void BeginSearch(string textToSearch)
		{
			if (!SearchStarted)
			{
				// Set synchronously so keystrokes arriving before the callback runs do not queue
				// further searches.
				this.SearchStarted = true;

				this.Dispatcher.BeginInvoke(
					new Action(// Lambda expression
					() =>
						{
							FindReplaceTextParamsBase filter = new FindReplaceTextParamsBase();
							// Reads the box as it is when the callback runs, so text typed while
							// the search waited is included.
							filter.SearchString = __searchText.Text;

							if (this.SearchTarget != null)
							{
								this.SearchTarget.QuickFind(filter);
							}

							this.CurrentFilter = filter;
							this.SearchStarted = false;
						})
					, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
			}
		}

		#endregion

		#region OnSearchTextChanged

		/// <summary>
		/// Whitespace-only text ends an active search. Otherwise, with CurrentFilter "abc", typing
		/// "ABC " trims to "ABC", compares equal ignoring case and starts nothing, while "abcd"
		/// differs and starts a search if none is pending.
		/// </summary>
		private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
		{
			string textToSearch = __searchText.Text;

			if (string.IsNullOrWhiteSpace(textToSearch))
			{
				if (IsSearchActive)
				{
					EndSearch();
				}
			}
			else
			{
				textToSearch = textToSearch.Trim();

				// Short-circuit evaluation means CurrentFilter.SearchString is read only when a
				// filter exists.
				if (!IsSearchActive ||
					(string.Compare(CurrentFilter.SearchString, textToSearch, true) != 0))
				{
					if (!SearchStarted)
					{
						BeginSearch(textToSearch);
					}
				}
			}
		}

		#endregion

		#region OnSearchTextGotFocus

		/// <summary>
		/// Hides the placeholder while the box has focus, unless a filter already keeps it hidden.
		/// </summary>
		private void OnSearchTextGotFocus(object sender, RoutedEventArgs e)
		{
			if (!IsSearchActive)
			{
				__searchLabel.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

        #endregion

        #region OnSearchTextLostFocus

        private void OnSearchTextLostFocus(object sender, RoutedEventArgs e)
		{
			if (!IsSearchActive)
			{
				__searchLabel.Visibility = System.Windows.Visibility.Visible;
			}
		}

		#endregion
	}
}

/*
 * A WPF control that shows one settings page per connection type in a content area, picked by
 * radio buttons. Checking a button shows that page, moves the PropertyChanged subscription to it
 * and fills it from the newest matching direct connection in the work history. LoadSettings writes
 * values into the page for their type and then checks its button, which runs the same page switch;
 * the _loadingSettings flag stops that nested switch from reloading history over the values just
 * written. HasConnectionSettings changes are raised so bound UI can follow whether the shown page
 * is complete.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    using Jalvador.SharedLibrary;
    using Sid.Windows.Controls;
    using MotionPerfect.LocalResources;

    public partial class ConnectionProperties : ContentControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Pairs the page that edits one connection type with the radio button that selects it, so
        /// loading settings can both fill the page and check its button.
        /// </summary>
        private class cConnGroup
        {
            public IPageConnectionSettings _page;
            public RadioButton _button;

            public cConnGroup(IPageConnectionSettings page, RadioButton button)
            {
                _page = page;
                _button = button;
            }
        }

        /// <summary>
        /// True while LoadSettings runs, so a nested LoadSettings reached through the button's
        /// Checked handler returns at once instead of overwriting the page.
        /// </summary>
        private bool _loadingSettings;
        /// <summary>
        /// Filled in the constructor with five types; a type with no entry here, such as FINS,
        /// makes the indexer throw.
        /// </summary>
        private Dictionary<ConnectionType, cConnGroup> _pages = new Dictionary<ConnectionType, cConnGroup>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// False when there is no content host or its content is not a settings page; otherwise the
        /// page's own IsDefined decides.
        /// </summary>
        public bool HasConnectionSettings
        {
            get
            {
                if (null == __contentConnectionParameters) return false;
                var page = __contentConnectionParameters.Content as IPageConnectionSettings;
                if (null == page) return false;
                return page.IsDefined;
            }
        }

        public ConnectionProperties()
        {
            InitializeComponent();
            _pages[ConnectionType.Ethernet] = new cConnGroup(new PageConnectionEthernet(), __radioConnectionTCP);
            _pages[ConnectionType.Serial] = new cConnGroup(new PageConnectionSerial(), __radioConnectionSerial);
            _pages[ConnectionType.PCI] = new cConnGroup(new PageConnectionPCI(), __radioConnectionPCI);
            _pages[ConnectionType.USB] = new cConnGroup(new PageConnectionUSB(), __radioConnectionUSB);
            _pages[ConnectionType.Simulator] = new cConnGroup(new PageConnectionSimulator(), __radioConnectionSimulator);
        }

        /// <summary>
        /// Looks only at direct connection entries and skips any whose path does not parse. Among
        /// those of the requested type it keeps the one with the latest Time, and on equal times
        /// the first one found. Returns null when none match.
        /// </summary>
        public static ConnectionSettings FindRecentSettings(ConnectionType type)
        {
            ConnectionSettings recentSettings = null;
            WorkHistoryEntry recentEntry = null;

            foreach (WorkHistoryEntry entry in WorkHistory.DcItems)
            {
                if (entry.EntryType != WorkHistoryEntry.Type.DirectConnection) continue;
                try
                {
                    ConnectionSettings settings = ConnectionSettings.CreateFromString(entry.Path);
                    if (null != settings && settings.ConnectionType == type)
                    {
                        if (null == recentEntry || entry.Time.CompareTo(recentEntry.Time) > 0)
                        {
                            recentEntry = entry;
                            recentSettings = settings;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return recentSettings;
        }

        public void LoadRecentSettings(ConnectionType type)
        {
            ConnectionSettings settings = FindRecentSettings(type);
            if (null != settings) LoadSettings(settings);
        }

        /// <summary>
        /// Does nothing on null input or a nested call. Any failure, including a type with no page,
        /// is swallowed, and HasConnectionSettings is still raised in the finally block.
        /// </summary>
        public void LoadSettings(ConnectionSettings settings)
        {
            if (_loadingSettings) return;
            if (null == settings) return;

            try
            {
                _loadingSettings = true;
                cConnGroup group = _pages[settings.ConnectionType];
                IPageConnectionSettings page = group._page;
                page.TrySetSettings(settings.ToDictionary());
                // Checking the button raises Checked only if it was not already checked, and that
                // switches the shown page to this one; the page was filled first, so the switch
                // shows these values.
                group._button.IsChecked = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                _loadingSettings = false;
                NotifyPropertyChanged("HasConnectionSettings");
            }
        }

        /// <summary>
        /// The old page is unsubscribed before the swap and the new one subscribed after it, so
        /// only the shown page's changes reach OnPagePropertyChanged.
        /// </summary>
        private void OnPageSelected(ConnectionType type)
        {
            if (null != __contentConnectionParameters)
            {
                var notifier = __contentConnectionParameters.Content as INotifyPropertyChanged;
                if (null != notifier) notifier.PropertyChanged -= OnPagePropertyChanged;

                __contentConnectionParameters.Content = _pages[type]._page;

                notifier = __contentConnectionParameters.Content as INotifyPropertyChanged;
                if (null != notifier) notifier.PropertyChanged += OnPagePropertyChanged;

                NotifyPropertyChanged("HasConnectionSettings");
            }
            LoadRecentSettings(type);
        }

        private void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("HasConnectionSettings");
        }

        private void radioConnectionTCP_Checked(object sender, RoutedEventArgs e)
        {
            OnPageSelected(ConnectionType.Ethernet);
        }

        private void radioConnectionSerial_Checked(object sender, RoutedEventArgs e)
        {
            OnPageSelected(ConnectionType.Serial);
        }

        private void radioConnectionPCI_Checked(object sender, RoutedEventArgs e)
        {
            OnPageSelected(ConnectionType.PCI);
        }

        private void radioConnectionUSB_Checked(object sender, RoutedEventArgs e)
        {
            OnPageSelected(ConnectionType.USB);
        }

        private void radioConnectionSimulator_Checked(object sender, RoutedEventArgs e)
        {
            OnPageSelected(ConnectionType.Simulator);
        }

        /// <summary>
        /// Returns null when no page is shown or the page says its values are incomplete;
        /// CreateFrom throws for a dictionary it cannot parse.
        /// </summary>
        public ConnectionSettings GetSettings()
        {
            var page = __contentConnectionParameters.Content as IPageConnectionSettings;
            if (null == page) return null;

            Dictionary<string, string> settings;
            if (false == page.TryGetSettings(out settings)) return null;

            return ConnectionSettings.CreateFrom(settings);
        }

        /// <summary>
        /// The clicked element's DataContext is the history entry. A null entry or an unparsable
        /// path ends in the empty catch, and the event is marked handled either way.
        /// </summary>
        private void OnPredefinedConnection_Click(object sender, RoutedEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            if (null == element) return;

            var entry = element.DataContext as WorkHistoryEntry;
            try
            {
                ConnectionSettings settings = ConnectionSettings.CreateFromString(entry.Path);
                LoadSettings(settings);
            }
            catch (Exception)
            {
            }
            finally
            {
                NotifyPropertyChanged("HasConnectionSettings");
            }
            e.Handled = true;
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Unlike the load handler, this reads DataContext from sender, and it removes the entry
        /// only when the user answers Yes.
        /// </summary>
        private void buttonDeleteRecentEntryClick(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (null == element) return;

            var entry = element.DataContext as WorkHistoryEntry;
            if (null == entry) return;

            if (MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this),
                    string.Format(StringTable.StrDeleteX, entry.ConnectionDescription),
                    StringTable.StrAreYouSureYouWantToDeleteThisEntry,
                    TaskDialogButton.YesNo, TaskDialogResult.Yes) != TaskDialogResult.Yes)
                return;

            WorkHistory.Remove(entry);
        }
    }
}

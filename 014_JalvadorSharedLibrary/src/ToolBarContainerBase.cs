/*
 * Keeps a keyed set of WPF toolbars and reports their layout changes to a position service. Each
 * registered toolbar is wrapped in a private record that watches its Band and BandIndex
 * properties. When either changes, the whole container is passed to the service supplied at
 * registration. Unregistering detaches those watchers before the entry is dropped.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System;

namespace Jalvador.SharedLibrary
{
    public class ToolBarContainerBase : IToolBarContainer
    {
        string _key;
        Dictionary<string, ToolBarData> _toolBars =
            new Dictionary<string, ToolBarData>();

        public ToolBarContainerBase(string key)
        {
            _key = key;
        }

        public void RegisterToolbar(
            string name, ToolBar toolbar, IToolBarPositionService toolBarManager)
        {
            // A name already in use is overwritten by the new entry.
            _toolBars[name] = new ToolBarData(toolbar, this, toolBarManager);
        }

        public void UnregisterToolbar(string name)
        {
            // An unknown name is tolerated: the lookup's KeyNotFoundException is swallowed, and
            // Remove on a missing key does nothing.
            try {
                _toolBars[name].Dispose();
            } catch(KeyNotFoundException) {}
            _toolBars.Remove(name);
        }

        public string Key
        {
            get
            {
                return _key;
            }
        }

        public IEnumerable<string> ToolBarNames
        {
            get
            {
                return _toolBars.Keys;
            }
        }

        /// <summary>
        /// Looking up an unregistered name throws KeyNotFoundException from the dictionary.
        /// </summary>
        public ToolBar this[string toolBarName]
        {
            get
            {
                return _toolBars[toolBarName].Toolbar;
            }
        }

        /// <summary>
        /// Ties one toolbar to its container and position service, and owns the two property
        /// watchers created for it.
        /// </summary>
        class ToolBarData: IDisposable
        {
            public ToolBarData(
                ToolBar toolbar, ToolBarContainerBase container,
                IToolBarPositionService toolBarManager)
            {
                Toolbar = toolbar;
                Container = container;
                ToolBarManager = toolBarManager;
                BandListener = new PropertyChangeNotifier(toolbar, "Band");
                BandIndexListener = new PropertyChangeNotifier(toolbar, "BandIndex");
                BandListener.ValueChanged += OnPropertyChanged;
                BandIndexListener.ValueChanged += OnPropertyChanged;
            }

            public ToolBar Toolbar { get; private set; }

            /// <summary>
            /// Both watchers share this handler, so a change to either Band or BandIndex stores the
            /// position of every toolbar in the container, not just this one.
            /// </summary>
            void OnPropertyChanged(object sender, EventArgs e)
            {
                ToolBarManager.StoreToolBarPosition(Container);
            }

            PropertyChangeNotifier BandListener;
            PropertyChangeNotifier BandIndexListener;
            IToolBarPositionService ToolBarManager;
            ToolBarContainerBase Container;

            /// <summary>
            /// Clearing the fields after unsubscribing means a second Dispose does nothing.
            /// </summary>
            public void Dispose()
            {
                if (BandListener != null) {
                    BandListener.ValueChanged -= OnPropertyChanged;
                    BandListener = null;
                }

                if (BandIndexListener != null) {
                    BandIndexListener.ValueChanged -= OnPropertyChanged;
                    BandIndexListener = null;
                }
            }
        }
    }
}

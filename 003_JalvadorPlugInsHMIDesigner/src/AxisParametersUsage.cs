/*
 * Tracks which axis parameter names the program has used, for parameter selection controls, and
 * keeps each name's last-use time and read-only flag. A single shared instance starts with a fixed
 * set of known parameters. RegisterUsage adds or refreshes entries and evicts the least recently
 * used entry once the count passes the limit. It raises PropertyChanged for "Items" and
 * "EditableItems" so bound controls re-read the two sorted name lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner
{
    // class of singleton type
    // keeps info about axis parameters used in program.
    // lates used parameters are kept in queque of items up to _maxItemsInList items
    public class AxisParametersUsage : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        class Item
        {
            public string _name;
            public bool _readonly;
            public DateTime _lastUsed;
        }
        #region private data
        /// <summary>
        /// Template entries only; the constructor copies them, so later timestamp updates never
        /// touch this array.
        /// </summary>
        static Item[] _initialList = {
		    new Item {
			    _name = "DPOS",
			    _readonly = true
		    },
		    new Item {
			    _name = "MPOS",
			    _readonly = true
		    },
		    new Item {
			    _name = "FE",
			    _readonly = true
		    },
		    new Item {
			    _name = "FE_LIMIT",
			    _readonly = false
		    },
		    new Item {
			    _name = "AXISSTATUS",
			    _readonly = true
		    },
		    new Item {
			    _name = "SPEED",
			    _readonly = false
		    },
		    new Item {
			    _name = "ACCEL",
			    _readonly = false
		    },
		    new Item {
			    _name = "DECEL",
			    _readonly = false
		    },
		    new Item {
			    _name = "REMAIN",
			    _readonly = true
		    },
		    new Item {
			    _name = "SERVO",
			    _readonly = false
		    },
		    new Item {
			    _name = "MTYPE",
			    _readonly = true
		    }
	    };

        static AxisParametersUsage _instance = null;
	    Dictionary<string, Item> _inUse = new Dictionary<string, Item>();
        /// <summary>
        /// With 11 initial entries, four new names fit; the fifth new name makes 16 entries and
        /// triggers one eviction.
        /// </summary>
        const int _maxItemsInList = 15;
        #endregion
        // create a new instance having initial list and return reference to it
	    AxisParametersUsage()
	    {
            DateTime now = DateTime.Now;
            foreach (var item in _initialList)
            {
                // Every initial entry gets the same timestamp, so they tie as the oldest until
                // they are used again.
                _inUse[item._name] = new Item { _name = item._name, _readonly = item._readonly, _lastUsed = now };
            }
	    }
        // save information about parameter being used in program
        // manage a queue of parameters
        // notify subscribers
        public void RegisterUsage(string parameterName, bool rdonly)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException(Localizable.StrParameterNameCannotBeNullOrEmpty, "parameterName");
            }
            // The count is taken before any insert, so a change shows that a new name was added.
            int curInUseCount = _inUse.Count;
            DateTime minDate = DateTime.Now;
            Item pItem;
            if (!_inUse.TryGetValue(parameterName, out pItem))
            {
                pItem = new Item { _name = parameterName, _readonly = rdonly, _lastUsed = minDate };
                _inUse[parameterName] = pItem;
            }
            else
            {
                // The read-only flag is set only on first registration; a later call with a
                // different rdonly value leaves it unchanged.
                pItem._lastUsed = minDate;
            }
            
            // At most one entry is removed per call, which brings the count back to the limit.
            if (_inUse.Count > _maxItemsInList)
            {
                Item toRemove = null;
                foreach (var item in _inUse)
                {
                    // The comparison is strict and minDate starts at the current time. Because of
                    // that, the entry just stamped is never picked, and among entries tied for
                    // oldest the first one met during dictionary enumeration is removed.
                    if (minDate > item.Value._lastUsed)
                    {
                        toRemove = item.Value;
                        minDate = item.Value._lastUsed;
                    }
                }
                if (toRemove != null)
                {
                    _inUse.Remove(toRemove._name);
                    NotifyPropertyChanged("Items");
                    // "EditableItems" is raised only when the removed entry was editable, since
                    // only then does that list change.
                    if (!toRemove._readonly)
                    {
                        NotifyPropertyChanged("EditableItems");
                    }
                }        
            }
            else if (curInUseCount != _inUse.Count)
            {
                NotifyPropertyChanged("Items");
                // A refreshed existing name leaves the count unchanged, so no event is raised even
                // though the order changes.
                if (pItem != null && !pItem._readonly)
                {
                    NotifyPropertyChanged("EditableItems");
                }
            }
        }
        // return singleton instance
	    public static AxisParametersUsage Instance
	    {
		    get {
                {
                    // The instance is created on first access and returned on every later access.
                    if (_instance == null)
                    {
                        _instance = new AxisParametersUsage();
                    } 
                }
			    return _instance;
		    }
	    }
        // get list of parameters used in program
        // for use in a parameter selection control
        public IEnumerable<string> Items
        {
            get
            {
                // The query is deferred, so each enumeration reads the dictionary's current
                // contents, newest first.
                return from p in _inUse orderby p.Value._lastUsed descending select p.Value._name;
            }
        }
        // get list of editable parameters used in program
        // for use in a parameter selection control
        public IEnumerable<string> EditableItems
        {
            get
            {
                // The filter runs after the ordering, so editable names keep the newest-first
                // order.
                return from p in (from v in _inUse orderby v.Value._lastUsed descending select v).Where(p => !p.Value._readonly) select p.Value._name;
            }

        }
    }
}

/*
 * Models one numbered I/O line within a bank, with an optional friendly name, and keeps
 * NameOrIndex in step with that name so bound views can show either the bare index or the name
 * with its index.
 */
using System;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    internal class IOLine : NotifyPropertyChangedBase, IIOLine, INotifyPropertyChanged
    {
        private String _friendlyName;

        public Int32 Index { get; private set; }

        public IOSPACE.Bank Bank { get; private set; }

        public String FriendlyName
        {
            get { return _friendlyName; }
            set
            {
                if (_friendlyName != value)
                {
                    _friendlyName = value;
                    NotifyPropertyChanged("FriendlyName");
                    UpdateNameOrIndex(value);
                }
            }
        }

        public String NameOrIndex { get; private set; }

        public IOLine(Int32 index, IOSPACE.Bank bank)
        {
            // A null bank is rejected here, so Bank is never null after construction.
            if (bank == null)
            {
                throw new ArgumentNullException("bank");
            }

            Index = index;
            Bank = bank;
            UpdateNameOrIndex(null);
        }

        private void UpdateNameOrIndex(String value)
        {
            // Blank names fall back to the index alone. For example, index 5 with name "Pump"
            // gives "Pump (5)", while null, "" or "  " give "5".
            NameOrIndex = String.IsNullOrWhiteSpace(value) ? Index.ToString() : String.Format("{0} ({1})", value, Index);
            NotifyPropertyChanged("NameOrIndex");
        }
    }
}

/*
 * A bindable row for one process slot, holding its number, display name, whether it is in use, and
 * which program uses it. FriendlyName and IsUsed raise change notifications, and only when the new
 * value differs from the old one. ProcessNum and ProgramName are plain auto-properties, so
 * bindings are not told when they change.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class ProgramProcessAffinityItem : NotifyPropertyChangedBase
    {
        public int ProcessNum
        {
            get;
            set;
        }

        private string _friendlyName;
        public string FriendlyName
        {
            get
            {
                return _friendlyName;
            }
            set
            {
                // Assigning an equal string raises no notification. The comparison is by string
                // value.
                if (_friendlyName != value )
                {
                    _friendlyName = value;
                    NotifyPropertyChanged("FriendlyName");
                }
            }
        }

        private bool _isUsed;
        public bool IsUsed
        {
            get
            {
                return _isUsed;
            }
            set
            {
                if (_isUsed != value )
                {
                    _isUsed = value;
                    NotifyPropertyChanged("IsUsed");
                }
            }
        }

        /// <summary>
        /// Setting this raises no notification, so a bound view may show an old value unless
        /// another notification triggers a refresh.
        /// </summary>
        public string ProgramName
        {
            get;
            set;
        }
    }
}

using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.MotionPerfect;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Axis represents an axis object. This class inherits NotifyPropertyChangedBase in order to notify 
    /// whenever a property value is changed, and thus enabling data binding.
    /// This object allows users to assign a name to an axis.
    /// </summary>
    public class Axis : NotifyPropertyChangedBase,
                        IAxis, IPeriodicUpdate
    {
        /// <summary>
        /// Axis index. Note that the index is zero-based.
        /// </summary>
        int _index;

        /// <summary>
        /// Friendly name assigned to the axis.
        /// </summary>
        string _friendlyName;

        /// <summary>
        /// Type of this axis.
        /// </summary>
        int _type;

        /// <summary>
        /// The short description of the axis type, as it's shown to the user.
        /// </summary>
        string _typeName;

        /// <summary>
        /// The slot number of this axis.
        /// </summary>
        int _slot;


        /// <summary>
        /// Returns an axis name with index for display.
        /// </summary>
        public string FriendlyNameWithIndex
        {
            get
            {
                return string.Format(StringTable.MsgNameXIndexY, FriendlyName, Index);
            }
        }

        /// <summary>
        /// Gets/Sets the friendly name assigned to this axis object.
        /// </summary>
        public string FriendlyName
        {
            get
            {
                // An empty or null name always reads back as the default name, so setting "" and
                // setting null look the same to callers.
                return string.IsNullOrEmpty(_friendlyName) ? _defaultName : _friendlyName;
            }
            set
            {
                if (_friendlyName != value)
                {
                    _friendlyName = value;
                    NotifyPropertyChanged("FriendlyName");
                    // FriendlyNameWithIndex is derived from FriendlyName, so both bindings must be
                    // told.
                    NotifyPropertyChanged("FriendlyNameWithIndex");
                }
            }
        }

        /// <summary>
        /// Gets the index assigned to this axis object.
        /// </summary>
        public int Index
        {
            get { return _index; }
        }

        /// <summary>
        /// Gets/Sets the type of this axis object.
        /// </summary>
        public int Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    NotifyPropertyChanged("Type");

                    //NOTE: Updates the description when the axis type is changed.
                    Axes_t.Axis_t _axis = axisDataHelper.GetAxis(_type);
                    _typeName = (_axis != null) ? _axis.ShortDescription
                                                 : _type.ToString();

                    NotifyPropertyChanged("TypeName");
                }
            }
        }

        /// <summary>
        /// Gets the description of the current axis type.
        /// </summary>
        public string TypeName
        {
            get { return _typeName; }
        }

        /// <summary>
        /// Gets/Sets the slot number of this axis.
        /// </summary>
        public int Slot
        {
            get
            {
                return _slot;
            }
            set
            {
                if (_slot != value)
                {
                    _slot = value;
                    NotifyPropertyChanged("Slot");
                }
            }
        }

        //Property is Used to know if the Axis is in a error state
        bool _isInError;
        public bool IsInError
        {
            get { return _isInError; }
            set
            {
                if (_isInError != value)
                {
                    _isInError = value;
                    NotifyPropertyChanged("IsInError");
                }
            }
        }

        /// <summary>
        /// Default axis friendly name.
        /// </summary>
        readonly string _defaultName = StringTable.StrAxis;
        readonly UpdateLockHelper _lockHelper = new UpdateLockHelper ();


        #region" Constructors "
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index">Axis index (zero-based).</param>
        public Axis(int index)
        {
            _index = index;
            // Seeding -1 makes the assignment of 0 below differ from the current value, so the
            // setter runs and fills _typeName; assigning 0 to the field directly would leave
            // TypeName null.
            _type = -1;
            Type = 0;
            _slot = -1;
            _friendlyName = null;
        }

        /// <summary>
        /// Copy constructor; IsInError is not copied and starts false, and no change notifications
        /// are raised.
        /// </summary>
        public Axis(Axis axis)
        {
            _index = axis._index;
            _type = axis._type;
            _slot = axis._slot;
            _friendlyName = axis._friendlyName;
            _typeName = axis._typeName;
        }
        #endregion



        #region" Persistency "
        /// <summary>
        /// This value indicates whether this axis object should be stored or not.
        /// </summary>
        public bool ToBeStored
        {
            get
            {
                // Only a real, non-default name is worth persisting; an axis explicitly named the
                // same as the default is treated as unnamed.
                return (!string.IsNullOrEmpty(_friendlyName)) && (_friendlyName != _defaultName);
            }
        }
        #endregion

        #region" Convinience Methods "

        #region "Implementation of the IPeriodicUpdate"
        public IDisposable GetUpdateLock()
        {
            return _lockHelper.GetLock();
        }

        public bool IsLockedForUpdate
        {
            get { return _lockHelper.IsLocked; }
        }

        /// <summary>
        /// Axis has no controller state to refresh, so periodic updates do nothing here.
        /// </summary>
        public void SyncUpdate(bool fullUpdate, CommunicationsLibrary.ICommunicationsContext context)
        {

        }
        #endregion
        #endregion
    }
}

using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using Jalvador.HMIComponents.Properties;
using static Jalvador.TGDLib.TGDData;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Represents a list of action to be done for a certain event. 
    /// </summary>
    public class EventActionList : ControlValidationBase
    {
        private ObservableCollection<EventActionBase> _actions = new ObservableCollection<EventActionBase>();

        /// <summary>
        /// gets a collection of EvenActionBase that is run by this event
        /// </summary>
        public ObservableCollection<EventActionBase> Actions
        {
            get { return _actions; }
        }

        /// <summary>
        /// gets the event host that owns this event
        /// </summary>
        public Editor.ContentHost.EventHost Owner
        {
            get { return _owner; }
        }

        Editor.ContentHost.EventHost _owner;

        public EventActionList(Editor.ContentHost.EventHost owner)
        {
            _owner = owner;
        }

        protected override void ValidateCore(IBindingAndEventActionValidator validator)
        {
            base.ValidateCore(validator);

            // The member is valid only on a valid control whose event the validator knows. The &&
            // skips the lookup for an invalid control.
            HasValidUIMember = HasValidUIControl && validator.HasControlEvent(UIControl, UIMember);
            
            // Every action is validated here, so IsValid below reads current results.
            foreach (EventActionBase action in Actions)
            {
                action.ValidateAgainst(validator);
            }
        }

        public override bool IsValid
        {
            get
            {
                if(!base.IsValid) { return false; }

                // An event without actions counts as invalid.
                if (Actions.Count == 0) { return false; }

                return Actions.All(a => a.IsValid);
            }
        }
        /// <summary>
        /// Creates a deep copy of this EventActionList
        /// </summary>
        public EventActionList Clone()
        {
            // MemberwiseClone shares the Owner and the base fields with the original. Only the
            // action list is replaced by clones, so edits to the copy leave the original's actions
            // alone.
            EventActionList a = MemberwiseClone() as EventActionList;
            a._actions = new ObservableCollection<EventActionBase>();
            foreach (EventActionBase action in _actions)
            {
                a._actions.Add(action.Clone());
            }
            return a;
        }
    }
}

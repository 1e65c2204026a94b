/*
 * Base class for event actions, able to parse TGD action text into concrete action objects through
 * a fixed registry of factories. Each factory uses reflection to bind to a static
 * CreateFromTGDAction method on its type. FromTGDActionOfType tries the factories in registry
 * order and keeps the first result that is not null, or consults only the factory of the requested
 * concrete type. Subclasses supply TGDString and UIString, and every other property notification
 * also raises changes for both strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.HMIComponents.Properties;
using Jalvador.TGDLib;
using System.ComponentModel;

// this file contains class definitions for the event action system.
// the abstract base class is EventActionBase, from which all event actions
// should inherit.
namespace Jalvador.HMIComponents
{
    // base class for all event action classes
    public abstract class EventActionBase : ValidationBase
    {
        /// <summary>
        /// Parses a TGD event action into an EventActionBase object.
        /// </summary>
        public static EventActionBase FromTGDAction(string action)
        {
            return FromTGDActionOfType<EventActionBase>(action);
        }


        public static ActionType FromTGDActionOfType<ActionType>(string action)
            where ActionType : EventActionBase
        {
            ActionType result = default(ActionType);

            // A null filter accepts any registered type. A concrete type matches only a factory
            // registered for exactly that type, so an unregistered subclass finds no factory and
            // ends in the exception below.
            Type filter = (typeof(ActionType) == typeof(EventActionBase)) ? null : typeof(ActionType);

            foreach (Factory factory in _eventActionTypes)
            {
                if (filter == null || factory.ResultType == filter)
                {
                    result = (factory.FromTGDAction(action)) as ActionType;
                    if (result != null)
                        break;
                    // For a filtered request, the one matching factory decides. If it returns
                    // null, the caller gets null instead of the unknown-syntax exception that an
                    // unfiltered parse would throw.
                    if (filter != null)
                        return null;
                }
            }

            if (result == null)
            {
                throw new ApplicationException(Localizable.StrUnknownActionSyntax + action);
            }
            return result;
        }

        private class Factory
        {
            public Type ResultType { get; private set; }
            internal delegate EventActionBase CreateFromString(string str);

            internal readonly CreateFromString FromTGDAction;

            internal Factory(Type t)
            {
                ResultType = t;
                // Binds to a static method named CreateFromTGDAction that takes a string. This
                // overload throws if no such method can be bound, so a registered type without it
                // makes the static registry fail during type initialisation.
                FromTGDAction = Delegate.CreateDelegate(typeof(CreateFromString), t, "CreateFromTGDAction") as CreateFromString;
                System.Diagnostics.Debug.Assert(FromTGDAction != null);
            }
        }
        /// <summary>
        /// For unfiltered parsing the order matters, because the first factory whose parser accepts
        /// the text wins.
        /// </summary>
        private static Factory[] _eventActionTypes = new Factory []
        {
            new Factory(typeof(EventActionGotoPage)),
            new Factory(typeof(EventActionSetVariable)),
            new Factory(typeof(EventActionIncDec)),
            new Factory(typeof(EventActionCopyValue)),
            new Factory(typeof(EventActionToggleValue)),
            new Factory(typeof(EventActionExecCommand)),
            new Factory(typeof(EventActionOpenKeyPad)),
       };

        /// <summary>
        /// converts this event action to a string that can be written into a TGD file
        /// </summary>
        public abstract string TGDString
        {
            get;
        }

        public abstract string UIString
        {
            get;
        }

        public virtual EventActionBase Clone()
        {
            // MemberwiseClone copies fields shallowly, so fields of reference type are shared
            // between the original and the copy.
            return MemberwiseClone() as EventActionBase;
        }

        protected override void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);
            // Both strings are raised in addition to the changed property. For example, a change
            // to another property raises that property, then TGDString and UIString, while raising
            // TGDString itself raises only TGDString.
            if (propertyName != "TGDString" && propertyName != "UIString")
            {
                base.NotifyPropertyChanged("TGDString");
                base.NotifyPropertyChanged("UIString");
            }
        }

        public virtual IEnumerable<MCSourceBase> MCSourceRefs
        {
            // The base action references no sources; subclasses override this property to list
            // theirs.
            get { return Enumerable.Empty<MCSourceBase>(); }
        }
    }
}

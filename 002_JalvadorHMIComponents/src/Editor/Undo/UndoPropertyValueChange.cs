/*
 * Undoes and redoes a single property edit on a hosted control by writing the stored old or new
 * value back through a PropertyDescriptor. The base class receives the editor, the host name and a
 * display name built from the property name, and it hands a ControlHost to UndoCore and RedoCore.
 */
using System.ComponentModel;
using Jalvador.HMIComponents.Editor;
using Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents.Editor.Undo
{
    class UndoPropertyValueChange : UndoControlChangeBase
    {
        PropertyDescriptor _property;
        object _oldValue;
        object _newValue;

        public UndoPropertyValueChange(HMIEditorControl editor, string hostName, PropertyDescriptor property, object oldValue, object newValue) : base(editor, hostName,
            string.Format(Localizable.StrChanged_0_, property.Name))
        {
            _property = property;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        protected override void UndoCore(ControlHost host)
        {
            // The value is written to the hosted content, not to the ControlHost wrapper around
            // it.
            _property.SetValue(host.Content, _oldValue);
        }

        protected override void RedoCore(ControlHost host)
        {
            _property.SetValue(host.Content, _newValue);
        }
    }
}

/*
 * Records the creation of a control in the editor so that it can be taken back and replayed. The
 * constructor stores the host and content names, a component descriptor and the host's position
 * among the editor's children. Undo looks the host up by name, then removes and disposes it. Redo
 * builds a new host from the descriptor, restores the names, applies the descriptor values and
 * inserts the host at the stored position. Because Undo searches by name rather than by reference,
 * it can also find a host that an earlier Redo recreated.
 */
using System;
using Jalvador.HMIComponents.Editor;
using static Jalvador.TGDLib.TGDData;
using Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents.Editor.Undo
{
    class UndoCreateControl : IUndoAction
    {
        HMIEditorControl _context;
        int _zOrder;
        ComponentDescriptor _descriptor;
        string _hostName;
        string _controlName;


        public UndoCreateControl(ControlHost host, HMIEditorControl editor)
        {
            _context = editor;
            _hostName = host.Name;
            _controlName = host.Content.Name;
            _descriptor = host.CreateDescriptor();

            // Redo rebuilds the control only from this descriptor, so a host that cannot produce
            // one is rejected here rather than leaving an action that could never be redone.
            if (_descriptor == null)
            {
                throw new ApplicationException(Localizable.StrCannotCreateComponentDescriptorFor + host.Content);
            }

            // With false, GetChildIndex returns -1 instead of throwing when the host is not a
            // child, and the fallback then places a redone control at the end of the z-order.
            _zOrder = editor.Controls.GetChildIndex(host, false);
            if (_zOrder < 0)
            {   // not found error
                _zOrder = editor.Controls.Count;
            }
            _name = Localizable.StrCreated + host.Content.GetType().Name;
        }

        #region IUndoAction Members

        public virtual void Undo()
        {
            ControlHost _createdHost = _context.FindHostByName(_hostName);
            if (_createdHost != null)
            {
                _context.Controls.Remove(_createdHost);
                _createdHost.Dispose();
            }
        }

        public virtual void Redo()
        {
            ControlHost host = _context.CreateControlHost(_descriptor);

            // The stored host name is reused only while no other host holds it; otherwise the new
            // host keeps the name that CreateControlHost gave it.
            if (_context.FindHostByName(_hostName) == null)
            {
                host.Name = _hostName;
            }

            if (host != null && host.Content != null)
            {
                _context.ApplyDescriptorValues(_descriptor, host, _context.Environment);
                host.Content.Name = _controlName;

                _context.AddControlHost(host, _zOrder);
            }
        }

        #endregion

        protected string _name;
        public virtual string Name
        {
            get { return _name; }
        }
    }
}

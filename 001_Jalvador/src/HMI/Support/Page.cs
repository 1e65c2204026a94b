/*
 * A Control, hidden at first, that stands for one named page under a PageManager and holds
 * property values queued for later. AddStoredPropValue records values per target control.
 * PreviewSelected pushes them onto their targets when the page comes up, and routes values aimed
 * at the manager's popup keyboard through the keyboard's ApplyDefaults instead. PreviewDeSelected
 * reapplies the keyboard restore setters before the page goes away. While painting, the page can
 * overlay its name and the version, or a red border, depending on the manager's modes.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using Jalvador.HMI.Controls;

namespace Jalvador.HMI.Support
{
    internal class Page : Control
    {
        private PageManager _manager;

        public Page(string pageName, PageManager manager)
        {
            Visible = false;
            Name = Text = pageName;
            _manager = manager;
        }

        public PageManager Manager
        {
            get { return _manager; }
        }

        /// <summary>
        /// store a value for a prop on a main form that will be presented in the Keyboard
        /// </summary>
        /// <param name="target">the original target (will be replaced by the keyboard)</param>
        /// <param name="pi">the property to target</param>
        /// <param name="value">value to set the prop to.</param>
        public void AddStoredPropValue(Control target, PropertyInfo pi, object value)
        {
            // _lastPropValueCall caches the storage for the previous target, so a run of calls for
            // one control skips the list search. A different target triggers a lookup and, if none
            // is found, a new entry, which keeps one PropStorage per control.
            if (_lastPropValueCall == null || _lastPropValueCall.Target != target)
            {
                _lastPropValueCall = null;
                if (_storedPropertyValues == null)
                {
                    _storedPropertyValues = new List<PropStorage>();
                }
                foreach (PropStorage ps in _storedPropertyValues)
                {
                    if (ps.Target == target)
                    {
                        _lastPropValueCall = ps;
                        break;
                    }
                }
                if (_lastPropValueCall == null)
                {
                    _lastPropValueCall = new PropStorage(target);
                    _storedPropertyValues.Add(_lastPropValueCall);
                }                
            }
            _lastPropValueCall.Add(pi, value);

        }

        /// <summary>
        /// maintain a record of the properties we have stored for this page
        /// </summary>
        private class PropStorage
        {
            public Control Target;
            List<PropSetter> _props = new List<PropSetter>();


            public PropStorage(Control c)
            {
                Target = c;
            }

            public void Add(PropertyInfo pi, object value)
            {
                // Matching is by PropertyInfo, so storing the same property twice overwrites the
                // earlier value and keeps its original place in the apply order.
                PropSetter existingPS = _props.Find(p => p.PropInfo == pi);
                if (existingPS == null)
                {
                    _props.Add(new PropSetter(pi, value));
                }
                else
                {
                    existingPS.Value = value;
                }
            }

            // now actually apply the stored values to the target controls
            public void ApplyValues()
            {
                // Values are applied in the order their properties were first stored.
                foreach(PropSetter ps in _props )
                {
                    ps.ApplyTo( Target );
                }
            }

            public IEnumerable<PropSetter> Setters { get { return _props; } }
        }

        private List<PropStorage> _storedPropertyValues;
        private PropStorage _lastPropValueCall;

        /// <summary>
        /// Page is up and all elements are visible apply any stored properties
        /// </summary>
        public virtual void PreviewSelected()
        {
            TVBVirtKeyBoard kbd = _manager.PopupKeyboard;
            bool ApliedDefaultSetters = false;

            if (_storedPropertyValues != null)
            {
                foreach (PropStorage ps in _storedPropertyValues)
                {
                    // Values stored for the popup keyboard are not set directly; the keyboard
                    // receives them through ApplyDefaults.
                    if (ps.Target != kbd)
                    {
                        ps.ApplyValues();
                    }
                    else
                    {
                        // The restore list is passed only while it is still empty; otherwise null
                        // goes in its place.
                        kbd.ApplyDefaults(ps.Setters, (_kbdRestoreProps.Count == 0 ? _kbdRestoreProps : null));
                        ApliedDefaultSetters = true;
                    }

                }
            }

            // With no stored keyboard values, the keyboard still gets ApplyDefaults, with null
            // setters and a null restore list.
            if (!ApliedDefaultSetters)
            {
                kbd.ApplyDefaults(null, null);
            }
        }

        List<PropSetter> _kbdRestoreProps = new List<PropSetter>();

        /// <summary>
        /// Page be fore we hide eerything. restore Keyboard state
        /// </summary>
        public virtual void PreviewDeSelected()
        {
            TVBVirtKeyBoard kbd = _manager.PopupKeyboard;
            if (_kbdRestoreProps != null)
            {
                // Each restore setter is applied to the keyboard in list order.
                foreach (PropSetter ps in _kbdRestoreProps)
                {
                    ps.ApplyTo(kbd);                    
                }
            }
        }

        public virtual void OnDeSelecetd()
        {
            
        }

        /// <summary>
        /// One brush lives as long as the page, and its colour is reset on each paint instead of a
        /// new brush being made each time.
        /// </summary>
        private SolidBrush _brush = new SolidBrush(SystemColors.ControlDark);
        
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            // Info mode 1 draws the page name at the top left and the executable version 76 pixels
            // in from the right edge. The colour is computed from BackColor by
            // Utilities.GetDestinguishableColor.
            if (_manager.DisplayInfoMode == 1)
            {
                Rectangle r = ClientRectangle;
                _brush.Color = Utilities.GetDestinguishableColor(0.5f, 0.4f, BackColor);
                e.Graphics.DrawString(Name, Font, _brush, r.Left, r.Top);
                e.Graphics.DrawString(Constants.ExeVersion, Font, _brush, r.Right - 76, r.Top);
            }
            if (_manager.BetaMode)
            {
                // Beta mode outlines the whole client area with a 4-pixel red pen, which is
                // disposed after drawing.
                using (Pen pen = new Pen(Color.Red,4))
                {
                    e.Graphics.DrawRectangle(pen, ClientRectangle);
                }
            }

        }
    }
}

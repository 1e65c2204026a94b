/*
 * Tracks which text-input control is current and tells listeners when it changes. Four ready-made
 * handlers are exposed as public fields for callers to attach to focus events. Focus on a text
 * control makes it current. Focus on a keypad makes the keypad's bound control current. Focus on
 * any other control clears the current one. On each change, the old control's "LostFocus" tag
 * handlers and the global lost event run, then the global got event and the new control's
 * "GotFocus" tag handlers run.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Jalvador.HMI.Controls;

namespace Jalvador.HMI.Support
{
    public class TVBFocusManager
    {
        /// <summary>
        /// The current text-input control, or null when none is current.
        /// </summary>
        private Control m_FocusedTextBox;

        public event EventHandler GlobalTextInputComponentFocusGot;
        public event EventHandler GlobalTextInputComponentFocusLost;

        /// <summary>
        /// Public delegate fields rather than events, so callers can attach these prebuilt handlers
        /// to other controls' focus events.
        /// </summary>
        public EventHandler TextControlsFocusGot;
        public EventHandler AllControlsFocusGot;
        public EventHandler AllControlsFocusLost;
        public EventHandler VKPadControlsFocusGot;


        public TVBFocusManager()
        {
            Clear();
            TextControlsFocusGot = new EventHandler(TextControlsFocusGotCallback);
            AllControlsFocusGot = new EventHandler(AllControlsFocusGotCallback);
            VKPadControlsFocusGot = new EventHandler(VKPadControlsFocusGotCallback);
            AllControlsFocusLost = new EventHandler(AllControlsFocusLostCallback);
        }

        public void Clear()
        {
            m_FocusedTextBox = null;
        }

        private void TextControlsFocusGotCallback(object sender, EventArgs e)
        {
            setFocusedTextBox((Control)sender);
        }

        private void VKPadControlsFocusGotCallback(object sender, EventArgs e)
        {
            // A keypad taking focus keeps its bound control current; a keypad with no bound
            // control leaves the current control unchanged.
            Control myControl = ((TVBVKPad)sender).InputControl;
            if (myControl!=null)
            {
                setFocusedTextBox(((TVBVKPad)sender).InputControl);
            }
        }
        
        private void AllControlsFocusGotCallback(object sender, EventArgs e)
        {
            setFocusedTextBox(null);
        }

        private void AllControlsFocusLostCallback(object sender, EventArgs e)
        {
        }

        private void setFocusedTextBox(Control z_TextInputControl)
        {
            List<EventHandler> FocusHandlers = null;
            
            // Refocusing the same control raises nothing. A change from null to null skips both
            // notification blocks below and only logs.
            if  (m_FocusedTextBox !=null && m_FocusedTextBox ==z_TextInputControl )
            {
                return; // Do not interfere
            }
            
            if (m_FocusedTextBox!=null)
            {
                // Per-control handlers are read from the control's Tag under "LostFocus" and run
                // before the global lost event.
                FocusHandlers = Utilities.GetTagProperty<List<EventHandler>>(m_FocusedTextBox, "LostFocus");
                if (FocusHandlers!=null)
                {
                    foreach (EventHandler handler in FocusHandlers)
                    {
                        handler(m_FocusedTextBox, EventArgs.Empty);
                    }
                }
                GlobalTextInputComponentFocusLost(m_FocusedTextBox, EventArgs.Empty);
            }

            // Call New Handler
            m_FocusedTextBox = z_TextInputControl;
            JalvadorLogger.WriteLine("Text input control set to " + (m_FocusedTextBox == null ? "null" : m_FocusedTextBox.Name));

            if (m_FocusedTextBox!=null)
            {
                // For the new control, the global event runs before the control's own "GotFocus"
                // handlers, the reverse of the lost-focus order.
                GlobalTextInputComponentFocusGot(m_FocusedTextBox, EventArgs.Empty);
                FocusHandlers = Utilities.GetTagProperty<List<EventHandler>>(m_FocusedTextBox, "GotFocus");
                if (FocusHandlers != null)
                {
                    foreach (EventHandler handler in FocusHandlers)
                    {
                        handler(m_FocusedTextBox, EventArgs.Empty);
                    }
                }
            }

            if (m_FocusedTextBox == null)
            {
                JalvadorLogger.WriteLine("Set inputcontrol null");
                return;
            }
            JalvadorLogger.WriteLine("Setting inputcontrol to  " + m_FocusedTextBox.Name);
        }
    }
}

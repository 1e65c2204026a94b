/*
 * An on-screen keypad control that draws its keys through the inherited Renderer and routes key
 * presses either to a bound input control or to whichever control currently has focus. Keyboard
 * layouts come from a Layouts.xml file in the client executable's folder. They are loaded into one
 * static LayoutSet shared by all instances and reloaded when the configured locale filter changes,
 * with that LayoutSet object also serving as the lock. Gap, border, colour, font and style setters
 * write into local arrays or the renderer's defaults, then repaint (gap and border changes
 * recalculate the layout first) and raise a matching change event. The style and input-control
 * setters both reload a layout, taking the locale from the bound control when it provides one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jalvador.HMI.Support;
using Jalvador.HMI.Controls.Rendering;

namespace Jalvador.HMI.Controls
{
    public class TVBVKPad : KeypadBase, IChannelWriteNumber, IDesigner
    {
        /// <summary>
        /// Shared by every instance. It is filled by the static constructor and refilled by the
        /// instance constructor whenever the locale filter has changed since the last load.
        /// </summary>
        public static readonly LayoutSet LayoutResource = new LayoutSet();
        /// <summary>
        /// The filter string used for the most recent load, compared against the current
        /// configuration so that a changed locale filter triggers a reload.
        /// </summary>
        private static string _lastLayoutFilter = null;

        static TVBVKPad()
        {
            LoadLayouts();
        }

        /// <summary>
        /// Sentinel meaning that no style has been assigned yet; DesignerMode checks for it before
        /// picking a default style.
        /// </summary>
        const TVBVKStyle VoidKbdStyle = (TVBVKStyle)(-1);

        private static void LoadLayouts()
        {
            lock (LayoutResource)
            {
                // The filter is a semicolon-separated list, so "en;de" reaches LoadFrom as { "en",
                // "de" }; a null or empty filter is passed as null.
                string currfilter = GetLayoutFilter();

                LayoutResource.LoadFrom(
                    System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(
                    typeof(Jalvador.HMIClient.Program).Assembly.ManifestModule.FullyQualifiedName),
                    @"Layouts.xml"),
                    string.IsNullOrEmpty(currfilter) ? null : currfilter.Split(new char[] { ';' }));

                // Recorded only after LoadFrom returns, so if loading throws, the old value stays
                // and the next constructor tries to load again.
                _lastLayoutFilter = currfilter;
            }
        }

        private static string GetLayoutFilter()
        {
            // Returns null while Program.config is null, so layouts can be loaded before the
            // configuration exists.
            return Jalvador.HMIClient.Program.config == null ? null :
                Jalvador.HMIClient.Program.config.GetLocaleFilter();
        }

        public TVBVKPad()
            : base()
        {
            // Same lock object as LoadLayouts, and Monitor locks are reentrant, so the nested lock
            // is fine. Doing the compare and the reload under one lock stops two constructors from
            // both reloading for the same change.
            lock (LayoutResource)
            {
                if (_lastLayoutFilter != GetLayoutFilter())
                    LoadLayouts();
            }

            this.Name = "TVBVKPad1";
            this._channel = -1;
            this._clearKeyDeletesAll = false;

            // Passes the same _btnGaps array instance that HGap and VGap later modify in place.
            Renderer.OverwriteBtnGap = _btnGaps;
            SetLayouts(LayoutResource);

        }

        /// <summary>
        /// Order is [0] and [2] for VBorder and [1] and [3] for HBorder; each border setter writes
        /// both of its slots.
        /// </summary>
        int[] _margin = new int[] { 8, 8, 8, 8 };
        /// <summary>
        /// [0] is the horizontal gap (HGap) and [1] the vertical gap (VGap); GetKeypadArea and
        /// CalculateSizeFromButtonSize inset by these values.
        /// </summary>
        int[] _btnGaps = new int[] { 6, 8 };
        TVBVKStyle _keyboardStyle = VoidKbdStyle;
        int _channel;
        bool _clearKeyDeletesAll;
        bool _enableStreamedInput;

        protected override void OnResize(EventArgs e)
        {
            // Layout is recalculated before base.OnResize raises the Resize event, so Resize
            // handlers already see the new key positions.
            DoLayout(false);
            base.OnResize(e);
        }

        protected void _Refresh(bool invalidateLayout)
        {
            if (invalidateLayout)
                InvalidateLayout();

            this.Invalidate();
        }

        private void InvalidateLayout()
        {
            // Reading Handle makes WinForms create the window handle if it does not exist yet,
            // before the forced layout runs.
            IntPtr hCtl = Handle; // I want to force a recalculation
            DoLayout(true);
        }

        protected virtual void DoLayout(bool forced)
        {
            Renderer.RecalcLayout(this.GetKeypadArea(), forced);
        }

        /// <summary>
        /// Each side is inset by the gap only when the current layout defines a Margin. Example: a
        /// 300x200 client area with HGap 6 and VGap 8 gives (6, 8, 288, 184).
        /// </summary>
        protected override Rectangle GetKeypadArea()
        {
            Rectangle rc = ClientRectangle;
            if (_layout != null && _layout.Margin != null)
            {
                rc.X += HGap;
                rc.Y += VGap;
                rc.Width -= HGap * 2;
                rc.Height -= VGap * 2;
            }

            return rc;
        }


        /// <summary>
        /// Depth-first search over nested child controls that returns the first focused descendant,
        /// or null if none is focused.
        /// </summary>
        protected Control FindFocusedControl(Control control)
        {
            foreach (Control ctl in control.Controls)
            {
                if (ctl.Focused)
                    return ctl;
                if (ctl.Controls.Count > 0)
                {
                    Control foundctl = FindFocusedControl(ctl);
                    if (foundctl != null)
                        return foundctl;
                }
            }
            return null;
        }


        protected override bool InputCommand(string cmd)
        {
            return InputCommand(cmd, InputControl);
        }

        protected bool InputCommand(string cmd, Control inputControl)
        {
            // Only commands starting with "{" and longer than two characters are checked for the
            // language switch; everything else goes straight to the base handler.
            if (cmd.Length > 2 && cmd[0] == '{')
            {
                if (cmd.StartsWith("{LANG}", StringComparison.OrdinalIgnoreCase))
                {
                    // Moves to the next layout in another language, keeping the layout's own name
                    // and locale pairing.
                    LayoutDef newLayout = FindNextLanguageLayout(_layout);
                    if (newLayout != null)
                    {
                        LoadLayout(newLayout.Name, newLayout.Locale);
                    }
                    // Returns true even when there is no next language layout, so "{LANG}" is
                    // never forwarded as keystrokes.
                    return true;
                }
            }

            // A command handled by the base keypad logic stops here and is not also sent as a key.
            bool rv = base.InputCommand(cmd);
            if (rv) return rv;

            if (inputControl != null)
            {
                KeyDisdpatcher.SendKey(cmd, inputControl);
            }
            else
            {
                // With no bound control, the key goes to whatever control has focus anywhere in
                // the top-level window.
                Control ctlActive = FindFocusedControl(TopLevelControl);
                if (ctlActive != null)
                {
                    KeyDisdpatcher.SendKey(cmd, ctlActive);
                }
            }
            //fake rv
            return false;
        }

        internal override void LoadLayoutDef(LayoutDef layout)
        {
            base.LoadLayoutDef(layout);
        }

        /// <summary>
        /// Adds twice each gap, matching the insets in GetKeypadArea. Example: a 280x180 renderer
        /// size with gaps 6 and 8 becomes 292x196. Returns 0x0 when the renderer has no content.
        /// </summary>
        public override Size CalculateSizeFromButtonSize(int buttonWidth, int buttonHeight)
        {
            if (Renderer.HasContent)
            {
                Size rv = Renderer.CalculateSizeFromButtonSize(buttonWidth, buttonHeight);
                rv.Width += HGap * 2;
                rv.Height += VGap * 2;
                return rv;
            }
            return new Size(0, 0);
        }

        bool _designerMode;
        public bool DesignerMode
        {
            get { return _designerMode; }
            set
            {
                _designerMode = value;
                // Designer mode turns off smooth layout transitions. If no style has been set yet,
                // it assigns INT_NUMPAD so the designer has keys to show.
                this.EnableSmoothLayoutTransition = !_designerMode;
                if (_keyboardStyle == VoidKbdStyle)
                    KeyboardStyle = TVBVKStyle.INT_NUMPAD;
            }
        }

        public virtual int VGap
        {
            get { return _btnGaps[1]; }
            // Refreshes and raises the event only when the value actually changes; the refresh
            // also recalculates the layout, because the key area depends on the gap.
            set
            {
                if (_btnGaps[1] != value)
                {
                    _btnGaps[1] = value;
                    OnVGapChanged(value);
                }
            }
        }
        protected virtual void OnVGapChanged(int value) { _Refresh(true); EventHandler e = VGapChanged; if (e != null) e(this, EventArgs.Empty); }
        public event EventHandler VGapChanged;

        public virtual int HGap
        {
            get { return _btnGaps[0]; }
            set
            {
                if (_btnGaps[0] != value)
                {
                    _btnGaps[0] = value;
                    OnHGapChanged(value);
                }
            }
        }
        protected virtual void OnHGapChanged(int value) { _Refresh(true); EventHandler e = HGapChanged; if (e != null) e(this, EventArgs.Empty); }
        public event EventHandler HGapChanged;

        /// <summary>
        /// The getter reads only _margin[1], while the setter writes both the left/right slots [1]
        /// and [3].
        /// </summary>
        public virtual int HBorder
        {
            get { return _margin[1]; }
            set
            {
                if (_margin[1] != value)
                {
                    _margin[1] = _margin[3] = value;
                    OnHBorderChanged(value);
                }
            }
        }
        protected virtual void OnHBorderChanged(int value) { _Refresh(true); EventHandler e = HBorderChanged; if (e != null) e(this, EventArgs.Empty); }
        public event EventHandler HBorderChanged;

        /// <summary>
        /// The getter reads only _margin[0], while the setter writes both slots [0] and [2].
        /// </summary>
        public virtual int VBorder
        {
            get { return _margin[0]; }
            set
            {
                if (_margin[0] != value)
                {
                    _margin[0] = _margin[2] = value;
                    OnVBorderChanged(value);
                }
            }
        }
        protected virtual void OnVBorderChanged(int value) { _Refresh(true); EventHandler e = VBorderChanged; if (e != null) e(this, EventArgs.Empty); }
        public event EventHandler VBorderChanged;


        public virtual Color ButtonForeColor
        {
            get { return Renderer.DefaultRenderParams.Btn.BrushText.Color; }
            // Rebuilds the whole colour scheme, keeping the current face colour, so derived
            // disabled and special-button colours follow the new text colour.
            set
            {
                if (Renderer.DefaultRenderParams.Btn.BrushText.Color != value)
                {
                    SetBtnColorScheme(Renderer.DefaultRenderParams.Btn.BrushFace.Color, value);
                    OnButtonForeColorChanged(value);
                }
            }
        }

        internal void SetBrushBtnTextScheme(Color newColor)
        {
            switch (Renderer.DefaultRenderParams.Btn.RenderingStyle.Value)
            {
                case RenderingStyle.Flat:
                    break;
                case RenderingStyle.Classic3D:
                    break;
            }
            return;
        }

        protected virtual void OnButtonForeColorChanged(Color value) { _Refresh(false); EventHandler e = ButtonForeColorChanged; if (e != null) e(this, EventArgs.Empty); }
        public event EventHandler ButtonForeColorChanged;

        public virtual Color ButtonBackColor
        {
            get { return Renderer.DefaultRenderParams.Btn.BrushFace.Color; }
            // Rebuilds the whole colour scheme, keeping the current text colour; only a repaint
            // follows, with no layout recalculation.
            set
            {
                if (Renderer.DefaultRenderParams.Btn.BrushFace.Color != value)
                {
                    SetBtnColorScheme(value, Renderer.DefaultRenderParams.Btn.BrushText.Color);
                    OnButtonBackColorChanged(value);
                }
            }
        }
        protected virtual void OnButtonBackColorChanged(Color value) { _Refresh(false); EventHandler e = ButtonBackColorChanged; if (e != null) e(this, EventArgs.Empty); }

        /// <summary>
        /// Sets the plain button (Btn) colours and derives the CBtn and SBtn face colours from the
        /// face colour using different GetDestinguishableColor factors. In Flat style (also the
        /// default branch), disabled text takes the face colour and disabled faces get a derived
        /// shade. In Classic3D, each disabled (_d) brush copies its normal colour.
        /// </summary>
        internal void SetBtnColorScheme(Color faceColor, Color textColor)
        {
            switch (Renderer.DefaultRenderParams.Btn.RenderingStyle.Value)
            {
                case RenderingStyle.Flat:
                default:
                    Renderer.DefaultRenderParams.Btn.BrushFace.Color = faceColor;
                    Renderer.DefaultRenderParams.Btn.BrushFace_d.Color = Utilities.GetDestinguishableColor(0.6f, 0.6f, faceColor);
                    Renderer.DefaultRenderParams.Btn.BrushText.Color = textColor;
                    Renderer.DefaultRenderParams.Btn.BrushText_d.Color = Renderer.DefaultRenderParams.Btn.BrushFace.Color;

                    Renderer.DefaultRenderParams.CBtn.BrushFace.Color = Utilities.GetDestinguishableColor(0.2f, 0.6f, Renderer.DefaultRenderParams.Btn.BrushFace.Color);
                    Renderer.DefaultRenderParams.CBtn.BrushFace_d.Color = Renderer.DefaultRenderParams.Btn.BrushFace_d.Color;
                    Renderer.DefaultRenderParams.CBtn.BrushText.Color = textColor;
                    Renderer.DefaultRenderParams.CBtn.BrushText_d.Color = Renderer.DefaultRenderParams.Btn.BrushFace.Color;

                    Renderer.DefaultRenderParams.SBtn.BrushFace.Color = Utilities.GetDestinguishableColor(0.5f, 0.6f, Renderer.DefaultRenderParams.Btn.BrushFace.Color);
                    Renderer.DefaultRenderParams.SBtn.BrushFace_d.Color = Utilities.GetDestinguishableColor(0.6f, 0.6f, Renderer.DefaultRenderParams.Btn.BrushFace.Color);
                    Renderer.DefaultRenderParams.SBtn.BrushText.Color = textColor;
                    Renderer.DefaultRenderParams.SBtn.BrushText_d.Color = Renderer.DefaultRenderParams.Btn.BrushFace.Color;
                    break;

                case RenderingStyle.Classic3D:
                    Renderer.DefaultRenderParams.Btn.BrushFace.Color = faceColor;
                    Renderer.DefaultRenderParams.Btn.BrushFace_d.Color = Renderer.DefaultRenderParams.Btn.BrushFace.Color; ;
                    Renderer.DefaultRenderParams.Btn.BrushText.Color = textColor;
                    Renderer.DefaultRenderParams.Btn.BrushText_d.Color = Renderer.DefaultRenderParams.Btn.BrushText.Color;

                    Renderer.DefaultRenderParams.CBtn.BrushFace.Color = Utilities.GetDestinguishableColor(0.2f, 0.6f, Renderer.DefaultRenderParams.Btn.BrushFace.Color);
                    Renderer.DefaultRenderParams.CBtn.BrushFace_d.Color = Renderer.DefaultRenderParams.CBtn.BrushFace.Color;
                    Renderer.DefaultRenderParams.CBtn.BrushText.Color = Renderer.DefaultRenderParams.Btn.BrushText.Color;
                    Renderer.DefaultRenderParams.CBtn.BrushText_d.Color = Renderer.DefaultRenderParams.CBtn.BrushText.Color;

                    Renderer.DefaultRenderParams.SBtn.BrushFace.Color = Utilities.GetDestinguishableColor(0.5f, 0.6f, Renderer.DefaultRenderParams.Btn.BrushFace.Color);
                    Renderer.DefaultRenderParams.SBtn.BrushFace_d.Color = Renderer.DefaultRenderParams.SBtn.BrushFace.Color;
                    Renderer.DefaultRenderParams.SBtn.BrushText.Color = Renderer.DefaultRenderParams.Btn.BrushText.Color;
                    Renderer.DefaultRenderParams.SBtn.BrushText_d.Color = Renderer.DefaultRenderParams.SBtn.BrushText.Color;
                    break;
            }
            return;
        }

        public event EventHandler ButtonBackColorChanged;

        public override Font Font
        {
            get { return base.Font; }
            set
            {
                // The font is also pushed into the renderer's default font so key labels use it;
                // this only repaints and does not recalculate the layout.
                base.Font = value;
                Renderer.DefaultFont = value;
                _Refresh(false);
            }
        }

        /// <summary>
        /// Auxilary component bound to the keyboard
        /// </summary>
        public virtual Control InputControl
        {
            get { return _inputControl; }
            // After binding, the current layout is reloaded under its locale-free name with the
            // new control's preferred locale, so the keys follow the bound control's language
            // before InputControlChanged fires.
            set
            {
                _inputControl = value;
                LoadLayout(LayoutDef.NameWithoutLocale(LayoutName), this.TargetKeyboardLocale);
                OnInputControlChanged();
            }
        }
        protected virtual void OnInputControlChanged()
        {
            EventHandler e = InputControlChanged;
            if (e != null) e(this, EventArgs.Empty);
        }
        public event EventHandler InputControlChanged;


        /// <summary>
        /// The input control this keypad reacts (if bound)
        /// </summary>
        Control _inputControl;

        public virtual TVBVKStyle KeyboardStyle
        {
            get { return _keyboardStyle; }
            set
            {
                // The enum member's name is used as the layout resource name. The layout is
                // reloaded even when the value is unchanged, but KeyboardStyleChanged fires only
                // on an actual change.
                string resName = value.ToString();
                LoadLayout(resName, TargetKeyboardLocale);
                if (_keyboardStyle != value)
                {
                    _keyboardStyle = value;
                    EventHandler evt = KeyboardStyleChanged;
                    if (evt != null)
                        evt(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler KeyboardStyleChanged;

        public virtual int WriteChannel
        {
            get { return _channel; }
            // Raises WriteChannelChanged on every assignment, even when the value is the same; the
            // constructor default is -1.
            set
            {
                _channel = value;
                EventHandler evt = WriteChannelChanged;
                if (evt != null)
                    evt(this, EventArgs.Empty);
            }
        }
        public event EventHandler WriteChannelChanged;

        public virtual bool ClearKeyDeletesAll
        {
            get
            {
                return _clearKeyDeletesAll;
            }
            set
            {
                _clearKeyDeletesAll = value;
                EventHandler evt = ClearKeyDeletesAllChanged;
                if (evt != null)
                    evt(this, EventArgs.Empty);
            }
        }
        public event EventHandler ClearKeyDeletesAllChanged;

        public virtual bool EnableStreamedInput
        {
            get
            {
                return _enableStreamedInput;
            }
            set
            {
                _enableStreamedInput = value;
                EventHandler evt = EnableStreamedInputChanged;
                if (evt != null)
                    evt(this, EventArgs.Empty);
            }
        }
        public event EventHandler EnableStreamedInputChanged;

        public virtual RenderingStyle ButtonRenderingStyle
        {
            get { return Renderer.DefaultRenderParams.Btn.RenderingStyle.Value; }
            // The colour scheme is reapplied after a style change because Flat and Classic3D
            // derive their disabled colours differently.
            set
            {
                if (Renderer.DefaultRenderParams.Btn.RenderingStyle.Value != value)
                {
                    Renderer.DefaultRenderParams.Btn.RenderingStyle.Value = value;
                    SetBtnColorScheme(Renderer.DefaultRenderParams.Btn.BrushFace.Color, Renderer.DefaultRenderParams.Btn.BrushText.Color);
                    OnButtonRenderingStyleChanged(value);
                }
            }
        }
        protected virtual void OnButtonRenderingStyleChanged(RenderingStyle value)
        {
            _Refresh(false);
            if (ButtonRenderingStyleChanged != null)
                ButtonRenderingStyleChanged(this, EventArgs.Empty);
        }
        public event EventHandler ButtonRenderingStyleChanged;


        public int ButtonCornerRadius
        {
            get { return Renderer.DefaultRenderParams.Btn.RoundingRadius.Value; }
            set
            {
                if (Renderer.DefaultRenderParams.Btn.RoundingRadius.Value != value)
                {
                    Renderer.DefaultRenderParams.Btn.RoundingRadius.Value = value;
                    OnButtonCornerRadiusChanged(value);
                }
            }
        }
        public event EventHandler ButtonCornerRadiusChanged;
        protected virtual void OnButtonCornerRadiusChanged(int value)
        { _Refresh(false); if (ButtonCornerRadiusChanged != null) ButtonCornerRadiusChanged(this, EventArgs.Empty); }


        public bool ButtonDisplayAltText
        {
            get { return Renderer.DisplatAltText; }
            set
            {
                if (Renderer.DisplatAltText != value)
                {
                    Renderer.DisplatAltText = value;
                    OnButtonDisplayAltTextChanged();
                }
            }
        }
        public event EventHandler ButtonDisplayAltTextChanged;
        protected virtual void OnButtonDisplayAltTextChanged()
        { _Refresh(false); if (ButtonDisplayAltTextChanged != null) ButtonDisplayAltTextChanged(this, EventArgs.Empty); }


        #region support legacy layouts

        /// <summary>
        /// Uses the bound control's PreferredLocale when the control implements ILocaleProvider and
        /// that value is non-empty; otherwise it uses the layout set's default locale.
        /// </summary>
        protected virtual string TargetKeyboardLocale
        {
            get
            {
                ILocaleProvider loc = this.InputControl as ILocaleProvider;
                if (loc != null && !string.IsNullOrEmpty(loc.PreferredLocale))
                    return loc.PreferredLocale;
                else
                    return LayoutResource.DefaultLocale;
            }
        }

        #endregion
    }
}

/*
 * Turns a layout definition into clickable on-screen keys, paints them, and converts key presses
 * into built-in layout actions or CommandStream events. The nested KeyRenderer holds one Key per
 * key definition of the current layout. It places each key inside the keypad area, finds keys by
 * point and draws them through ButtonRenderer. Mouse down and move press a key through
 * TryPressKey. Mouse up, or the hold timer, goes to KeyReleased, which runs the key's Cmd or
 * HoldCmd entries: text goes to InputCommand and a row opens a KeyExtenderPopup. Layouts are
 * looked up in a LayoutSet by name and locale and applied by LoadLayoutDef, but the renderer only
 * exists from OnHandleCreated on. A layout switch can be smoothed by capturing a bitmap on the
 * next background paint and drawing it once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Jalvador.HMI.Controls.Rendering;
using Jalvador.HMI.Support;
using System.IO;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// <para>
    /// The foundation class of KeypadXX.
    /// </para>
    /// <para>
    /// KeypadBase renders the layout definition (<see cref="LayoutDef"/>),
    /// and process commands from keys.
    /// </para>
    /// </summary>
    public class KeypadBase : Control
    {
        #region Class Key

        /// <summary>
        /// Holds the state of one key on screen: its rectangle in control coordinates (set by
        /// RecalcLayout), its definition, pressed flag, row index, resolved render parameters, and
        /// indices into the renderer's font array.
        /// </summary>
        internal class Key
        {
            public Rectangle DrawRect;
            public KeyDef Def;
            public bool IsPressed;
            public int Row;
            public RenderParameters RenderParams;
            public int FontIndex;
            public int AltFontIndex;

            internal Key(KeyDef def, int row, FontStore fonts, RenderParameters rp)
            {
                Def = def;
                Row = row;
                // AddFont returns the slot of the font in the store, and that slot indexes the
                // renderer's _fonts array when the key is drawn.
                FontIndex = fonts.AddFont(rp.Font);
                AltFontIndex = fonts.AddFont(rp.AltFont);
                // The FontStore is built with the owner font first and the scaled alt-text font
                // second. An alt index of 0 would draw the alt text in the full-size main font, so
                // it is moved to slot 1, the scaled one.
                if (AltFontIndex == 0) AltFontIndex = 1;
                RenderParams = rp;
            }
        }

        #endregion

        #region Private static field

        /// <summary>
        /// Shared by every keypad instance, because HoldKeyTriggerDelay is static; 0 means holding
        /// a key never fires HoldCmd.
        /// </summary>
        private static int s_holdKeyTriggerDelay = 500; // ms

        #endregion

        #region Hidden field

        /// <summary>
        /// Decimal separator inserted by {DS}.
        /// It's public static so you can modify it in your PreBuildEvent.
        /// </summary>
        public static string DecimalSeparator = ".";

        #endregion

        #region Constructor

        /// <summary>
        /// Class constructor.
        /// </summary>
        public KeypadBase() : this(null) {}

        /// <summary>
        /// A null dictionary is allowed; KeyRenderer substitutes an empty
        /// DefaultRenderParamDictionary. Smooth layout transition starts enabled, smooth button
        /// state starts disabled.
        /// </summary>
        internal KeypadBase(DefaultRenderParamDictionary defaultRenderParams)
        {
            _defaultRenderParams = defaultRenderParams;

            // Routes the focus-gained and focus-lost window messages of this control to
            // WndProcCallback.
            WndProcHook.HookWndProc(this, WndProcCallback, WM_SETFOCUS);
            WndProcHook.HookWndProc(this, WndProcCallback, WM_KILLFOCUS);

            EnableSmoothLayoutTransition = true;
        }

        private int WndProcCallback(IntPtr hwnd, UInt32 msg, UInt32 wParam, int lParam, ref bool handled)
        {
            // Marks only the two focus messages as handled and returns 0 for them; any other
            // message reaching here is reported unhandled.
            handled = msg == WM_SETFOCUS || msg == WM_KILLFOCUS;
            return 0;
        }

        #endregion

        #region IDispose

        /// <summary>
        /// Only the hold timer is released here. Setting it to null makes a later StartHoldKeyTimer
        /// build a fresh one instead of touching a disposed timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_holdKeyTimer != null)
                {
                    _holdKeyTimer.Dispose();
                    _holdKeyTimer = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private field

        private const int WM_SETFOCUS = 0x0007;
        private const int WM_KILLFOCUS = 0x0008;

        private KeyRenderer _renderer;
        internal DefaultRenderParamDictionary _defaultRenderParams;

        internal LayoutDef _layout;
        private LayoutSet _layouts;

        /// <summary>
        /// Bitmap captured right after a layout load. OnPaint draws it at most once and then
        /// disposes it.
        /// </summary>
        private GdiBitmap _bmpPrePainted;
        /// <summary>
        /// Set by LoadLayoutDef when new keys were laid out, and cleared by the next
        /// OnPaintBackground, which captures the rendering instead of erasing.
        /// </summary>
        private bool _nextPaintCached = false;

        /// <summary>
        /// Created lazily by StartHoldKeyTimer; its interval is read from HoldKeyTriggerDelay only
        /// at creation.
        /// </summary>
        private Timer _holdKeyTimer;
        /// <summary>
        /// The key currently shown pressed, or null; KeyReleased and LoadLayoutDef reset it.
        /// </summary>
        private Key _lastKeyDown;
        /// <summary>
        /// Cleared by KeyReleased so that after a hold command fires, dragging with the button
        /// still down presses nothing until the next mouse down or up.
        /// </summary>
        private bool _pressKeyOnMouseMove = true;
        /// <summary>
        /// Layout names saved by {PUSHLOAD} and restored last-in first-out by {POPLOAD}.
        /// </summary>
        private Stack<string> _stackHistory = new Stack<string>();
        /// <summary>
        /// Non-null while a key extender popup is open; IsPopupDisplayed then blocks the keypad's
        /// own mouse handling.
        /// </summary>
        private KeyExtenderPopup _popup;

        #endregion

        #region Protected rendering/input properties

        internal KeyRenderer Renderer { get { return _renderer; } }

        #endregion

        #region OnPaint

        /// <summary>
        /// Let keyboard to render itself.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The captured bitmap is drawn only when it matches the control size or exactly covers
            // the clip. In both cases it is disposed, so it serves a single paint, and a
            // successful draw skips normal key painting.
            if (_bmpPrePainted != null)
            {
                bool succ = _bmpPrePainted.MatchSize(Size) || e.ClipRectangle.Equals(_bmpPrePainted.Bounds);
                if (succ) _bmpPrePainted.DrawTo(e.Graphics);
                if (_bmpPrePainted != null)
                {
                    _bmpPrePainted.Dispose();
                    _bmpPrePainted = null;
                }
                if (succ) return;
            }

            // Off-screen path used when smooth button state is on. An empty clip would produce a
            // zero-size bitmap, so it falls through to direct painting.
            if (_bmpSfcProvider != null && !e.ClipRectangle.IsEmpty)
            {
                GdiBitmap cache = _bmpSfcProvider.GetBitmap(e.ClipRectangle.Width, e.ClipRectangle.Height);
                try
                {
                    using (Graphics bmpGr = cache.GetGraphics())
                    {
                        // The empty clip rectangle makes DoPaint draw every key without the
                        // intersection test; keys that lie outside the small bitmap are simply cut
                        // off.
                        PaintEventArgs pe = new PaintEventArgs(bmpGr, new Rectangle());
                        base.OnPaintBackground(pe);
                        // Shifts drawing by the negative clip origin so the clip's top-left lands
                        // at the bitmap origin. With a clip at (90,30), a key at (100,40) is drawn
                        // at (10,10).
                        _renderer.DoPaint(pe, -e.ClipRectangle.Location.X, -e.ClipRectangle.Location.Y);
                    } // now bmpGr gets disposed.
                    // Copies the finished bitmap back at the clip position in one operation; the
                    // finally block returns the bitmap to the pool even if painting throws.
                    cache.DrawTo(e.Graphics, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.Width, e.ClipRectangle.Height);
                }
                finally { _bmpSfcProvider.ReturnBitmap(cache); }
            }
            else 
                _renderer.DoPaint(e, 0, 0);
            
            base.OnPaint(e);
        }

        /// <summary>
        /// Paint background.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // Right after a layout load the background erase is replaced by a capture of the new
            // keys. The old pixels stay until OnPaint draws the whole captured image in one step;
            // clearing the flag limits this to one paint.
            if (_nextPaintCached && EnableSmoothLayoutTransition)
            {
                CacheRendering(pevent);
                _nextPaintCached = false;
                return;
            }

            // With smooth button state, OnPaint already paints the background into its off-screen
            // bitmap, so erasing here only happens for an empty clip. Without it the background is
            // always erased.
            bool smoothState = EnableSmoothButtonStateTransition ?
                pevent.ClipRectangle.IsEmpty : true;

            if (smoothState)
            {
                base.OnPaintBackground(pevent);

                // give some hint when there is no content.
                if (!Renderer.HasContent)
                {
                    // Picks a text colour that stands apart from BackColor, so the hint stays
                    // readable on any background.
                    using (SolidBrush brush = new SolidBrush(Utilities.GetDestinguishableColor(0.5f, 0.4f, BackColor)))
                    using (Font f = new Font(Font.Name, 8f, FontStyle.Italic))
                        pevent.Graphics.DrawString("No layout loaded", f, brush, ClientRectangle);
                }
            }
        }

        #endregion

        #region Renderring and input handling

        /// <summary>
        /// Render a single key (and only this key).
        /// </summary>
        private void RenderSingleKey(Key k)
        {
            // Only marks the key's rectangle invalid; the actual drawing happens in the later
            // OnPaint, which then redraws just that region.
            Invalidate(k.DrawRect);
        }

        /// <summary>
        /// Start timer.
        /// The timer will trigger a key which has HoldCmd assigned.
        /// </summary>
        private void StartHoldKeyTimer()
        {
            // A delay of 0 disables hold commands, and no timer is created at all.
            if (HoldKeyTriggerDelay <= 0) return;
            if (_holdKeyTimer == null)
            {
                _holdKeyTimer = new Timer();
                _holdKeyTimer.Tick += OnHoldKeyTimer;
                _holdKeyTimer.Interval = HoldKeyTriggerDelay;
            }
            else _holdKeyTimer.Enabled = false;

            // Turning an existing timer off and on again restarts its countdown, so each newly
            // pressed key gets the full delay.
            _holdKeyTimer.Enabled = true;
        }

        private void StopHoldKeyTimer()
        {
            if (_holdKeyTimer != null)
                _holdKeyTimer.Enabled = false;
        }

        private void OnHoldKeyTimer(object sender, EventArgs e)
        {
            // Reads the live cursor position, so KeyReleased runs HoldCmd only if the pointer is
            // still over the key that was pressed.
            Point pt = PointToClient(Control.MousePosition);
            // Stops the timer first so the hold command fires once per press rather than on every
            // tick.
            StopHoldKeyTimer();
            KeyReleased(pt.X, pt.Y, true);
        }

        /// <summary>
        /// OnMouseDown
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // While a popup is open it owns mouse capture, and the keypad ignores its own mouse
            // events.
            if (e.Button == MouseButtons.Left && !IsPopupDisplayed)
            {
                _pressKeyOnMouseMove = true;
                TryPressKey(e.X, e.Y);
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// OnMouseMove (while the button is down.)
        /// Try press key if the previous key is not the same key.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Lets a finger or pointer slide across keys: each newly entered key becomes the
            // pressed one. The key it leaves is released without running its command.
            if (e.Button == MouseButtons.Left && _pressKeyOnMouseMove && !IsPopupDisplayed)
            {
                TryPressKey(e.X, e.Y);
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// OnMouseUp
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Releasing after a hold command already fired finds _lastKeyDown null, so nothing
            // runs twice.
            if (e.Button == MouseButtons.Left && !IsPopupDisplayed)
            {
                KeyReleased(e.X, e.Y, false);
            }

            // Re-arms slide pressing for the next gesture, undoing the flag cleared by
            // KeyReleased.
            _pressKeyOnMouseMove = true;

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Press a key (if it's not already pressed.)
        /// </summary>
        /// <param name="x">x of mouse position.</param>
        /// <param name="y">y of mouse position.</param>
        public void TryPressKey(int x, int y)
        {
            // Only keys with a Cmd can be found, so spacers and gaps between keys press nothing.
            Key k = _renderer.FindKeyByPos(x, y);
            if (k != null)
            {
                // Acts only when the point is over a different key, or over a key not shown
                // pressed. Moving within the same key changes nothing and does not restart the
                // hold timer.
                if (_lastKeyDown == null || k != _lastKeyDown || !_lastKeyDown.IsPressed)
                {
                    StopHoldKeyTimer();
                    k.IsPressed = true;

                    RenderSingleKey(k);

                    // Keys without HoldCmd leave the timer stopped, so only a normal release
                    // triggers them.
                    if (k.Def.HoldCmd != null)
                        StartHoldKeyTimer();

                    // The previously pressed key is only unpressed and redrawn; its commands are
                    // not run.
                    if (_lastKeyDown != null)
                    {
                        _lastKeyDown.IsPressed = false;
                        RenderSingleKey(_lastKeyDown);
                    }
                    _lastKeyDown = k;
                }
            }
        }

        /// <summary>
        /// Invoked when a key is released.
        /// </summary>
        /// <param name="x">x of mouse position.</param>
        /// <param name="y">y of mouse position.</param>
        /// <param name="byTimer">True if it's invoked by hold-timer.</param>
        private void KeyReleased(int x, int y, bool byTimer)
        {
            // Commands run only when the release point is over the same key that was pressed.
            // Releasing elsewhere cancels the press, but the key is still unpressed and redrawn.
            Key k = _lastKeyDown;
            if (k != null)
            {
                Key k2 = _renderer.FindKeyByPos(x, y);
                if (k == k2)
                {
                    // A timer-driven release runs HoldCmd in place of Cmd; both are arrays, and
                    // their entries run in order.
                    if (byTimer)
                    {
                        if (k.Def.HoldCmd != null)
                            for (int i = 0; i < k.Def.HoldCmd.Length; i++)
                                InputKeyCmd(k, k.Def.HoldCmd[i]);
                    }
                    else 
                    {
                        if (k.Def.Cmd != null)
                            for (int i = 0; i < k.Def.Cmd.Length; i++)
                                InputKeyCmd(k, k.Def.Cmd[i]);
                    }
                }

                k.IsPressed = false;
                _lastKeyDown = null;

                RenderSingleKey(k);
            }

            // After any release, further mouse moves with the button down do not press keys until
            // OnMouseDown or OnMouseUp sets the flag again.
            _pressKeyOnMouseMove = false;
        }

        /// <summary>
        /// A string entry is treated as a command and a LayoutDef.Row opens a popup of extra keys;
        /// entries of any other type are ignored.
        /// </summary>
        private void InputKeyCmd(Key k, object cmd)
        {
            if (cmd is string)
                InputCommand((string)cmd);
            else if (cmd is LayoutDef.Row)
                OpenKeyExtender(k, cmd as LayoutDef.Row);
        }

        internal void OpenKeyExtender(Key k, LayoutDef.Row row)
        {
            // The popup shows the given row using the keypad's current gaps and the current
            // layout's render parameters.
            _popup = new KeyExtenderPopup(this, k, row, Renderer.BtnHGap, Renderer.BtnVGap, _layout.RenderParams);

            // If the popup window could not be created it is disposed at once and _popup stays
            // null, so mouse input on the keypad keeps working.
            if (_popup.IsWindowCreated)
            {
                _popup.Closed += OnKeyExtenderClosed;
                _popup.Content.CommandStream += OnCommandFromExtender;

                _popup.Show();
                // Capturing the mouse on the popup content sends the rest of the drag and the
                // release there rather than to the keypad.
                _popup.Content.Capture = true;
            }
            else
            {
                _popup.Dispose();
                _popup = null;
            }
        }

        /// <summary>
        /// Commands picked in the popup go through InputCommand, so built-in commands like {LOAD}
        /// work there as on normal keys.
        /// </summary>
        private void OnCommandFromExtender(object sender, string cmd)
        {
            InputCommand(cmd);
        }

        private void OnKeyExtenderClosed(object sender, EventArgs dummy)
        {
            // Disposing and clearing _popup makes IsPopupDisplayed false again and re-enables the
            // keypad's mouse handling.
            _popup.Closed -= OnKeyExtenderClosed;
            _popup.Dispose();
            _popup = null;
        }

        protected bool IsPopupDisplayed { get { return _popup != null; } }
        #endregion
        #region Event handling

        /// <summary>
        /// Gets or set the delay (in ms) of holding down the key 
        /// which the KeypadXX are waiting for before sends the cmd specified by <see cref="KeyDef.HoldCmd"/>.
        /// </summary>
        /// <remarks>
        /// Setting this property less or equal to 0 will disable holding keys.
        /// </remarks>
        public static int HoldKeyTriggerDelay
        {
            // Static, so the value applies to every keypad instance.
            get { return s_holdKeyTriggerDelay; }
            set
            {
                // Negative values are stored as 0, which StartHoldKeyTimer treats as disabled; 250
                // stays 250 ms.
                if (value <= 0) s_holdKeyTriggerDelay = 0;
                else s_holdKeyTriggerDelay = value;
            }
        }

        /// <summary>
        /// Command stream is generated by KeypadBase.
        /// </summary>
        /// <remarks>
        /// You can modify the LayoutDef to add your own command,
        /// and catch them in this event.
        /// </remarks>
        public event CommandStreamHandler CommandStream;

        #endregion

        #region Input command

        /// <summary>
        /// Names of the built-in brace commands, plus helpers for parsing their text.
        /// </summary>
        internal static class StrCmd
        {
            public const string Load = "{LOAD}";
            public const string PopLoad = "{POPLOAD}";
            public const string PushLoad = "{PUSHLOAD}";

            public const string Esc = "{ESC}";
            public const string Left = "{LEFT}";
            public const string Right = "{RIGHT}";
            public const string Enter = "{ENTER}";
            public const string BackSpace = "{BS}";
            public const string Clear = "{CLEAR}";
            public const string Language = "{LANG}";
            public const string DecimalSeparator = "{DS}";
            public const string Space = "{SPC}";
           
            /// <summary>
            /// Returns the length of a leading brace token including the closing brace, or 0 when
            /// the text is empty, does not start with '{' or has no '}'. For "{ESC}" the '}' is at
            /// index 4, so it returns 5.
            /// </summary>
            public static int GetSpecialCommand(string cmd)
            {
                if (String.IsNullOrEmpty(cmd)) return 0;
                int i = 0;
                if (cmd[i] == '{')
                {
                    while (i < cmd.Length && cmd[i] != '}') i++;
                    if (i < cmd.Length) return i + 1;
                }
                return 0;
            }

            /// <summary>
            /// Skips whitespace from startPos, then returns the run of non-whitespace characters
            /// and sets nextPos just past it. For "{LOAD} abc" from 6 it skips the space, returns
            /// "abc" and sets nextPos to 10. If only whitespace remains it returns null with
            /// nextPos -1.
            /// </summary>
            public static String NextParam(string cmd, int startPos, out int nextPos)
            {
                int i = startPos;
                bool needSkipSpace = true;
                while (i < cmd.Length)
                {
                    if (needSkipSpace)
                    {
                        // While skipping, startPos advances with i, so the returned substring
                        // begins at the first non-space character.
                        if (Char.IsWhiteSpace(cmd[i]))
                            startPos = ++i;
                        else needSkipSpace = false;
                    }
                    else
                    {
                        if (Char.IsWhiteSpace(cmd[i]))
                            break;
                        i++;
                    }
                }

                if (i > startPos)
                {
                    nextPos = i;
                    return cmd.Substring(startPos, i - startPos);
                }
                else
                {
                    nextPos = -1;
                    return null;
                }
            }
        }
        /// <summary>
        /// Input a command.
        /// </summary>
        /// <remarks>Command could be self-defined key command or built-in special command"
        /// Internal special commands:
        ///     {LOAD layout-name}  ; load keyboard from the layout. Empty layout name is to close the current layout.
        /// </remarks>
        /// <param name="cmd"></param>
        /// <returns></returns>
        protected virtual bool InputCommand(string cmd)
        {
            // Only text longer than two characters that starts with '{' is checked for built-ins;
            // the prefix tests ignore case. A handled built-in returns true and is not raised on
            // CommandStream.
            if (cmd.Length > 2 && cmd[0] == '{')
            {
                int pos;
                if (cmd.StartsWith(StrCmd.Load, StringComparison.OrdinalIgnoreCase))
                {
                    // The layout name follows the {LOAD} token, for example "{LOAD} abc" loads
                    // layout "abc"; it is loaded with no preferred locale.
                    string name = StrCmd.NextParam(cmd, StrCmd.Load.Length, out pos);
                    if (String.IsNullOrEmpty(name))
                    {
                        JalvadorLogger.WriteLine("Empty layout name");
                        return true;
                    }
                    LoadLayout(name, null);
                    return true;
                }
                else if (cmd.StartsWith(StrCmd.PopLoad, StringComparison.OrdinalIgnoreCase))
                {
                    // An empty history makes {POPLOAD} do nothing.
                    if (_stackHistory.Count > 0) LoadLayout(_stackHistory.Pop(), null);
                    return true;
                }
                else if (cmd.StartsWith(StrCmd.PushLoad, StringComparison.OrdinalIgnoreCase))
                {
                    // Only records the current layout name and loads nothing. For example, a key
                    // whose Cmd lists {PUSHLOAD} then {LOAD} abc can be paired with a key on "abc"
                    // whose Cmd is {POPLOAD} to return.
                    if (_layout != null) _stackHistory.Push(_layout.Name);
                    return true;
                }
                else if (cmd.StartsWith(StrCmd.DecimalSeparator, StringComparison.OrdinalIgnoreCase))
                {
                    // Feeds the separator text back in. With the default "." it is not a built-in,
                    // so it reaches CommandStream as ".".
                    InputCommand(DecimalSeparator);
                    return true;
                }
                else if (cmd.StartsWith(StrCmd.Space, StringComparison.OrdinalIgnoreCase))
                {
                    // Sends a literal space through the same path, so subscribers receive " ".
                    InputCommand(s_singleSpace);
                    return true;
                }
            }

            // Everything else reaches subscribers unchanged, including the other brace commands
            // such as {ESC}, {ENTER} and {BS}, and returns false.
            CommandStreamHandler c = CommandStream;
            if (c != null) c(this, cmd);

            // ignore special command
            return false;
        }

        private const string s_singleSpace = " ";
        #endregion

        #region Layout and Layout Loading process

        /// <summary>
        /// Get the drawable area.
        /// </summary>
        protected virtual Rectangle GetKeypadArea()
        {
            // Margin is read as left, top, right, bottom. A 300x200 client with margin {5,10,5,10}
            // gives the area (5,10,290,180).
            Rectangle rect = ClientRectangle;
            if (_layout != null && _layout.Margin != null)
            {
                rect.X += _layout.Margin[0];
                rect.Y += _layout.Margin[1];
                rect.Width -= _layout.Margin[0] + _layout.Margin[2];
                rect.Height -= _layout.Margin[1] + _layout.Margin[3];
            }
            return rect;
        }

        #region Layout loading related methods and properties

        /// <summary>
        /// Returns the first layout in set order whose name equals name, ignoring case, or null.
        /// </summary>
        private LayoutDef GetLayoutByName(string name)
        {
            if (_layouts != null)
            {
                foreach (LayoutDef l in _layouts.Layouts)
                    if (String.Compare(l.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        return l;
            }
            return null;
        }

        private LayoutDef GetLayoutByName(string name, string prefferedLocale)
        {
            if (_layouts == null) return null;

            // When a locale can be read from the name and it resolves to a culture, only an exact
            // name match counts.
            string inputLocale = LayoutDef.LocaleFromName(name);
            if (inputLocale != null)
            {
                if (LayoutDef.CultureFromName(inputLocale) != null)
                    return GetLayoutByName(name); // full name to locale path found

                int nameLen = name.Length;
                foreach (LayoutDef l in _layouts.Layouts)
                {
                    // Otherwise accepts a layout whose name starts with name and either ends there
                    // or continues with '-'. For name "abc-de", "abc-de" and "abc-de-fg" match but
                    // "abc-def" does not.
                    if (String.Compare(l.Name, 0, name, 0, nameLen, true) == 0)
                    {
                        if (nameLen == l.Name.Length || l.Name[nameLen] == '-')
                            return l;
                    }
                }
                return null;
            }
            else if (!string.IsNullOrEmpty(prefferedLocale))
            {
                // Do a extra round searching to find a non-specific version
                LayoutDef bestNonSpecific = null;

                // With no locale in the name, every layout whose name begins with name is checked.
                // The first one whose locale equals prefferedLocale wins.
                int nameLen = name.Length;
                foreach (LayoutDef l in _layouts.Layouts)
                {
                    if (String.Compare(l.Name, 0, name, 0, nameLen, true) == 0)
                    {
                        // A layout named exactly name is remembered as the fallback; if several
                        // exist, the last in set order is kept.
                        if (l.Name.Length == nameLen)
                        {
                            bestNonSpecific = l; // this is a non-specific version
                            continue;
                        }

                        if (String.Compare(LayoutDef.LocaleFromName(l.Name), prefferedLocale, 
                            StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return l;
                        }
                    }
                }

                // May be null when neither a locale match nor an exact-name layout exists.
                return bestNonSpecific;
            }
            
            // No locale in the name and no preferred locale: plain case-insensitive exact lookup.
            return GetLayoutByName(name);
        }

        #endregion

        #region Public layout loading method and properties
        /// <summary>
        /// Load layout.
        /// </summary>
        /// <param name="name">
        /// Layout name. If locale is not specifed,
        /// the one of current layout will be used. If the locale version is not found,
        /// the non-locale version will be tried. Pass null or empty string
        /// to close current keypad.
        /// </param>
        /// <param name="prefferedLocale">The locale string (like "zh-cn") of the layout. Pass null to use the current layout locale.</param>
        /// <returns>
        /// True if the specified layout successfully loaded. 
        /// False if the specified layout doesn't exist in current layout set,
        /// the current layout set is not defined or see Remarks.
        /// </returns>
        /// <remarks>
        /// If a null or empty layout name is passed, the current keypad window will be closed.
        /// </remarks>
        public bool LoadLayout(string name, string prefferedLocale)
        {
            // Without a layout set nothing can be loaded or closed, and the result is false.
            LayoutSet set = _layouts;
            // Locks the set object so lookup and loading do not overlap with other code locking
            // the same set.
            if (set != null) lock (set)
                {
                    // Only null unloads; LoadLayoutDef(null) clears the keys and the keypad then
                    // shows the "No layout loaded" hint.
                    if (name == null) // to close keypad.
                    {
                        LoadLayoutDef(null);
                        return true;
                    }
                    else
                    {
                        LayoutDef l = GetLayoutByName(name, prefferedLocale); //look for a matched layout with name is above the case stuff.
                        if (l != null)
                        {
                            // Asking for the layout that is already loaded returns true without
                            // rebuilding keys or repainting.
                            if (l != _layout) LoadLayoutDef(l); //find a new one.
                            return true;
                        }
                    }
                }
            // Reached when there is no set or no layout matched.
            return false;
        }

        /// <summary>
        /// Get the name of the layout.
        /// </summary>
        public string LayoutName
        {
            get
            {
                if (_layout == null) return null;
                return _layout.Name;
            }
        }

        /// <summary>
        /// When the set changes, the current layout is unloaded through the old set. If there was
        /// no previous set, LoadLayout returns false and nothing is unloaded.
        /// </summary>
        internal void SetLayouts(LayoutSet layouts)
        {
            if (_layouts != layouts) 
                LoadLayout(null, null);
            _layouts = layouts;
        }

        /// <summary>
        /// Gets the layout set.
        /// </summary>
        public LayoutSet LayoutSet { get { return _layouts; } }
        #endregion

        #region Layout loaded event
        /// <summary>
        /// Raised when a new layout is loaded.
        /// </summary>
        public event EventHandler LayoutLoaded;
        #endregion
        #region From layout def to key to draw
        /// <summary>
        /// Load a layout from the current loaded layout set.
        /// </summary>
        /// <param name="layout">The layout to be loaded.</param>
        internal virtual void LoadLayoutDef(LayoutDef layout)
        {
            // Drops the pressed key so a pending release or hold timer cannot run a key from the
            // previous layout.
            _lastKeyDown = null;

            // Before OnHandleCreated there is no renderer, so no keys are built and _layout is not
            // changed here.
            if (_renderer != null)
            {
                RenderParamDictionary masterParams = _layouts != null ? _layouts.RenderParams : null;
                _renderer.InitContent(layout, masterParams);
                _layout = layout;

                // An empty layout (null) leaves HasContent false, so no positions are computed and
                // no capture is scheduled.
                if (_renderer.HasContent)
                {
                    Rectangle layoutRect = GetKeypadArea();
                    _renderer.RecalcLayout(layoutRect, false);

                    // Asks the next OnPaintBackground to capture the new keys into a bitmap for a
                    // smooth switch.
                    _nextPaintCached = true;
                }
            }
                
            // Raised even when no renderer exists yet, followed by a full invalidation.
            if (LayoutLoaded != null) LayoutLoaded(this, EventArgs.Empty);

            Invalidate();
        }

        /// <summary>
        /// Calculate keypad width/height if specific button size is given.
        /// </summary>
        public virtual Size CalculateSizeFromButtonSize(int buttonWidth, int buttonHeight)
        {
            // Returns 0x0 when no layout is loaded; otherwise the renderer's size plus the
            // left+right and top+bottom margins.
            if (Renderer.HasContent)
            {
                Size layoutSize = Renderer.CalculateSizeFromButtonSize(buttonWidth, buttonHeight);
                if (_layout != null && _layout.Margin != null)
                {
                    layoutSize.Width += _layout.Margin[0] + _layout.Margin[2];
                    layoutSize.Height += _layout.Margin[1] + _layout.Margin[3];
                }
                return layoutSize;
            }            
            return new Size(0, 0);
        }
        #endregion
        #endregion

        #region Support to smooth layout transition
        /// <summary>
        /// Cache rendering when the next (and only the next) 
        /// OnPaintBackground messages come.
        /// </summary>
        /// <param name="pa"></param>
        protected void CacheRendering(PaintEventArgs pa)
        {
            // Any capture not yet drawn is replaced by the new one.
            if (_bmpPrePainted != null)
            {
                _bmpPrePainted.Dispose();
                _bmpPrePainted = null;
            }

            // CaptureBitmap returns null when no layout rectangle has been computed, and OnPaint
            // then paints normally.
            _bmpPrePainted = _renderer.CaptureBitmap(pa.ClipRectangle);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the keypad smoothes the transition when
        /// the layout is switching.
        /// </summary>
        protected bool EnableSmoothLayoutTransition { get; set; }

        #endregion

        #region Support to smooth key state transition

        /// <summary>
        /// Pool of off-screen bitmaps used by OnPaint; whether it exists is what
        /// EnableSmoothButtonStateTransition reports.
        /// </summary>
        private BitmapSurfaceProvider _bmpSfcProvider;

        /// <summary>
        /// Gets or sets a value indicating whether the keypad smoothes the transition of the key pressing state.
        /// </summary>
        protected bool EnableSmoothButtonStateTransition
        {
            get { return _bmpSfcProvider != null; }
            set
            {
                // Creates or disposes the pool only when the value actually changes, so setting
                // the same value twice is harmless.
                if (value != (_bmpSfcProvider != null))
                {
                    if (value) _bmpSfcProvider = new BitmapSurfaceProvider();
                    else { _bmpSfcProvider.Dispose(); _bmpSfcProvider = null; }
                }
            }
        }
        #endregion

        protected override void OnHandleCreated(EventArgs e)
        {
            // The renderer is created here because it clones the control's Font when building
            // keys.
            _renderer = new KeyRenderer(this, _defaultRenderParams);
            // Rebuilds keys for the layout stored on the control, if any, now that a renderer
            // exists.
            if (_layout != null) LoadLayoutDef(_layout);
            base.OnHandleCreated(e);
        }

        #region Toggle layout
        /// <summary>
        /// Finds a layout whose name differs but whose name without extension is the same; for
        /// example "abc.en" and "abc.fr" both reduce to "abc". Comparison is ordinal and
        /// case-sensitive, and the first such layout in set order is returned, or null.
        /// </summary>
        internal LayoutDef FindNextLanguageLayout(LayoutDef layout)
        {
            if (_layouts == null) return null;

            string pureName = Path.GetFileNameWithoutExtension(layout.Name);
            foreach (LayoutDef l in _layouts.Layouts)
            {
                if ((String.CompareOrdinal(l.Name, layout.Name) != 0) &&
                    (String.CompareOrdinal(Path.GetFileNameWithoutExtension(l.Name), pureName) == 0))
                {
                    return l;
                }
            }
            return null;
        }
        #endregion

        #region Class KeyRenderer

        /// <summary>
        /// Owns the Key array and fonts for one layout, computes key rectangles, hit-tests and
        /// paints. All positions are in the owner control's client coordinates.
        /// </summary>
        internal class KeyRenderer : IDisposable
        {
            /// <summary>
            /// Alt text is drawn at 60% of the key font size but never below 8 points.
            /// </summary>
            private const float AltTextFontScale = 0.6f;
            private const float AltTextMinFontSize = 8f;

            #region Construction & Dispose
            public KeyRenderer(Control owner, DefaultRenderParamDictionary defaultRenderParams)
            {
                _defaultRenderParams = defaultRenderParams != null ?
                    defaultRenderParams : new DefaultRenderParamDictionary();
                _owner = owner;
            }

            /// <summary>
            /// Releases the fonts and drops references; the keys and layout cannot be used
            /// afterwards.
            /// </summary>
            public void Dispose()
            {
                if (_fonts != null)
                {
                    foreach (Font f in _fonts) if (f != null) f.Dispose();
                }

                _owner = null;
                _layout = null;
                _keys = null;
            }
            #endregion

            #region Asset
            /// <summary>
            /// All keys of the layout in row order; each Key's Row tells where a row starts, which
            /// RecalcLayout relies on.
            /// </summary>
            private Key[] _keys;
            private LayoutDef _layout;
            /// <summary>
            /// Filled from the FontStore by InitContent; slot 0 is the main font and slot 1 the
            /// scaled alt-text font, which is what DefaultFont replaces.
            /// </summary>
            private Font[] _fonts = new Font[2];
            private Control _owner;
            /// <summary>
            /// When not null, index 0 replaces the layout's horizontal gap and index 1 its vertical
            /// gap.
            /// </summary>
            private int[] _overwriteBtnGap = null;

            private DefaultRenderParamDictionary _defaultRenderParams;

            /// <summary>
            /// Rectangle and layout name of the last RecalcLayout, used to skip repeated work and
            /// by CaptureBitmap.
            /// </summary>
            private Rectangle _lastLayoutRect;
            private string _lastLayoutName = null;

            private bool _displayAltText = true;
            #endregion

            #region Rendering facilities

            /// <summary>
            /// The paint offset moves the rectangle into bitmap coordinates when drawing off
            /// screen. Pressed keys use the _d face and text brushes, a positive rounding radius
            /// selects the rounded variant, and alt text is passed only when display is enabled and
            /// the key defines it.
            /// </summary>
            private void RenderKey_Win8(Graphics g, Key key, bool pressed, 
                int paintOffsetX, int paintOffsetY)
            {
                Rectangle rect = key.DrawRect;
                rect.Offset(paintOffsetX, paintOffsetY);

                RenderParameters rp = key.RenderParams;

                if (key.RenderParams.RoundingRadius.Value > 0)
                {
                    if (_displayAltText && key.Def.AltText != null)
                        ButtonRenderer.Draw_Win8_Rounded(g, rect, key.Def.DisplayText, key.Def.AltText,
                            pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                            pressed ? rp.BrushText_d.Color : rp.BrushText.Color, _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                            key.RenderParams.RoundingRadius.Value, pressed, false, false);
                    else ButtonRenderer.Draw_Win8_Rounded(g, rect, key.Def.DisplayText, null, 
                            pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                            pressed ? rp.BrushText_d.Color : rp.BrushText.Color, _fonts[key.FontIndex], null,
                            key.RenderParams.RoundingRadius.Value, pressed, false, false);
                }
                else
                {
                    if (_displayAltText && key.Def.AltText != null)
                        ButtonRenderer.Draw_Win8(g, rect, key.Def.DisplayText, key.Def.AltText,
                            pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                            pressed ? rp.BrushText_d.Color : rp.BrushText.Color, _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                            pressed, false, false);
                    else ButtonRenderer.Draw_Win8(g, rect, key.Def.DisplayText, null, 
                            pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                            pressed ? rp.BrushText_d.Color : rp.BrushText.Color, _fonts[key.FontIndex], null,
                            pressed, false, false);
                }
            }

            /// <summary>
            /// Same selection of brushes, rounding and alt text as the flat style, drawn with a 3D
            /// edge.
            /// </summary>
            private void RenderKey_3DEdge(Graphics g, Key key, bool pressed, int paintOffsetX, int paintOffsetY)
            {
                Rectangle rect = key.DrawRect;
                rect.Offset(paintOffsetX, paintOffsetY);

                RenderParameters rp = key.RenderParams;

                if (key.RenderParams.RoundingRadius.Value > 0)
                {
                    if (_displayAltText && key.Def.AltText != null)
                        ButtonRenderer.Draw_3DEdge_Rounded(g, rect, key.Def.DisplayText, key.Def.AltText,
                            pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                            pressed ? rp.BrushText_d.Color : rp.BrushText.Color, _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                            key.RenderParams.RoundingRadius.Value, pressed, false, false);
                    else ButtonRenderer.Draw_3DEdge_Rounded(g, rect, key.Def.DisplayText, null, 
                            pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                            pressed ? rp.BrushText_d.Color : rp.BrushText.Color, _fonts[key.FontIndex], null,
                            key.RenderParams.RoundingRadius.Value, pressed, false, false);
                }
                else
                {
                    if (_displayAltText && key.Def.AltText != null)
                        ButtonRenderer.Draw_3DEdge(g, rect, key.Def.DisplayText, key.Def.AltText,
                            pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                            pressed ? rp.BrushText_d.Color : rp.BrushText.Color, _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                            pressed, false, false);
                    else ButtonRenderer.Draw_3DEdge(g, rect, key.Def.DisplayText, null, 
                            pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                            pressed ? rp.BrushText_d.Color : rp.BrushText.Color, _fonts[key.FontIndex], null,
                            pressed, false, false);
                }
            }

            private void RenderKey(Graphics g, Key key, bool pressed, int paintOffsetX, int paintOffsetY)
            {
                // Only Classic3D gets the edged look; every other rendering style falls back to
                // the flat renderer.
                if (key.RenderParams.RenderingStyle.Value == RenderingStyle.Classic3D)
                {
                    RenderKey_3DEdge(g, key, pressed, paintOffsetX, paintOffsetY);
                }
                else
                {
                    RenderKey_Win8(g, key, pressed, paintOffsetX, paintOffsetY);
                }

            }
            #endregion

            #region Key prop/ render params related
            public DefaultRenderParamDictionary DefaultRenderParams
            {
                get { return _defaultRenderParams; }
            }

            /// <summary>
            /// Picks the style name in this order: the key's BasedOn, then its Name, then the
            /// inherited name. With no key parameters, the inherited name alone is used.
            /// </summary>
            private RenderParameters GetRenderParams(KeyDef k, RenderParamDictionary master)
            {
                RenderParameters keyrp = k.RenderParams;

                string style;
                if (keyrp == null) style = k.InheritedRenderParamsName;
                else style = keyrp.BasedOn ?? keyrp.Name ?? k.InheritedRenderParamsName;
                if (style != null)
                {
                    foreach (RenderParameters masterParam in master.Params)
                    {
                        if (String.Compare(masterParam.Name, style, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // found it!
                            if (keyrp == null) return masterParam;
                            else
                            {
                                // The key's own parameters are copied and then combined with the
                                // matched master entry, so the key definition itself is not
                                // modified.
                                RenderParameters combined = new RenderParameters(keyrp);
                                combined.Combine(masterParam);
                                return combined;
                            }
                        }
                    }                
                }
                // When no style name is found, or no entry matches it, the first entry of the
                // dictionary is used and the key's own parameters are not applied. The dictionary
                // must therefore hold at least one entry.
                return master.Params[0];
            }


            public void InitContent(LayoutDef layout, RenderParamDictionary masterParams)
            {
                // Loading the same layout object again keeps the existing keys and fonts.
                if (layout == _layout) return;
                _keys = null;

                // Fonts of the previous layout are disposed before new ones are made.
                if (_fonts != null)
                {
                    for (int i = 0; i < _fonts.Length; i++)
                        if (_fonts[i] != null) _fonts[i].Dispose();
                    _fonts = null;
                }

                _lastLayoutName = null;

                _layout = layout;
                // A null layout leaves _keys null, which HasContent reports as no content.
                if (_layout == null) return;

                // Cache number of key defs
                int keyCount = 0; // cache count of key def
                foreach (LayoutDef.Row r in layout.Rows) keyCount += r.Keys.Count;
                _keys = new Key[keyCount];

                // Works on a clone of the owner's font so the store's fonts can be disposed
                // without affecting the control.
                Font tempFont = (Font)_owner.Font.Clone();

                FontStore fs = new FontStore(tempFont, GenerateScaledFont(tempFont, AltTextFontScale, AltTextMinFontSize));

                int row = 0;
                int ki = 0;
                {
                    RenderParamDictionary RenderParams = null;
                    // Parameters are merged in order of precedence: the layout's own, then the
                    // set's master, then the built-in defaults.
                    if (layout.RenderParams != null)
                    {
                        RenderParams = new RenderParamDictionary(layout.RenderParams.Params);
                        RenderParams.Combine(masterParams);
                        RenderParams.Combine(_defaultRenderParams);
                    }
                    else if (masterParams != null)
                    {
                        RenderParams = new RenderParamDictionary(masterParams.Params);
                        RenderParams.Combine(_defaultRenderParams);
                    }
                    else RenderParams = _defaultRenderParams;

                    // Kept so the merged dictionary can be read later through RenderParams.
                    this.RenderParams = RenderParams;

                    foreach (LayoutDef.Row r in layout.Rows)
                    {
                        foreach (KeyDef k in r.Keys)
                        {
                            // Each key's parameters are resolved against the merged dictionary,
                            // not just the layout's own entries.
                            RenderParameters rp = GetRenderParams(k, RenderParams);

                            _keys[ki] = new Key(k, row, fs, rp);
                            ki++;
                        }
                        row++;
                    }
                    
                    // Taken after every key has added its fonts, so every FontIndex and
                    // AltFontIndex points into this array.
                    _fonts = fs.Fonts;
                }
            }

            #endregion

            #region External Method
            public void RecalcLayout(Rectangle layoutRect, bool forced)
            {
                if (_layout == null) return;

                // Skips the work when the rectangle and the layout name (ignoring case) are
                // unchanged. Changing only OverwriteBtnGap therefore needs forced set to true.
                if (!forced && _lastLayoutRect.Equals(layoutRect) && String.Compare(_lastLayoutName, _layout.Name, true) == 0)
                    return; // no need to update

                // Recorded before the size check, so an empty rectangle is remembered too.
                _lastLayoutRect = layoutRect;
                _lastLayoutName = _layout.Name;

                Rectangle rect = layoutRect;
                if (rect.Width <= 0 || rect.Height <= 0)
                    return;

                int btnWGap = _overwriteBtnGap != null ? _overwriteBtnGap[0] : _layout.BtnHGap;
                int btnHGap = _overwriteBtnGap != null ? _overwriteBtnGap[1] : _layout.BtnVGap;

                // calculate button size
                double buttonW = rect.Width;
                foreach (LayoutDef.Row r in _layout.Rows)
                {
                    // Per row: k counts keys with a Cmd, lbg sums extra gap units, tw sums width
                    // units.
                    double k = 0;
                    double lbg = 0;
                    double tw = 0;
                    foreach (KeyDef kd in r.Keys)
                    {
                        tw += kd.Width;
                        lbg += kd.ExtraGapWidth;
                        if (kd.Cmd != null) k++;
                    }
                    // Gaps are only placed after command keys, so a row has k-1 gaps plus its
                    // extra gap units. Width 300, gap 4 and ten command keys of width 1 leave
                    // 300-9*4=264, a unit of 26.4.
                    double squeezeTotal = rect.Width - ((k > 0 ? k - 1 : 0) + lbg) * btnWGap;
                    if (tw > 0)
                    {
                        // The narrowest unit over all rows wins, so the widest row still fits. A
                        // second row summing to 11 units gives 264/11=24, which becomes the unit.
                        double newW = squeezeTotal / tw;
                        if (newW < buttonW) buttonW = newW;
                    }
                }
                // Gaps wider than the area would give a negative unit, so it is clamped to 0.
                if (buttonW < 0) buttonW = 0;

                double buttonH = rect.Height;
                if (_layout.Rows.Length > 0)
                    buttonH = (double)(rect.Height - (_layout.Rows.Length - 1) * btnHGap) / (double)_layout.Rows.Length;
                if (buttonH < 0) buttonH = 0;

                RecalcLayout(rect, buttonW, buttonH);
            }

            /// <summary>
            /// Places keys using given unit sizes. It expects content to exist and the keys to be
            /// grouped by increasing Row, as InitContent builds them.
            /// </summary>
            public void RecalcLayout(Rectangle layoutRect, double buttonW, double buttonH)
            {
                int btnWGap = _overwriteBtnGap != null ? _overwriteBtnGap[0] : _layout.BtnHGap;
                int btnHGap = _overwriteBtnGap != null ? _overwriteBtnGap[1] : _layout.BtnVGap;

                int row = 0;
                int i = 0;
                // Each pass of the outer loop lays out one row; the inner loop stops at the first
                // key of the next row.
                while (i < _keys.Length)
                {
                    double x = layoutRect.X;
                    // y uses the key's actual row number, so a row without keys still leaves its
                    // vertical space empty.
                    double y = row * (buttonH + btnHGap) + layoutRect.Y;

                    for (; i < _keys.Length; i++)
                    {
                        if (_keys[i].Row != row)
                        {
                            row = _keys[i].Row;
                            break;
                        }

                        Key k = _keys[i];
                        // Adding 0.499 before truncation rounds the start position: x 26.6 becomes
                        // 27.
                        k.DrawRect.X = (int)(x + 0.499);
                        k.DrawRect.Y = (int)(y + 0.499);
                        // Width is the truncated unit width plus the truncated extra gap. With
                        // unit 26.4 and gap 4, a width-1 key is 26 pixels wide.
                        k.DrawRect.Width = (int)(k.Def.Width * buttonW) + (int)(k.Def.ExtraGapWidth * btnWGap);
                        k.DrawRect.Height = (int)(k.Def.Height * buttonH) + (int)(k.Def.ExtraGapHeight * btnHGap);
                        x += k.DrawRect.Width;

                        // Only command keys are followed by a gap; a spacer without Cmd just
                        // advances x by its own width. With width 26 and gap 4 the next key starts
                        // 30 pixels further.
                        if (k.Def.Cmd != null) x += btnWGap;
                    }
                }
            }

            /// <summary>
            /// Computes the area needed for given button sizes before margins; returns 0x0 when no
            /// layout is loaded.
            /// </summary>
            public Size CalculateSizeFromButtonSize(int buttonWidth, int buttonHeight)
            {
                Size s = new Size();
                if (_layout == null) return s;
                int btnWGap = _overwriteBtnGap != null ? _overwriteBtnGap[0] : _layout.BtnHGap;
                int btnHGap = _overwriteBtnGap != null ? _overwriteBtnGap[1] : _layout.BtnVGap;

                double gw = 0;
                double gh = 0;
                foreach (LayoutDef.Row r in _layout.Rows)
                {
                    double lw = 0;
                    double lh = 0;
                    int interval = 0;
                    foreach (KeyDef k in r.Keys)
                    {
                        // Each key contributes its width units times the button width, plus extra
                        // gap units, plus one gap if it has a Cmd.
                        lw += k.Width * buttonWidth + k.ExtraGapWidth * btnWGap;
                        if (k.Cmd != null)
                        {
                            lw += btnWGap;
                            interval++;
                        }

                        // A row is as tall as its tallest key in height units.
                        double w = k.Height * buttonHeight;
                        if (w > lh) lh = w;
                    }
                    // Removes the gap added after the last command key. Ten width-1 command keys
                    // at 30 with gap 4 give 300+40-4=336.
                    if (interval > 0)
                        lw -= btnWGap;

                    if (gw < lw) gw = lw;
                    gh += lh;
                }
                // Adds gaps between rows only: three rows add two vertical gaps.
                gh += _layout.Rows.Length > 1 ? (_layout.Rows.Length - 1) * btnHGap : 0;

                // Adding 0.499 then truncating rounds to the nearest pixel, so 335.6 becomes 336.
                s.Width = (int)(gw + 0.499); // +0.499 will properly round up.
                s.Height = (int)(gh + 0.499);

                return s;
            }

            /// <summary>
            /// Returns the first key in array order whose rectangle contains the point; keys
            /// without Cmd are never hit.
            /// </summary>
            internal Key FindKeyByPos(int x, int y)
            {
                if (_keys != null)
                {
                    foreach (Key k in _keys)
                    {
                        if (k.Def.Cmd != null && k.DrawRect.Contains(x, y))
                            return k;
                    }
                }
                return null;
            }

            /// <summary>
            /// Draws only keys with a Cmd. An empty clip draws all of them; otherwise only keys
            /// whose unshifted rectangle meets the clip are drawn.
            /// </summary>
            public void DoPaint(PaintEventArgs e, int paintOffsetX, int paintOffsetY)
            {
                if (_keys != null)
                    foreach (Key k in _keys)
                    {
                        if (k.Def.Cmd != null)
                        {
                            if (!e.ClipRectangle.IsEmpty)
                                if (!e.ClipRectangle.IntersectsWith(k.DrawRect)) continue;
                            RenderKey(e.Graphics, k, k.IsPressed, paintOffsetX, paintOffsetY);
                        }
                    }
            }

            public GdiBitmap CaptureBitmap(Rectangle clipRect)
            {
                // Nothing is captured until RecalcLayout has stored a rectangle with some width or
                // height.
                if (_lastLayoutRect.Width <= 0 && _lastLayoutRect.Height <= 0)
                    return null;

                // The bitmap covers the whole client area and is cleared to the back colour, so it
                // can replace an erased background.
                Rectangle rect = _owner.ClientRectangle;

                GdiBitmap bmp = new GdiBitmap(rect, _owner);

                using (Graphics g = bmp.GetGraphics())
                {
                    g.Clear(_owner.BackColor);

                    // An empty clip draws the keys that meet the last layout rectangle at their
                    // normal place. A given clip draws the keys that meet it, shifted so the
                    // clip's corner is the bitmap origin.
                    if (clipRect.IsEmpty)
                        DoPaint(new PaintEventArgs(g, _lastLayoutRect), 0, 0);
                    else
                        DoPaint(new PaintEventArgs(g, clipRect), -clipRect.X, -clipRect.Y);
                }

                return bmp;
            }

            /// <summary>
            /// Gets a value indicating that keys are initialized.
            /// </summary>
            public bool HasContent { get { return _keys != null; } }

            /// <summary>
            /// Get/Set defualt font.
            /// </summary>
            public Font DefaultFont
            {
                set
                {
                    // A null font is rejected before either slot is touched.
                    if (value == null) throw new ArgumentNullException("DefaultFont");
                    // We don't need to rebuild _keys as we have stored font index in them.
                    if (_fonts[0] != null) _fonts[0].Dispose();
                    _fonts[0] = (Font)value.Clone();
                    if (_fonts[1] != null) _fonts[1].Dispose();
                    // The alt-text slot is rebuilt from the new font with the same 60% scale and
                    // 8-point floor.
                    _fonts[1] = GenerateScaledFont(value, AltTextFontScale, AltTextMinFontSize);
                }
                get
                {
                    return _fonts[0];
                }
            }

            /// <summary>
            /// Get/Set horizontal gap and vertical gap.
            /// Index 0 is H-Gap, 1 is V-Gap.
            /// Setting null to this propeprty can reset button gaps to 
            /// the values defined in layout.
            /// </summary>
            public int[] OverwriteBtnGap
            {
                // The array must hold at least two values when set. It takes effect on the next
                // forced RecalcLayout, since the unforced check ignores gaps.
                get { return _overwriteBtnGap; }
                set { _overwriteBtnGap = value; }
            }

            /// <summary>
            /// Get the value of horizontal gap. (Either from defined in layout or overwritten by user.)
            /// </summary>
            public int BtnHGap
            {
                get
                {
                    // Gives 0 when there is no override and no layout.
                    return _overwriteBtnGap == null ? 
                        (_layout == null ? 0 : _layout.BtnHGap) : _overwriteBtnGap[0];
                }
            }

            /// <summary>
            /// Get the value of vertical gap. (Either from defined in layout or overwritten by user.)
            /// </summary>
            public int BtnVGap
            {
                get
                {
                    // Same fallback as BtnHGap, reading index 1 of the override.
                    return _overwriteBtnGap == null ?
                        (_layout == null ? 0 : _layout.BtnVGap) : _overwriteBtnGap[1];
                }
            }

            /// <summary>
            /// Get values of built-in parameters (key label font) of the current loaded layout.
            /// </summary>
            internal RenderParamDictionary RenderParams { get; private set; }

            /// <summary>
            /// Get value/ set value indicating that whether alt-text should be displayed or not.
            /// </summary>
            public bool DisplatAltText
            {
                // Read on every paint, so a change shows after the next repaint.
                get { return _displayAltText; }
                set { _displayAltText = value; }
            }
            #endregion

            #region private method

            private Font GenerateScaledFont(Font source, float scale, float minSize)
            {
                // Size is the source size times 0.6, floored at 8 points: a 12-point font gives
                // 7.2, raised to 8, and a 20-point font gives 12. Name and style are kept.
                float newSize = source.Size * AltTextFontScale;
                if (newSize < AltTextMinFontSize) newSize = AltTextMinFontSize;
                return new Font(source.Name, newSize, source.Style);
            }
            #endregion
        }

        #endregion
    }
}

/*
 * Multiline text box that rewrites its text into a configured format through
 * TVBTextFormatter.CheckFormat, using the format type, decimal places, min and max values and
 * culture. Text that did not format cleanly gets a red background. Assigning Text leads to
 * FormatInput through the Text setter, and changing a format property leads there through change
 * events the constructor wires to OnChange. The requested background colour is kept in _BackColor,
 * while base.BackColor shows either it or WARNING_BACK_COLOR depending on the m_IsFormatted flag
 * that FormatInput sets. In DesignerMode text is stored unformatted and the flag always reads
 * true.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls
{
   public class TVBTextBox : TextBox, IDesigner, ILocaleProvider
   {
      public static readonly Color WARNING_BACK_COLOR = Color.Red;

      private TVBTextFormat m_FormatType;
      private int m_FormatWidth;
      private int m_FormatNumDP;
      private double m_MaxVal;
      private double m_MinVal;
      private Color _BackColor;
      private bool _DesignerMode;
      public string m_BackupText;
      private CultureInfo m_CultureInfo;

      public bool DesignerMode
      {
         get { return _DesignerMode; }
         set { if (_DesignerMode != value) { _DesignerMode = value; Invalidate(); } }
      }

      /// <summary>
      /// Reads true whenever DesignerMode is on, whatever the stored flag says. The setter compares
      /// against the stored flag and switches the visible background between WARNING_BACK_COLOR and
      /// _BackColor.
      /// </summary>
      public bool m_IsFormatted
      {
         get { return _DesignerMode || _m_IsFormatted; }
         set
         {
            if (_m_IsFormatted != value)
            {
               _m_IsFormatted = value;
               if (!_m_IsFormatted)
               {
                  base.BackColor = WARNING_BACK_COLOR;
               }
               else
               {
                  base.BackColor = _BackColor;
               }
               Invalidate();
            }
         }
      }

      public new Color BackColor
      {
         get { return _BackColor; }
         set
         {
            _BackColor = value;
            // Reads the flag through m_IsFormatted, so a colour set while the text is flagged is
            // stored but only appears once formatting succeeds again.
            if (!m_IsFormatted)
            {
               base.BackColor = WARNING_BACK_COLOR;
            }
            else
            {
               base.BackColor = _BackColor;
            }
            Invalidate();
         }
      }

      private delegate void Action();


      // Constructor.
      public TVBTextBox()
      {
         // Set on the backing field, so the m_IsFormatted assignment below finds no change and
         // leaves base.BackColor untouched.
         _m_IsFormatted = true;
         m_FormatWidth = 0;
         m_FormatNumDP = 0;
         m_FormatType = TVBTextFormat.FORMAT_TEXT;
         _BackColor = base.BackColor;
         m_IsFormatted = true;
         DesignerMode = false;

         Multiline = true;
         ScrollBars = ScrollBars.None;

         // Plain assignment makes OnChange the first handler of each event. From then on, every
         // set of MinVal, MaxVal, FormatNumDP, FormatType or FormatWidth reformats the current
         // text.
         MinValChanged = new EventHandler(OnChange);
         MaxValChanged = new EventHandler(OnChange);
         FormatDPChanged = new EventHandler(OnChange);
         FormatTypeChanged = new EventHandler(OnChange);
         FormatWidthChanged = new EventHandler(OnChange);

         // we want to be informed about left mouse button
         // up events for when the text box is not in
         // "edit" mode
         WndProcHook.HookWndProc(this, WndProcCallback, WM_LBUTTONUP);
      }

      private bool _m_IsFormatted;
      private const int WM_LBUTTONDOWN = 0x0201;
      private const int WM_LBUTTONUP = 0x0202;

      private int WndProcCallback(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled)
      {
         // A left-button release counts as a click only while the box has focus. handled stays
         // false so the message still gets its normal processing.
         if (msg == WM_LBUTTONUP && Focused)
         {
            base.OnClick(EventArgs.Empty);
         }

         handled = false; // default windows processing
         return 0;
      }

      public bool FormatInput()
      {
         return FormatInput(Text);
      }

      protected override void OnTextChanged(EventArgs e)
      {
         base.OnTextChanged(e);
      }


      /// <summary>
      /// Returns whether CheckFormat reported OK. Text typed by the user passes through
      /// OnTextChanged untouched and is reformatted only when FormatInput() is called, Text is
      /// assigned, or a format property changes.
      /// </summary>
      protected bool FormatInput(string text)
      {
         if (DesignerMode)
         {
            base.Text = text;
            return true;
         }

         int cursor = SelectionStart;
         TVBTextFormatter.FormatResult status;
         string result = TVBTextFormatter.CheckFormat(text, m_FormatType,
             m_FormatNumDP, m_MinVal, m_MaxVal, true, m_CultureInfo, out status );
         // A rejected value is shown as "???". Because the status is not OK, the assignment below
         // also turns the box WARNING_BACK_COLOR.
         if (result == null && status == TVBTextFormatter.FormatResult.Invalid)
         {
            result = "???";
         }

         // Writing base.Text bypasses this class's Text override, so the formatted result is
         // stored without running FormatInput again.
         if (base.Text != result)
         {
            base.Text = result;
            this.Invalidate();
         }
         
         m_IsFormatted = (status == TVBTextFormatter.FormatResult.OK);
         
         if (cursor > Text.Length)
         {
            cursor = Text.Length;
         }
         
         return m_IsFormatted;
      }

      public new void Invalidate()
      {
         // From another thread the repaint is marshalled with Invoke, which waits for the UI
         // thread. Calls made through a Control reference reach base.Invalidate directly and skip
         // this check.
         if (this.InvokeRequired)
         {
            this.Invoke(new Action(delegate { base.Invalidate(); }));
            return;
         }

         base.Invalidate();
      }

      public TVBTextFormat FormatType
      {
         get
         {
            return this.m_FormatType;
         }
         set
         {
            m_FormatType = value;
            // Any non-text format right-aligns the box. Switching back to FORMAT_TEXT leaves the
            // alignment as it was.
            if (m_FormatType != TVBTextFormat.FORMAT_TEXT)
            {
               TextAlign = HorizontalAlignment.Right;
            }
            if (FormatTypeChanged != null)
            {
               FormatTypeChanged(this, EventArgs.Empty);
            }
         }
      }

      public void SetCultureInfo(CultureInfo z_CultureInfo)
      {
         // Only stored. The new culture takes effect at the next FormatInput, for example after
         // the next Text or format property assignment.
         this.m_CultureInfo = z_CultureInfo;
      }

      public event EventHandler FormatTypeChanged;

      public int FormatWidth
      {
         get
         {
            return this.m_FormatWidth;
         }
         set
         {
            this.m_FormatWidth = value;
            if (this.FormatWidthChanged != null)
            {
               this.FormatWidthChanged(this, EventArgs.Empty);
            }
         }
      }


      public event EventHandler FormatWidthChanged;

      public int FormatNumDP
      {
         get
         {
            return this.m_FormatNumDP;
         }
         set
         {
            this.m_FormatNumDP = value;
            if (this.FormatDPChanged != null)
            {
               this.FormatDPChanged(this, EventArgs.Empty);
            }
         }
      }


      public event EventHandler FormatDPChanged;

      public double MaxVal
      {
         get
         {
            return this.m_MaxVal;
         }
         set
         {
            // There is no check against MinVal and no equality test, so every assignment
            // reformats. Setting MinVal and then MaxVal runs FormatInput twice, the first time
            // with the new minimum and the old maximum.
            this.m_MaxVal = value;
            if (this.MaxValChanged != null)
            {
               this.MaxValChanged(this, EventArgs.Empty);
            }
         }
      }

      public event EventHandler MaxValChanged;

      public double MinVal
      {
         get
         {
            return this.m_MinVal;
         }
         set
         {
            this.m_MinVal = value;
            if (this.MinValChanged != null)
            {
               this.MinValChanged(this, EventArgs.Empty);
            }
         }
      }


      public event EventHandler MinValChanged;

      private void OnChange(Object sender, EventArgs e)
      {
         FormatInput();
      }

      public override string Text
      {
         get
         {
            return base.Text;
         }
         set
         {
            // Null or empty clears the warning and is stored as is. Any other value goes through
            // FormatInput, and if that throws the exception is logged instead of propagating.
            if (base.Text != value)
            {
               if (string.IsNullOrEmpty(value))
               {
                  m_IsFormatted = true;
                  base.Text = value;
               }
               else
               {
                  try
                  {
                     FormatInput(value);
                  }
                  catch (Exception e)
                  {
                     JalvadorLogger.WriteLine(e);
                  }
               }
            }
         }
      }

      private string _preferredLocaleName;
      public virtual string PreferredLocale
      {
         get { return _preferredLocaleName; }
         set
         {
            if (_preferredLocaleName != value)
            {
               // Only stored and announced through PreferredLocaleChanged. Formatting in this
               // class uses the culture given to SetCultureInfo.
               _preferredLocaleName = value;
               OnPreferredLocaleChanged();
            }
         }
      }

      public event EventHandler PreferredLocaleChanged;

      protected virtual void OnPreferredLocaleChanged()
      {
         if (PreferredLocaleChanged != null)
         {
            PreferredLocaleChanged(this, EventArgs.Empty);
         }
      }
   }
}

/*
 * Draws a custom push button through ButtonRenderer draw methods, choosing between two rendering
 * styles and square or rounded corners. Mouse down sets the pushed flag, takes focus and raises
 * ButtonDown. Mouse up clears the flag and raises ButtonUp. Every one of these state changes, and
 * each effective property change, calls Invalidate so the next OnPaint draws the new state.
 * ButtonRenderingStyle and ButtonCornerRadius repaint and raise their change events only when the
 * assigned value differs from the current one.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Jalvador.HMI.Support;


namespace Jalvador.HMI.Controls
{
   public class TVBButton : Control
   {
      /// <summary>
      /// True from a mouse down until the next mouse up. OnPaint passes it to every renderer, and
      /// in the non-3D style it also uses it to swap the colours.
      /// </summary>
      private bool button_pushed;

      public TVBButton()
      {
      }

      private void InitializeComponent()
      {
      }


      private static IDisposable DisposeToNull(IDisposable disposable)
      {
         if (disposable != null)
         {
            disposable.Dispose();
            disposable = null;
         }

         return disposable;
      }

                                    
      private Rendering.RenderingStyle _renderingStyle = Rendering.RenderingStyle.Classic3D;
      
      /// <summary>
      /// Method from base class:
      /// Clears the area around the rounded corners with the background colour of the parent.
      /// </summary>
      protected override void OnPaintBackground(PaintEventArgs e)
      {            
         // With square corners the base background paint is skipped as well, so nothing is drawn
         // here and the whole client rectangle is left to OnPaint.
         if (_buttonCornerRadius == 0)
            return;

         // Control area around the rounded edges should be shown with the background color of the parent container
         try 
         {
            // A control not yet placed in a container has no Parent, so no clear happens. Any
            // failure while clearing is logged rather than thrown out of the paint.
            if (this.Parent != null)
            {
               e.Graphics.Clear( this.Parent.BackColor );   
            }
         }
         catch (Exception ex) 
         {
            JalvadorLogger.WriteLine(ex);
         }
      }


      protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
      {
         string text = this.Text;

         // Four paths: the style picks the 3D or the flat renderer family, and a radius above zero
         // picks the rounded variant. Pushed and focus state go to every one of them.
         if (_renderingStyle == Rendering.RenderingStyle.Classic3D)
         {             
            if (_buttonCornerRadius > 0)
            {
               ButtonRenderer.Draw_3DEdge_Rounded(e.Graphics, this.ClientRectangle, text, 
                                                  null, this.BackColor, this.ForeColor, this.Font,
                                                  null, ButtonCornerRadius, button_pushed, this.Focused, true);
            }
            else
            {
               ButtonRenderer.Draw_3DEdge(e.Graphics, this.ClientRectangle, text,
                                                      null, this.BackColor, this.ForeColor, this.Font,
                                                      null, button_pushed, this.Focused, true);
            }
         }
         else
         { 
            // Only the flat style recolours a pushed button. The background becomes a colour
            // derived from BackColor and the text takes the normal BackColor, so the two colours
            // swap roles while the button is pressed.
            Color buttonBackColor = (button_pushed) ? Utilities.GetDestinguishableColor(0.6f, 0.6f, BackColor) : BackColor;
            Color buttonForeColor = (button_pushed) ? BackColor : ForeColor;
                
            if (_buttonCornerRadius > 0)
            {
               ButtonRenderer.Draw_Win8_Rounded(e.Graphics, this.ClientRectangle, text,
                                                null, buttonBackColor, buttonForeColor, this.Font,
                                                null, ButtonCornerRadius, button_pushed, this.Focused, true);
            }
            else
            {
               ButtonRenderer.Draw_Win8(e.Graphics, this.ClientRectangle, text,
                                                null, buttonBackColor, buttonForeColor, this.Font,
                                                null, button_pushed, this.Focused, true);
            }
         }
      }



      protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
      {
         base.OnMouseDown (e);
         // Taking focus makes Focused true for the next paint. The repaint in OnLostFocus later
         // removes the focus look again.
         Focus();

         button_pushed = true;
         Invalidate ();

         if (ButtonDown != null)
         {
            // Handlers receive null rather than EventArgs.Empty. This fires for any mouse button,
            // not only the left one.
            ButtonDown(this, null);
         }         
      }

      protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
      {
         base.OnMouseUp (e);
         // Cleared on any mouse up, and ButtonUp is raised without checking whether the pointer is
         // still over the button.
         button_pushed = false;
         Invalidate ();

         if (ButtonUp!=null)
         {
            ButtonUp(this, null);
         }
      }

      protected override void OnLostFocus(EventArgs e)
      {
         base.OnLostFocus (e);
         Invalidate ();
      }

      public event System.EventHandler ButtonDown;
      public event System.EventHandler ButtonUp;

      protected override void OnTextChanged(EventArgs e)
      {
         base.OnTextChanged (e);
         Invalidate ();
      }

      /// <summary>
      /// Hides the base Height only for callers holding a TVBButton reference. Setting it through a
      /// Control reference resizes the control without this extra Invalidate.
      /// </summary>
      public new int Height
      {
         get
         {
            return base.Height;
         }
         set
         {
            base.Height = value;
            Invalidate ();
         }
      }
      public new int Width
      {
         get
         {
            return base.Width;
         }
         set
         {
            base.Width = value;
            Invalidate ();
         }
      }

      public virtual Rendering.RenderingStyle ButtonRenderingStyle
      {
         get 
         {  
            return _renderingStyle;
         }
         set
         {
            if (_renderingStyle != value)
            {
               _renderingStyle = value;
               Invalidate ();
               OnButtonRenderingStyleChanged(value);
            }
         }
      }      

      /// <summary>
      /// Raises ButtonRenderingStyleChanged with EventArgs.Empty. The new style is passed in here,
      /// but handlers must read ButtonRenderingStyle to see it.
      /// </summary>
      protected virtual void OnButtonRenderingStyleChanged(Rendering.RenderingStyle value)
      {
         if (ButtonRenderingStyleChanged != null)
         {
            ButtonRenderingStyleChanged(this, EventArgs.Empty);
         }
      }

      
      public event EventHandler ButtonRenderingStyleChanged;

      
      private int _buttonCornerRadius = 0;
      /// <summary>
      /// Radius of the rounded button corners; 0 draws square corners.
      /// </summary>
      public int ButtonCornerRadius
      {
         get { return  _buttonCornerRadius; }
         set
         {
            if (_buttonCornerRadius != value)
            {
               _buttonCornerRadius = value;
               Invalidate ();
               OnButtonCornerRadiusChanged(value);
            }
         }
      }
      public event EventHandler ButtonCornerRadiusChanged;

      protected virtual void OnButtonCornerRadiusChanged(int value)
      {
         if (ButtonCornerRadiusChanged != null)
         {
            ButtonCornerRadiusChanged(this, EventArgs.Empty);
         }
      }
   }

}

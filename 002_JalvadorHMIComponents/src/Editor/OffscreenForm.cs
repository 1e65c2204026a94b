using System;
using System.Windows.Forms;
using System.Drawing;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// Форма, существующая за пределами экрана.
    /// Сделана чтобы когда Control попадает на вновь созданную форму, для формы сохранилось правильное значение 
    /// <see cref="Form.DialogResult"/> для формы диалога.
    /// Это позволяет диалогам, которые завершаются закрытием формы в обработчке <see cref="Control.LostFocus"/> правильно определить
    /// OK или Cancel. Если контрол не привязан к форме, его <see cref="Control.LostFocus"/> запждает чуть позже, и в момент, когда его
    /// значение <see cref="ParentForm"/> уже может быть null, что будет не Cancel.
    /// </summary>
    public class OffscreenForm: Form
	{
		private Control _editor;

        protected override void Dispose(bool disposing)
        {
            if (disposing && _editor != null)
            {
                _editor.BackColorChanged -= this.OnEditorBackColorChanged;
                _editor.SizeChanged -= this.OnEditorSizeChanged;
                _editor = null;
            }
            base.Dispose(disposing);
        }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams retval = base.CreateParams;
                // 0x80 is WS_EX_TOOLWINDOW, which keeps the window out of the Alt+Tab list.
                retval.ExStyle |= 0x80 /*WS_EX_TOOLWINDOW*/;
                return retval;
            }
        }

		public OffscreenForm(Control editor)
		{
			// The form copies the editor's back color and size. Dispose removes these handlers so
			// the editor stops referring to this form.
			editor.BackColorChanged += this.OnEditorBackColorChanged;
			editor.SizeChanged += this.OnEditorSizeChanged;
			_editor = editor;

			this.SuspendLayout();

			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ControlBox = false;
			FormBorderStyle = FormBorderStyle.None;
			// The form sits far off screen with a Manual start position. Visible is set to true
			// only so the window exists as a real parent form for the editor.
			this.Location = new Point(-8000, -8000);
			this.Name = "OffscreenForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			StartPosition = FormStartPosition.Manual;
			this.Text = "OffscreenForm";
			this.ResumeLayout(false);
			this.Visible = true;
		}


        private void OnEditorBackColorChanged(object sender, EventArgs args)
        {
            this.BackColor = ((Control)sender).BackColor;
        }

        private void OnEditorSizeChanged(object sender, EventArgs args)
        {
            this.Size = ((Control)sender).Size;
        }
    }
}

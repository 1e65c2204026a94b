using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Globalization;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// Label whose Text setter routes every assigned value through the configured number format
    /// before display.
    /// </summary>
    public class TVBLabel : Label
    {
        /// <summary>
        /// The label's format type
        /// </summary>
        TVBTextFormat m_FormatType;

        /// <summary>
        /// The label's format number of decimal places
        /// </summary>
        int m_FormatNumDP = 0;

        /// <summary>
        /// The culture to use for formatting the text value
        /// </summary>
        CultureInfo m_CultureInfo;

        /// <summary>
        /// The culture's info
        /// </summary>
        public void SetCultureInfo(CultureInfo z_CultureInfo)
        {
            this.m_CultureInfo = z_CultureInfo;
        }


        /// <summary>
        /// Raised when the number of decimal places is changed
        /// </summary>
        public event EventHandler FormatDPChanged;

        public int FormatNumDP
        {
            get { return m_FormatNumDP; }
            set
            {
                // Changing the format does not reformat the current text; only the next Text
                // assignment applies it.
                m_FormatNumDP = value;
                if (FormatDPChanged != null)
                    FormatDPChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised when the format type is changed
        /// </summary>
        public event EventHandler FormatTypeChanged;

        public TVBTextFormat FormatType
        {
            get { return m_FormatType; }
            set
            {
                m_FormatType = value;
                if (FormatTypeChanged != null)
                    FormatTypeChanged(this, EventArgs.Empty);
            }
        }

        public override string Text
        {
            get
            {
                return base.Text;
            }

            set
            {
                TVBTextFormatter.FormatResult dummy;
                // The format result is discarded; only a null formatted string counts as failure.
                string formattedText = TVBTextFormatter.CheckFormat(value,
                                                                     m_FormatType,
                                                                     m_FormatNumDP,
                                                                     0.0,
                                                                     0.0,
                                                                     true,
                                                                     m_CultureInfo,
                                                                     out dummy);

                if( formattedText != null )
                {
                    base.Text = formattedText;
                }
                else
                {
                    // A value that cannot be formatted shows as "???" rather than raising an
                    // error.
                    base.Text = "???";
                }
            }
        }
    }

}

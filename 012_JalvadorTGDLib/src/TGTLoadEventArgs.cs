using System;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// Arguments for notifying on TGT files progress load
    /// </summary>
    public class TGTLoadEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the TGTLoadEventArgs class
        /// </summary>
        /// <param name="percentage">Percentage</param>
        /// <param name="message">Message</param>
        public TGTLoadEventArgs(double percentage, string message)
        {
            this.Percentage = percentage;
            this.Message = message;
        }

        /// <summary>
        /// Gets percentage
        /// </summary>
        public double Percentage { get; private set; }

        /// <summary>
        /// Gets message
        /// </summary>
        public string Message { get; private set; }
    }
}

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Reasons that cancel happened.
    /// </summary>
    public static class CancelReasonsExtensions
    {
        /// <summary>
        /// Was the Cancellation Forced. e.g. pressed the close button on the form.
        /// </summary>
        /// <returns>true if Cancel was Forced.</returns>
        public static bool IsForced (this CancelReasons reasons)
        {
            // CancelReasons is tested as a set of flags, so Forced and Timeout can both be
            // present.
            return ((reasons & CancelReasons.Forced) == CancelReasons.Forced);
        }

        /// <summary>
        /// Was the cancel triggered by a timeout.
        /// </summary>
        /// <returns>true if cancel is because of a timeout.</returns>
        public static bool IsTimeout (this CancelReasons reasons)
        {
            return ((reasons & CancelReasons.Timeout) == CancelReasons.Timeout);
        }
    }
}

namespace Jalvador.CommunicationsLibrary
{
    using System;

    /// <summary>
    /// Why a communications operation failed.
    /// </summary>
    public enum CommunicationsFailure
    {
        /// <summary>
        /// The transport to the controller failed (connection lost or refused).
        /// </summary>
        TcTransportFailed,
    }

    /// <summary>
    /// A communications failure, with its cause.
    /// </summary>
    public class CommunicationsException : Exception
    {
        public CommunicationsException(CommunicationsFailure failure, string message)
            : base(message)
        {
            Failure = failure;
        }

        public CommunicationsFailure Failure { get; private set; }
    }
}

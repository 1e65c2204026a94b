/*
 * Exception whose Message returns exactly the string passed to its constructor, replacing the base
 * class's default text.
 */
namespace UpdaterApp {
    using System;

    /// <summary>
    /// Summary description for RestartDeviceException.
    /// </summary>
    internal class RestartDeviceException : Exception {
        private string _message = null;
        public override string Message {
            get {
				return _message;
				}
		}

		public RestartDeviceException(string message) : base() {
			_message = message;
		}
	}
}

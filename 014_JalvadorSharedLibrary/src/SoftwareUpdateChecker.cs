/*
 * Asks a web server for the newest version number and raises UpdateAvailable when that number is
 * greater than the caller's version. The public CheckForUpdates runs the request in one of two
 * ways. Inline, it returns error and status through its out parameters. On a background delegate,
 * it drops those results and marshals the event to the caller's dispatcher. A flag stops a second
 * check from starting while one is already running.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Threading;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary {
	public class SoftwareUpdateChecker {
		public event EventHandler<UpdateEventArgs> UpdateAvailable;

		private bool _isChecking;

		public SoftwareUpdateChecker() {
		}

		public bool IsChecking { get { return this._isChecking; } }

		public void CheckForUpdates(String requestUri, int currentVersion, bool checkInBackground, out bool error, out string status) {
			status = string.Empty;
			error = false;
			// A call made while a check is running returns at once, with no error and an empty
			// status.
			if (this._isChecking) return;
            // Captured on the calling thread, so a background check can raise the event back on
            // that thread.
            Dispatcher disp = Dispatcher.CurrentDispatcher;

            this._isChecking = true;
            if (checkInBackground) {
				// BeginInvoke runs the delegate on a thread-pool thread. The caller receives empty
				// out values, and any error or up-to-date status from that run is discarded.
				new Action(() => {
					bool err = false;
					string stat = string.Empty;
                    this.CheckForUpdates(requestUri, currentVersion, disp, out err, out stat);
					this._isChecking = false;
				}).BeginInvoke(null, null);
			}
			else {
				this.CheckForUpdates(requestUri, currentVersion, null, out error, out status);
				this._isChecking = false;
			}
		}

		/// <summary>
		/// The response body must be a whole integer, and int.TryParse allows surrounding
		/// whitespace, so "15\n" reads as 15. With currentVersion 12, a body of 15 raises the event
		/// with 15, and a body of 12 leaves newVersion at 0 and sets the up-to-date status. A body
		/// of "abc" yields an error. A connection failure is rewrapped with a localized message and
		/// then, like every other exception, reported through error and status.
		/// </summary>
		private void CheckForUpdates(string requestUri, int currentVersion, Dispatcher disp, out bool error, out string status) {
			error = false;
			status = string.Empty;
			int newVersion = 0;
			try {
				System.Net.WebResponse response = null;
				try {
					HttpWebRequest httpWebRequest = WebRequest.Create(requestUri) as HttpWebRequest;
					if (httpWebRequest != null) {
						httpWebRequest.AllowAutoRedirect = true;
						httpWebRequest.Method = "GET";
						httpWebRequest.Accept = "image/gif, image/jpeg, image/pjpeg, image/pjpeg, application/x-shockwave-flash, application/xaml+xml, application/vnd.ms-xpsdocument, application/x-ms-xbap, application/x-ms-application, application/msword, */*";
						httpWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; Trident/4.0; .NET CLR 1.1.4322; .NET CLR 2.0.50727; .NET CLR 3.0.04506.30; .NET CLR 3.0.4506.2152; .NET CLR 3.5.30729; .NET4.0C; .NET4.0E)";
						httpWebRequest.ContentLength = 0;
						response = httpWebRequest.GetResponse();
					}
				}
				catch (Exception e) {
					throw new ApplicationException(string.Format(Localizable.StrFailedToConnectToUpdateServer_X, e.Message));
				}
				// If the URI does not produce an HTTP request, response stays null and the check
				// ends with the up-to-date status.
				if (response != null) {
					using (StreamReader reader = new StreamReader(response.GetResponseStream())) {
						string version = reader.ReadToEnd();
						if (!int.TryParse(version, out newVersion)) {
							throw new ApplicationException(Localizable.StrWrongUpdateDataReceived);
						}
						if (newVersion <= currentVersion) {
							newVersion = 0;
						}
					}
				}
			}
			catch (Exception e) {
				error = true;
				status = e.Message;
				return;
			}

			if (newVersion > 0) {
				if (disp != null) {
					disp.BeginInvoke(new Action(() => {
						this.OnUpdateAvailable(newVersion);
					}));
				}
				else {
					this.OnUpdateAvailable(newVersion);
				}
			}
			else {
				status = Localizable.StrYouHaveTheLatestVersionInstalled;
			}

		}


		private void OnUpdateAvailable(int newVersion) {
			if (this.UpdateAvailable != null) {
				this.UpdateAvailable(this, new UpdateEventArgs(newVersion));
			}
		}
		/// <summary>
		/// Carries the version number returned by the server, which is always greater than the
		/// caller's current version.
		/// </summary>
		public class UpdateEventArgs : EventArgs {
			private int _newVersion;

			public UpdateEventArgs(int newVersion) {
				this._newVersion = newVersion;
			}

			public int NewVersion {
				get { return this._newVersion; }
			}
		}
	}
}

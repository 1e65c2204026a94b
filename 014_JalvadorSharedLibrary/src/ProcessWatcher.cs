/*
 * Polls the system process list once a second and reports processes that appear or disappear,
 * limited to those the caller's filter accepts. The constructor records the matching processes
 * already running, so only later changes raise events. The timer is created on the given
 * dispatcher's thread, so the Tick handler and both events run on that thread. Dispose stops the
 * polling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary {
	public class ProcessWatcher : IDisposable {
		public delegate bool ProcessFilter(Process p);

		public class ProcessEventArgs : EventArgs {
			public int ProcessID { get; set; }
			public string ProcessName { get; set; }

			public ProcessEventArgs(int processID, string processName) {
				this.ProcessID = processID;
				this.ProcessName = processName;
			}
		}

		public event EventHandler<ProcessEventArgs> ProcessStarted;
		public event EventHandler<ProcessEventArgs> ProcessEnded;

		private DispatcherTimer _timer;
		List<Process> _processes = new List<Process>();
		ProcessFilter _filter;

		public ProcessWatcher(Dispatcher dispatcher, ProcessFilter filter) {
			this._filter = filter;
			foreach (Process p in Process.GetProcesses()) {
				if (this.IsTarget(p)) this._processes.Add(p);
			}
			// Invoke blocks until the timer has been created and started on the dispatcher's
			// thread.
			dispatcher.Invoke(new Action(() => {
				this._timer = new DispatcherTimer();
				this._timer.Interval = TimeSpan.FromMilliseconds(1000);
				this._timer.Tick += _timer_Tick;
				this._timer.Start();
			}));
		}

		public List<Process> Processes {
			get { return this._processes; }
		}

		/// <summary>
		/// A null filter accepts every process.
		/// </summary>
		public bool IsTarget(Process p) {
			if (this._filter == null) return true;
			return this._filter(p);
		}

		void _timer_Tick(object sender, EventArgs e) {
			List<Process> processes = Process.GetProcesses().ToList();

			foreach (Process p in processes) {
				if (this.IsTarget(p)) {
					Process find = this._processes.Find(i => i.Id == p.Id);

					bool exited = false;
					try {
						// Reading HasExited can throw Win32Exception for processes that cannot be
						// queried. Such a process is then treated as still running.
						exited = p.HasExited;
					} catch (System.ComponentModel.Win32Exception) {
					}
					if (exited && find != null) {
						this._processes.Remove(find);
						this.RaiseEvent(this.ProcessEnded, find);
					}
					// A matching process whose Id is not yet tracked counts as newly started.
					if (find == null) {
						this._processes.Add(p);
						this.RaiseEvent(this.ProcessStarted, p);
					}
				}
			}

			// Tracked processes missing from the fresh snapshot are collected first and removed
			// afterwards, because the tracked list cannot change while it is being enumerated.
			List<Process> del = null;
			foreach (Process p in this._processes) {
				Process find = processes.Find(i => i.Id == p.Id);
				if (find == null) {
					if (del == null) {
						del = new List<Process>();
					}
					del.Add(p);
				}
			}

			if (del != null) {
				foreach (Process p in del) {
					this._processes.Remove(p);
					this.RaiseEvent(this.ProcessEnded, p);
				}
			}
		}

		void RaiseEvent(EventHandler<ProcessEventArgs> e, Process p) {
			if (e != null) {
				// The event arguments copy Id and ProcessName from the given Process object.
				e(this, new ProcessEventArgs(p.Id, p.ProcessName));
			}
		}

		#region IDisposable Members

		/// <summary>
		/// A second call does nothing, since the timer field is null by then.
		/// </summary>
		public void Dispose() {
			if (this._timer != null) {
				this._timer.Tick -= this._timer_Tick;
				this._timer.Stop();
				this._timer = null;
			}
		}

		#endregion
	}
}

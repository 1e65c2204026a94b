/*
 * Describes one process running a program on the controller: the owning ProgramRemoteState, a
 * fixed process ID, whether it is in step mode and the line it is executing. The owner and ID are
 * set once in the constructor. Step mode and current line raise property change notifications only
 * when their values actually change.
 */
using System;

using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	public class RunningProcess : NotifyPropertyChangedBase, IRunningProcess
	{
		/// <summary>
		/// Throws when no owning program state is given; the other arguments are stored as passed
		/// and are not checked.
		/// </summary>
		public RunningProcess(ProgramRemoteState remoteState, int processID, bool inStepMode, int currentLine)
		{
			if (remoteState == null)
			{
				throw new ArgumentNullException("remoteState");
			}
			RemoteState = remoteState;
			ProcessID = processID;
			InStepMode = inStepMode;
			CurrentLine = currentLine;
		}
		public bool InStepMode
		{
			get
			{
				return this._inStepMode;
			}
			set
			{
				if (this._inStepMode != value)
				{
					this._inStepMode = value;
					NotifyPropertyChanged("InStepMode");
				}
			}
		}
		
		public int ProcessID { get; private set; }

		public ProgramRemoteState RemoteState { get; private set; }

		/// <summary>
		/// -1 here is only a default; the constructor always replaces it with the currentLine
		/// argument.
		/// </summary>
		private int _currentLine = -1;
		public int CurrentLine
		{
			get
			{
				return _currentLine;
			}
			set
			{
				if (_currentLine != value)
				{
					_currentLine = value;
					NotifyPropertyChanged("CurrentLine");
				}
			}
		}

		private bool _inStepMode;
	}
}

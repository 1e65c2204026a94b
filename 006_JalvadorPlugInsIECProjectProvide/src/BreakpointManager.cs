/*
 * Keeps the list of IEC breakpoints and passes each breakpoint's enabled state to MW.SetBreakpoint
 * while an OnlineManager is connected. Changes are reported through BreakpointChanged and through
 * the AllBreakpoints property notification. Breakpoints come from AddBreakpoint or LoadFromXml.
 * After that, a change of IsBkpEnabled or a debug status change goes through UpdateBreakpoint to
 * EnableBreakpointInExe or DisableBreakpointInExe, which do nothing until ConnectToDebugManager
 * has set DebugManager. SyncBreakpoints works the other way: it maps a hit ID back to a stored
 * breakpoint by parsing a location string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
	/// <summary>
	/// Carries the breakpoint that changed and the kind of change to BreakpointChanged subscribers;
	/// both values are fixed at construction.
	/// </summary>
	public class BreakpointEventArgs : EventArgs
	{
		private BreakpointEvent _event;
		private IECBreakpoint _bkp;
		
		public BreakpointEventArgs(IECBreakpoint bkp, BreakpointEvent e)
		{
			this._event = e;
			this._bkp = bkp;
		}
		
		public BreakpointEvent Event { get { return this._event; } }
		public IECBreakpoint Breakpoint { get { return this._bkp; } }
	}
	
	public class BreakpointManager : NotifyPropertyChangedBase, IBreakpointProvider
	{
		public const string s_keyBreakpoints = "Breakpoints";
		
		/// <summary>
		/// The only store of breakpoints. Every add and remove goes through this collection, and
		/// FindBreakpoint searches it linearly.
		/// </summary>
		ObservableCollection<IECBreakpoint> _breakpoints = new ObservableCollection<IECBreakpoint>();
		OnlineManager _dm;
		
		public BreakpointManager() {}
		
		public OnlineManager DebugManager { get { return this._dm; } }
		
		public event BreakpointEventHandler BreakpointChanged;
		
		public IEnumerable<IBreakpoint> AllBreakpoints { get { return _breakpoints; } }
		
		/// <summary>
		/// Does nothing unless a manager is connected and reports CanSetBreakpoint. The stored
		/// enabled flags stay as they are; only each entry's BkpID is reset.
		/// </summary>
		public void DisableAllBreakpointsInExe()
		{
			if (this.DebugManager == null)
				return;
			
			if (this.DebugManager.CanSetBreakpoint)
			{
				foreach(IECBreakpoint bkp in _breakpoints)
				{
					DisableBreakpointInExe(bkp);
				}
			}
		}
		
		public void DisableBreakpointInExe(IECBreakpoint bkp)
		{
			if (this.DebugManager == null)
				return;
			
			if (this.DebugManager.CanSetBreakpoint)
			{
				// Position and line are copied into locals because SetBreakpoint takes them by
				// ref; anything written back is not stored in the breakpoint.
				uint pos = (uint)bkp.BkpPos;
				uint line = (uint)bkp.BkpLine;
				// The third argument is 0 here, while EnableBreakpointInExe passes 1 or 0 taken
				// from IsBkpEnabled.
				MW.SetBreakpoint(this.DebugManager.ClientID, this.DebugManager.Project.OnlineID, 0, bkp.BkpFile, "", "", ref pos, ref line);
				// -1 marks the breakpoint as having no hit ID; SyncBreakpoints sets it again when
				// a hit is matched.
				bkp.BkpID = -1;
			}
		}

		public void EnableBreakpointInExe(IECBreakpoint bkp)
		{
			if (this.DebugManager == null)
				return;
			
			if (this.DebugManager.CanSetBreakpoint)
			{
				uint pos = (uint)bkp.BkpPos;
				uint line = (uint)bkp.BkpLine;
				uint hit = MW.SetBreakpoint(this.DebugManager.ClientID, this.DebugManager.Project.OnlineID, (uint)(bkp.IsBkpEnabled ? 1 : 0), bkp.BkpFile, "", "", ref pos, ref line);
				// A nonzero result counts as failure only when the breakpoint was meant to be
				// enabled. In that case the error is logged with the code location and the
				// breakpoint is switched off locally.
				if (hit != 0 && bkp.IsBkpEnabled)
				{
					Logger.LogMessage(LogMessageType.Error, string.Format(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FormatCantSetBreakpointAt, bkp.CodeLocation));
					bkp.IsBkpEnabled = false;
					bkp.BkpID = -1;
				}
			}
		}
		
		public void DeleteBreakpoint(IBreakpoint bp)
		{
			IECBreakpoint bkp = bp as IECBreakpoint;
			if (bkp == null)
				return;
			
			if (this.DebugManager != null)
				DisableBreakpointInExe(bkp);
			_breakpoints.Remove(bkp);
			OnBreakpointEvent(BreakpointEvent.Remove, bkp);
		}
		
		public void DeleteAllBreakpoints()
		{
			// Deletes from a copy because DeleteBreakpoint removes from the collection, and
			// changing it while enumerating it directly would throw.
			List<IBreakpoint> bps = new List<IBreakpoint>();
			bps.AddRange(this.AllBreakpoints);
			foreach(IBreakpoint bp in bps)
				DeleteBreakpoint(bp);
		}
		
		public void ConnectToDebugManager(OnlineManager dm)
		{
			// dm and its Project must be non-null, since both are dereferenced here.
			_dm = dm;
			_dm.DebugStatusChanged += new DebugStatusEventHandler(_dm_DebugStatusChanged);
			_dm.Project.RemoveProgram += new ProjectItemEventHandler(Project_RemoveProgram);
		}

		void _dm_DebugStatusChanged(string status)
		{
			// Walks a copy so that BreakpointChanged handlers run through UpdateBreakpoint can
			// change the collection without breaking the loop.
			List<IECBreakpoint> bpts = new List<IECBreakpoint>();
			bpts.AddRange(_breakpoints);
			foreach(IECBreakpoint bkp in bpts)
			{
				this.UpdateBreakpoint(bkp);
			}
		}
		
		void bkp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only IsBkpEnabled changes are acted on; every other property change of a breakpoint
			// is ignored.
			if (string.Compare(e.PropertyName, "IsBkpEnabled") == 0)
			{
				IECBreakpoint bkp = sender as IECBreakpoint;
				this.UpdateBreakpoint(bkp);
			}
		}
		
		void Project_RemoveProgram(IECItem sender, ProjectItemEventArgs args)
		{
			// Matches BkpFile against the removed item's DisplayName with a case-sensitive
			// compare. It gathers first and deletes afterwards, for the same enumeration reason as
			// DeleteAllBreakpoints.
			List<IECBreakpoint> bpToDelete = new List<IECBreakpoint>();
			foreach(IECBreakpoint bp in this.AllBreakpoints.OfType<IECBreakpoint>())
			{
				if (string.Compare(bp.BkpFile, sender.DisplayName) == 0)
				{
					bpToDelete.Add(bp);
				}
			}
			
			foreach(IECBreakpoint bp in bpToDelete)
			{
				this.DeleteBreakpoint(bp);
			}
		}
		
		private void UpdateBreakpoint(IECBreakpoint bkp)
		{
			if (bkp.IsBkpEnabled)
			{
				this.EnableBreakpointInExe(bkp);
			}
			else
			{
				this.DisableBreakpointInExe(bkp);
			}
			
			// Enable is raised in both branches, so listeners must read IsBkpEnabled to learn the
			// new state.
			this.OnBreakpointEvent(BreakpointEvent.Enable, bkp);
		}
		
		public IECBreakpoint AddBreakpoint(string programName, int line, int pos, bool enabled)
		{
			// No duplicates are created: an existing breakpoint at the same program, line and pos
			// is reused, and only its enabled flag is set.
			IECBreakpoint bkp = FindBreakpoint(programName, line, pos);
			if (bkp == null)
			{
				bkp = new IECBreakpoint(this, programName, line, pos);
				_breakpoints.Add(bkp);
				bkp.PropertyChanged += bkp_PropertyChanged;
				OnBreakpointEvent(BreakpointEvent.Add, bkp);
			}
			// Set after the PropertyChanged subscription, so when the breakpoint raises it, the
			// change reaches bkp_PropertyChanged and UpdateBreakpoint.
			bkp.IsBkpEnabled = enabled;
			return bkp;
		}
		
		public IECBreakpoint FindBreakpoint(string programName, int line, int pos)
		{
			foreach(IECBreakpoint bkp in this.AllBreakpoints)
			{
				if (string.Compare(bkp.BkpFile, programName) == 0 &&
				    bkp.BkpLine == line && bkp.BkpPos == pos)
				{
					return bkp;
				}
			}
			return null;
		}
		
		void OnBreakpointEvent(BreakpointEvent e, IECBreakpoint bkp)
		{
			if (this.BreakpointChanged != null)
				this.BreakpointChanged(this, new BreakpointEventArgs(bkp, e));
			// Only Add and Remove change membership, so only they refresh bindings to
			// AllBreakpoints.
			if (e == BreakpointEvent.Add || e == BreakpointEvent.Remove)
			{
				this.NotifyPropertyChanged("AllBreakpoints");
			}
		}
				
		public void SyncBreakpoints(int hit)
		{
			// Requires a connected DebugManager; unlike the Enable and Disable methods it has no
			// null check.
			IntPtr rsp = MW.GetIDStringValue(this.DebugManager.ClientID, this.DebugManager.Project.OnlineID, (uint)hit);
			string rspstr = Marshal.PtrToStringAnsi(rsp);
			if(!String.IsNullOrEmpty(rspstr))
			{
				int programEndIndex = rspstr.IndexOf(':');
				// Text with no colon, or an empty program name (colon at index 0), is skipped.
				if (programEndIndex > 0)
				{
					string programName = rspstr.Substring(0, programEndIndex);
					programName = programName.Trim();
					string lineCol = rspstr.Substring(programEndIndex);
					lineCol = lineCol.Trim();
					lineCol = lineCol.Trim(new char[]{':'});
					lineCol = lineCol.Trim();
					lineCol = lineCol.Trim(new char[]{'('});
					lineCol = lineCol.Trim();
					lineCol = lineCol.Trim(new char[]{')'});
					
					int line = -1;
					int col = -1;
					string[] tokens = lineCol.Split(new char[]{','});
					try
					{
						if (tokens.Length == 1)
						{
							col = 0;
							line = int.Parse(tokens[0]);
						}
						else if (tokens.Length == 2)
						{
							col = int.Parse(tokens[0]);
							line = int.Parse(tokens[1]);
						}
					}
					catch (FormatException) { }
					
					// line stays -1 when parsing fails or the token count is neither 1 nor 2, and
					// then no lookup is done.
					if (line >= 0)
					{
						IECBreakpoint bp = this.FindBreakpoint(programName, line, col);
						if (bp != null)
						{
							bp.BkpID = hit;
							this.OnBreakpointEvent(BreakpointEvent.Hit, bp);
						}
					}
				}
			}
		}

		public void LoadFromXml(XmlElement xml)
		{
			// Any element not named Breakpoints is ignored as a whole; this is the name SaveToXml
			// writes.
			if (string.Compare(xml.Name, s_keyBreakpoints) != 0)
				return;

			foreach(XmlNode node in xml.ChildNodes)
			{
				if (string.Compare(node.Name, "IECBreakpoint") == 0)
				{
					IECBreakpoint bp = new IECBreakpoint(this);
					// A child that throws while loading is dropped silently and the rest still
					// load. Loaded entries are added without a FindBreakpoint duplicate check.
					try
					{
						bp.LoadFromXml(node as XmlElement);
						_breakpoints.Add(bp);
						bp.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(bkp_PropertyChanged);
						this.OnBreakpointEvent(BreakpointEvent.Add, bp);
					}
					catch (Exception ) {}
				}
			}
		}
		
		public void SaveToXml(XmlWriter xml)
		{
			xml.WriteStartElement(s_keyBreakpoints);
			foreach(IECBreakpoint p in _breakpoints)
				p.SaveAsXml(xml);
			xml.WriteEndElement();
		}

	}
}

/*
 * Abstract base for a device port whose derived classes supply the channel-level open, close,
 * read, write and port-mode calls for the mpe, remote and memory capabilities. Open and Close
 * raise lockCount and busy-wait until useCount drops to zero, while Read and Write go through
 * Enter, which refuses instead of waiting while lockCount is nonzero. Writes are cut into blocks
 * of currentFifoLength bytes, and each block or read is retried after Reconnect, which closes
 * everything and reopens what was open until it succeeds or is cancelled. Successful traffic is
 * copied to captureFile as raw-channel events, and failures set bits in errorCapabilities.
 */
namespace Jalvador.CommunicationsLibrary {
	using System;
	using System.Text;
	using System.Net.Sockets;
	using System.Threading;
	using System.Security;
	using System.Diagnostics;
	using System.Resources;
	using System.Runtime.CompilerServices;
	using System.IO.Ports;
	using System.Management;
	using System.Security.Policy;
	using System.Security.Cryptography;
	using Jalvador.CommunicationsLibrary.Properties;

	public abstract class HardwareInterface {

		#region -------- Public ---------

		/// <summary>
		/// Checked by the reconnect loop and by the write and read retry loops; setting it ends
		/// further retries and the waits on a running reconnect.
		/// </summary>
		public volatile bool cancel = false;
		/// <summary>
		/// used by monitor
		/// </summary>
		public CommunicationsMonitor captureFile;

               /// <summary>
               /// When false, Reconnect returns false at once and a running reconnect loop stops
               /// after its current attempt.
               /// </summary>
               public volatile bool canReconnect = true;

		#endregion

		#region properties

		public PortType_t portType {
			get;
			protected set;
		}

		/// <summary>
		/// the capabilities that are currently open
		/// </summary>
		public CommunicationsCapability_t openCapabilities {
			get;
			private set;
		}

		public CommunicationsCapability_t errorCapabilities {
			get;
			private set;
		}

		/// <summary>
		/// Block size for writes and buffer size for reads; InternalWrite sends nothing and returns
		/// true while it is 0 or less.
		/// </summary>
		public int currentFifoLength {
			get;
			protected set;
		}

		public PortMode_t portMode {
			get;
			protected set;
		}

		public int forceACK_timeout {
			get;
			protected set;
		}

		public CommEvents Events {
			get;
			set;
		}
		#endregion

		#region -------- constructor / destructor ---------

		/// <summary>
		/// Chains to the CommEvents constructor first, so portType, capabilities, Events and
		/// captureFile are set before the mode fields here.
		/// </summary>
		public HardwareInterface() : this(new CommEvents()) {
			portMode = PortMode_t.none;
			currentFifoLength = 0;
			forceACK_timeout = 0;
		}

		public HardwareInterface(CommEvents events) {
			portType = PortType_t.none;
			this.openCapabilities = errorCapabilities = 0x00;
			this.Events = events;

			// The monitor holds this interface and raises its events through RaiseJalvadorEvent.
			captureFile = new CommunicationsMonitor(this);
		}

		~HardwareInterface() {
			// Close waits on useCount, so the finalizer waits while any Read or Write sits between
			// Enter and Leave.
			this.Close(CommunicationsCapability_t.all);
		}

		#endregion

		#region common Open function

		/// <summary>
		/// True when any of the given bits is open: with only mpe open, asking for mpe | remote
		/// returns true.
		/// </summary>
		public bool IsOpen(CommunicationsCapability_t capabilities) {
			return ((this.openCapabilities & capabilities) != 0);
		}
		public abstract bool CanSystemSoftwareDownload();
		public abstract bool CanRemote();
		public abstract bool CanMpe();
		public abstract bool CanMemory();

		/// <summary>
		/// mutex management!!!!
		/// </summary>
		protected long lockCount;
		/// <summary>
		/// lockCount counts Open and Close calls in progress, and useCount counts Read and Write
		/// calls between Enter and Leave; together they keep opening and closing apart from
		/// traffic.
		/// </summary>
		protected long useCount;
		/// <summary>
		/// open all channels (mpe and remote)
		/// </summary>
		public bool Open(CommunicationsCapability_t capabilities, ICommunicationsContext context) {
			// lockCount goes up before the wait, so new Read and Write calls are refused while
			// earlier ones drain; the wait itself spins without sleeping.
			Interlocked.Increment(ref lockCount);
			try {
				// wait for all previous users to release!
				while (Interlocked.Read(ref useCount) != 0) {
				}
				return InternalOpen(capabilities, context);
			}
			finally {
				Interlocked.Decrement(ref lockCount);
			}
		}
		/// <summary>
		/// close all channels (mpe and remote)
		/// </summary>
		public void Close(CommunicationsCapability_t capabilities) {
			Interlocked.Increment(ref lockCount);
			try {
				// wait for all previous users to release!
				while (Interlocked.Read(ref useCount) != 0) {
				}
				InternalClose(capabilities);
			}
			finally {
				Interlocked.Decrement(ref lockCount);
			}
		}
		protected abstract bool OpenMPE(ICommunicationsContext context);
		protected abstract bool OpenRemote(ICommunicationsContext context);
		protected abstract bool OpenMemory(ICommunicationsContext context);
		protected abstract void CloseMPE();
		protected abstract void CloseRemote();
		protected abstract void CloseMemory();
		#endregion

		#region same purpose functions
		public bool Write(CommunicationsCapability_t capabilities, string buffer, ICommunicationsContext context) {
			if (Enter() == false) {
				return false;
			}

			bool result = true;
			try {
				// If Enter refuses, nothing is encoded or sent and false is returned.
				byte[] s = CommunicationsPort.GetEncoding().GetBytes(buffer);
				result = InternalWrite(capabilities, s, 0, s.Length, context);
			}
			finally {
				Leave();
			}
			return result;
		}

		public bool Write(CommunicationsCapability_t capabilities, byte[] buffer, int offset, int length, ICommunicationsContext context) {
			if (Enter() == false) {
				return false;
			}

			bool result = true;
			try {
				result = InternalWrite(capabilities, buffer, offset, length, context);
			}
			finally {
				Leave();
			}
			return result;
		}

		public bool Read(CommunicationsCapability_t capabilities, ref string buffer, ICommunicationsContext context) {
			bool result = false;
			if (Enter() == false) {
				return false;
			}

			try {
				byte[] s;
				int l, r;
				// InternalRead hands back a buffer plus an offset and a count, and only that slice
				// is decoded.
				result = InternalRead(capabilities, out s, out l, out r, context);
				buffer = CommunicationsPort.GetEncoding().GetString(s, l, r);
			}
			finally {
				Leave();
			}
			return result;
		}

		public bool Read(CommunicationsCapability_t capabilities, ref char[] buffer, ICommunicationsContext context) {
			bool result = false;
			if (Enter() == false) {
				return false;
			}

			try {
				byte[] s;
				int l, r;
				result = InternalRead(capabilities, out s, out l, out r, context);
				buffer = CommunicationsPort.GetEncoding().GetChars(s, l, r);
			}
			finally {
				Leave();
			}
			return result;
		}

		public bool Read(CommunicationsCapability_t capabilities, ref byte[] buffer, ref int offset, ref int length, ICommunicationsContext context) {
			bool result = false;
			if (Enter() == false) {
				return false;
			}
			try {
				// The out arguments of InternalRead replace the caller's buffer, offset and
				// length, so the caller's array is not filled in place.
				result = InternalRead(capabilities, out buffer, out offset, out length, context);
			}
			finally {
				Leave();
			}
			return result;
		}
		#endregion

		#region -------- Events Handling ---------

		public void AddEventHandler(JalvadorEventArgs.JalvadorEventType_t eventType, EventHandler<JalvadorEventArgs> handler) {
			Events.AddEventHandler(eventType, handler);
		}

		private void RaiseJalvadorEvent(JalvadorEventArgs e) {
			if (Events != null) {
				Events.RaiseEvent(this, e);
			}
		}

		/// <summary>
		/// Called by CommunicationsMonitor with itself as sender; events are dropped when Events is
		/// null.
		/// </summary>
		public void RaiseJalvadorEvent(object sender, JalvadorEventArgs e) {
			if (Events != null) {
				Events.RaiseEvent(sender, e);
			}
		}

		#endregion

		#region Open/Closed functions for the lowlevels

		/// <summary>
		/// open all channels (mpe and remote)
		/// </summary>
		private bool InternalOpen(CommunicationsCapability_t capabilities, ICommunicationsContext context) {
			// Returns true if every requested capability is already open; otherwise only the ones
			// not yet open are opened.
			if ((this.openCapabilities & capabilities) == capabilities) {
				return true;
			}
			// Example: with mpe already open and mpe | remote requested, only remote is left to
			// open.
			capabilities &= ~this.openCapabilities;

			bool result = true;
			// Channels open in the order mpe, remote, memory, and the first failure skips the
			// rest; channels opened earlier stay open when a later Open call returns false.
			if (result && (capabilities & CommunicationsCapability_t.mpe) != 0) {
				if (result = OpenMPE(context)) {
					this.openCapabilities |= CommunicationsCapability_t.mpe;
					// Normal mode is set right after each channel opens; on failure everything is
					// closed directly, without waiting on useCount.
					if (SetPortMode (PortMode_t.normal, context) == false) {
						InternalClose(CommunicationsCapability_t.all);
						result = false;
					}
				}
			}
			if (result && (capabilities & CommunicationsCapability_t.remote) != 0) {
				if (result = OpenRemote(context)) {
					this.openCapabilities |= CommunicationsCapability_t.remote;
					if (SetPortMode(PortMode_t.normal, context) == false) {
						InternalClose(CommunicationsCapability_t.all);
						result = false;
					}
				}
			}
			if (result && (capabilities & CommunicationsCapability_t.memory) != 0) {
				// memory gets no SetPortMode call after opening.
				if (result = OpenMemory(context)) {
					this.openCapabilities |= CommunicationsCapability_t.memory;
				}
			}
			return result;
		}

		/// <summary>
		/// close all channels (mpe and remote) in one command
		/// </summary>
		private void InternalClose(CommunicationsCapability_t capabilities) {

			// Only bits that are actually open are closed, and each closed channel also loses its
			// error bit.
			capabilities &= openCapabilities;
			if ((capabilities & CommunicationsCapability_t.mpe) != 0) {
				CloseMPE();
				openCapabilities &= ~CommunicationsCapability_t.mpe;
				errorCapabilities &= ~CommunicationsCapability_t.mpe;
			}
			if ((capabilities & CommunicationsCapability_t.remote) != 0) {
				CloseRemote();
				openCapabilities &= ~CommunicationsCapability_t.remote;
				errorCapabilities &= ~CommunicationsCapability_t.remote;
			}
			if ((capabilities & CommunicationsCapability_t.memory) != 0) {
				CloseMemory();
				openCapabilities &= ~CommunicationsCapability_t.memory;
				errorCapabilities &= ~CommunicationsCapability_t.memory;
			}
		}
		#endregion

		#region -------- reconnect ---------

		/// <summary>
		/// reconnect (after a failed write or read operation)
		/// </summary>
		private bool Reconnect(ICommunicationsContext context) {
			if (!canReconnect) {
				return false;
			}
			RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.reconnectionStart,
					Resources.ErrStartReconnection));

                       bool result = false;

			// reconnecting is set under reconnectLock so that WriteBlock and InternalRead on other
			// threads sleep until this loop ends; a second Reconnect waits on the lock.
			lock (reconnectLock) {
			reconnecting = true;
			// Snapshot taken before the first InternalClose, which clears openCapabilities; every
			// attempt reopens this same set.
			var capabilities = openCapabilities;

			do {
				InternalClose(CommunicationsCapability_t.all);
				result = InternalOpen(capabilities, context);
			} while (!result && canReconnect && !cancel && !CancelReasonsExtensions.IsForced(context.CancelReasons));
			reconnecting = false;
			}

			// The stop event always follows the start event, with a success or failure message.
			RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.reconnectionStop, 
							   result ? Resources.ErrReconnectionSuccessful : Resources.ErrReconnectionFailed));

			return result;
		}
		#endregion

		#region -------- write/read ---------

		// used for locking so that we're not reconnecting while us sending a command
		private volatile bool reconnecting = false;

		private readonly object reconnectLock = new object();

		private bool InternalWrite(CommunicationsCapability_t capabilities, byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context) {
			bool result = true;

			int current;
			// Example: 10 bytes with a FIFO length of 4 go out as blocks of 4, 4 and 2 at offsets
			// 0, 4 and 8; the first failing block ends the loop.
			for (current = 0; result && currentFifoLength > 0 && current < bufferLength; current += currentFifoLength) {
				int writeBytes = Math.Min(bufferLength - current, currentFifoLength);
				result = WriteBlock (capabilities, buffer, current + bufferOffset, writeBytes, context);
			}
			return result;
		}

		private bool WriteBlock(CommunicationsCapability_t capabilities, byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context) {

			bool result = true;

			do {
				// Sleeps in PollTimeoutMilliSeconds steps while another thread reconnects.
				while (reconnecting && !cancel) {
					Thread.Sleep(context.PollTimeoutMilliSeconds);
				}
				// If neither requested channel is open, nothing is written and result stays true.
				if ((capabilities & CommunicationsCapability_t.mpe) != 0 && IsOpen(CommunicationsCapability_t.mpe) == true) {
					result = this.WriteMPE(buffer, bufferOffset, bufferLength, context);
				}
				if (result && ((capabilities & CommunicationsCapability_t.remote) != 0) && IsOpen(CommunicationsCapability_t.remote) == true) {
					result = this.WriteRemote(buffer, bufferOffset, bufferLength, context);
				}
			} while (result == false && !cancel && !CancelReasonsExtensions.IsForced(context.CancelReasons) && this.Reconnect(context));

			// After the retries end, failure marks every requested capability in
			// errorCapabilities; success captures the bytes as PcToController raw text and clears
			// those bits.
			if (result == false) {
				this.errorCapabilities |= capabilities;
			}
			else {
				this.captureFile.Capture(Channel_t.channelRaw, ChannelDirection_t.PcToController, captureEncoder.GetString(buffer, bufferOffset, bufferLength));
				this.errorCapabilities &= ~capabilities;
			}
			return result;
		}

		private bool InternalRead(CommunicationsCapability_t capabilities, out byte[] buffer, out int bufferOffset, out int bufferLength, ICommunicationsContext context) {
			buffer = null; bufferLength = 0; bufferOffset = 0;

			// With no FIFO length there is no buffer size, so the call asserts, sleeps one poll
			// interval and returns true with buffer still null.
			if (this.currentFifoLength <= 0) {
				// if this is ever true, its a big problem
				Trace.Assert(false, Resources.mustSelectChannelMode);
				Thread.Sleep(context.PollTimeoutMilliSeconds);
				return true;
			}

			bool result = true;

			do {
				while (reconnecting && !cancel) {
					Thread.Sleep(context.PollTimeoutMilliSeconds);
				}
				// A fresh buffer of the FIFO length is allocated for each attempt; when both
				// channels are requested, ReadRemote receives the buffer, offset and length that
				// ReadMPE left.
				buffer = new byte[this.currentFifoLength];
				if ((capabilities & CommunicationsCapability_t.mpe) != 0 && this.IsOpen(CommunicationsCapability_t.mpe) == true) {
					result = ReadMPE(ref buffer, ref bufferOffset, ref bufferLength, context);
				}
				if (result && ((capabilities & CommunicationsCapability_t.remote) != 0) && this.IsOpen(CommunicationsCapability_t.remote) == true) {
					result = ReadRemote(ref buffer, ref bufferOffset, ref bufferLength, context);
				}
			} while (result == false && !cancel && !CancelReasonsExtensions.IsForced(context.CancelReasons) && this.Reconnect(context));

			if (result == false) {
				this.errorCapabilities |= capabilities;
			}
			else {
				// Received bytes are captured as ControllerToPc raw text before the error bits are
				// cleared.
				this.captureFile.Capture(Channel_t.channelRaw, ChannelDirection_t.ControllerToPc, captureEncoder.GetString(buffer, bufferOffset, bufferLength));
				this.errorCapabilities &= ~capabilities;
			}
			return result;
		}

		/// <summary>
		/// Same encoding as Write and Read, so captured text decodes the bytes the way they were
		/// sent or read.
		/// </summary>
		private System.Text.Encoding captureEncoder = CommunicationsPort.GetEncoding();
		#endregion

		#region -------- communication raw interface ---------
		protected abstract bool WriteMPE(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context);

		protected abstract bool WriteRemote(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context);

		protected abstract bool ReadMPE(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context);

		protected abstract bool ReadRemote(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context);

		public abstract bool SetPortMode(PortMode_t mode, ICommunicationsContext context);
		#endregion

		#region lock
		private bool Enter() {
			// Refuses rather than blocks while Open or Close runs; the use is counted before the
			// check, so a Close starting at any point still waits on useCount.
			Interlocked.Increment(ref useCount);
			if (Interlocked.Read(ref lockCount) != 0) {
				Interlocked.Decrement(ref useCount);
				return false;
			}
			return true;
		}

		private void Leave() {
			// Pairs only with an Enter that returned true; each caller in this class calls it in a
			// finally block.
			Interlocked.Decrement(ref useCount);
		}
		#endregion

	}
}

/*
 * Implements the client side of a request/response protocol that runs over one TCP connection to a
 * controller. Each public command method copies a template from m_Commands and fills its data
 * items as strings. It then wraps the command in a TECPTransmitMessage and either queues it and
 * returns (SendAsync) or queues it and blocks on the message's m_SyncEvent (SendSync). Connect
 * opens the socket, starts the Transmitter, Receiver and TimeoutThread threads and sends IN; until
 * then every command returns CONNECT_ERROR. The Transmitter numbers, records and encodes each
 * message, the Receiver matches replies to it by message ID and either calls its callbacks or
 * wakes the waiting caller, and TimeoutThread expires overdue messages and polls when the link is
 * idle. Multi-block exchanges (file get and send, file listing, variable listing) reuse one
 * TECPTransmitMessage and are driven forward from the response callbacks.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.IO;
using Jalvador.HMI.Support;
using System.Collections.Generic;
using System.Diagnostics;

namespace Jalvador.TECP
{
	/// <summary>
	/// This class deals with the comms for the Jalvador HMI/User Application
	/// protocol. This class uses the split tx/rx model which means that
	/// all of the timeouts are taken care of by this class. It fires
	/// callbacks where available.
	/// </summary>
	public class TECPClient
	{
		/// <summary>
		/// Request flags for AsyncRequest. Each is a distinct power of two, so several can be OR-ed
		/// into the one bitmask that the AR command carries; for example AR_NEW_HMI_FILE |
		/// AR_SET_PAGE gives 1 + 32 = 33.
		/// </summary>
		public const int		  AR_NEW_HMI_FILE					= 1;
		public const int          AR_SEND_TGI_FILE					= 2;
		public const int          AR_NEW_TGI_FILE					= 4;
		public const int          AR_NEW_FIRMWARE					= 8;
		public const int		  AR_TIMEOUT_CHANGED				= 16;
		public const int		  AR_SET_PAGE						= 32;

		public const int		  AR_DATA_IDX_NEW_HMI_FILENAME		= 0;
		public const int		  AR_DATA_IDX_NEW_HMI_FILESIZE		= 1;
		public const int		  AR_DATA_IDX_NEW_POLL_TIMEOUT		= 2;
		public const int		  AR_DATA_IDX_NEW_FIRMWARE_FILENAME	= 3;
		public const int		  AR_DATA_IDX_NEW_FIRMWARE_FILESIZE	= 4;
		public const int		  AR_DATA_IDX_SET_PAGE				= 5;

		public const int		  FIONREAD							= 1074030207;

		/// <summary>
		/// These counters only add a numeric suffix to thread names, so threads created after a
		/// reconnect are told apart in the log, e.g. Receiver0 and then Receiver1.
		/// </summary>
		private int					m_ReconnectionThreadCount = 0;
		private int					m_ReceiverCount = 0;
		private int					m_TransmitterCount = 0;
		private int					m_TimeoutCount= 0;

		/// <summary>
		/// Callbacks attached to asynchronous SE, AE, EX, DC and DM messages; set through
		/// SetResponseCallbacks. While it is null, SendAsync gives those messages the default
		/// m_callbacks instead.
		/// </summary>
		private ITECPResponseCallback		m_TECPResponseCallbacks = null;
		private ITECPErrorCallback			m_ErrorCallback;

		/// <summary>
		/// Non-generic queue of TECPTransmitMessage objects waiting for the Transmitter thread.
		/// Every reader and writer locks its SyncRoot, because caller threads enqueue while the
		/// Transmitter and ClearTramsmitterList dequeue.
		/// </summary>
		private Queue				m_TECPMessageQueue;
		/// <summary>
		/// Messages already written to the socket and still awaiting a reply, guarded by
		/// m_TransListLock. The Receiver removes an entry when its reply arrives, TimeoutThread
		/// moves expired entries out, and Disconnect releases and clears the rest.
		/// </summary>
		private List<TECPTransmitMessage>			m_TECPTransmittedList;
		/// <summary>
		/// Staging list used only by TimeoutThread: expired messages are moved here under
		/// m_TransListLock and then reported under m_TimeoutHistoryLock, so neither lock is held
		/// for both steps.
		/// </summary>
		private List<TECPTransmitMessage>			m_TECPTimeoutList;

		/// <summary>
		/// Ring buffer of the last 100 timed-out message IDs. When a reply arrives for an ID no
		/// longer in the transmitted list, the Receiver looks here; a hit marks the slot -1 and the
		/// late reply is dropped without raising MESSAGEID_ERROR.
		/// </summary>
		private const	int			MAX_TIMEOUT_HISTORY = 100;
		private int					m_TimeoutHistoryIndex;
		private int[]				m_TECPTimeoutHistory = new int[MAX_TIMEOUT_HISTORY];
		private Object				m_TimeoutHistoryLock = new Object();
		private Object				m_TransListLock = new Object();

		/// <summary>
		/// True while the Transmitter is holding a message it dequeued, false once it finds the
		/// queue empty; IsTransmitBussy reports it and ClearTramsmitterList resets it.
		/// </summary>
		private bool				m_TransmitBusy = false;

		/// <summary>
		/// Held by the Transmitter around each send and briefly by Disconnect while it signals
		/// m_TransmitEvent, so the wake-up cannot land in the middle of a message being written.
		/// </summary>
		private Object				m_TransmitterThreadLock = new Object();
		/// <summary>
		/// Default callbacks set by SetCallbacks. SendAsync copies them into any queued message
		/// that has no callbacks of its own.
		/// </summary>
		private ITECPResponseCallback m_callbacks;

		/// <summary>
		/// Tick length of TimeoutThread in milliseconds. Connect replaces it with a quarter of the
		/// poll timeout the server returns, e.g. 2000 ms gives 500 ms, and polls use it multiplied
		/// by m_TimeoutMultiplier as their own timeout.
		/// </summary>
		private ulong				m_timeoutGranularity = 100;
		/// <summary>
		/// Auto-reset event that wakes the Transmitter when it is idle; each Set releases one wait
		/// and then clears itself, so several Sets before a wait count as one.
		/// </summary>
		private AutoResetEvent		m_TransmitEvent = new AutoResetEvent(false);

		/// <summary>
		/// This variable holds the current list of selected items. This
		/// is needed as it is possible to change the value of a particular
		/// item but not the format of one (e.g. int to string data would not
		/// be allowed)
		/// </summary>
		private List<DataItem> m_CurrentSelectedCommandLists = new List<DataItem>();
		/// <summary>
		/// Epoch for DF_TIME values: SendToServer encodes a time as whole seconds since this date,
		/// e.g. 1970-01-02 00:00 becomes 86400.
		/// </summary>
		private DateTime m_StartDate = new DateTime(1970, 1, 1);

		/// <summary>
		/// Replaced on every Connect and set to null by Disconnect; the Receiver uses its
		/// underlying Client socket in Socket.Select.
		/// </summary>
		public System.Net.Sockets.TcpClient m_TCPClient;

		/// <summary>
		/// One stream shared by both directions: the Transmitter writes whole messages to it and
		/// the Receiver reads from it through a BinaryReader.
		/// </summary>
		private NetworkStream				m_ConnectionStream;

		/// <summary>
		/// Each worker thread sets its own field to null when it exits; Disconnect waits until all
		/// three fields are null before returning.
		/// </summary>
		private Thread						m_ReceiverThread;
		private Thread						m_TransmitterThread;
		private Thread						m_TimeoutThread;

		/// <summary>
		/// Incremented by the Transmitter for every message it sends, including ones that expect no
		/// reply, and reset to 0 by Connect. TimeoutThread compares it between ticks to detect an
		/// idle link.
		/// </summary>
		private int							m_MessageId;

		/// <summary>
		/// Request templates indexed by CommandIndex. Command methods build their messages with new
		/// Command(template) and set values on that instead of on the template itself.
		/// </summary>
		private Command[]					m_Commands;
		private bool						_m_connected;
		/// <summary>
		/// When true, TimeoutThread stops sending idle polls and does not call ErrorOccurred for
		/// timeouts, though timed-out messages still get TIMEOUT_ERROR.
		/// </summary>
		public bool							m_ignore_timeouts = false;


		/// <summary>
		/// Maps each two-letter response ID (lower case, e.g. "vg") to an array of allowed reply
		/// layouts; the Receiver picks the first layout whose item count and formats match the
		/// decoded reply.
		/// </summary>
		private Hashtable					m_correctResp;

		private bool						m_UseLogging;

		/// <summary>
		/// Prevents Reconnect from starting a second reconnection thread while one is running;
		/// doReconnect clears it when it succeeds or gives up.
		/// </summary>
		private bool						m_Reconnecting = false;
		private Thread						m_ReconnectThread;

		private IJalvadorReconnectionListener	m_Listener;

		public int							m_Port = 0;
		public string						m_LocalIPAddress = null;
		public string						m_RemoteIPAddress = null;
		/// <summary>
		/// Worked out in Connect and sent in the IN message, together with the window size and
		/// configuration CRC.
		/// </summary>
		private int							m_Platform;
		private int							m_WindowsVersion;

		/// <summary>
		/// Number of variable rows asked for per LV message. A listing asks for indexes start to
		/// start + chunk - 1, so the default of 10 requests 0..9 first; SetVarListChunkSize refuses
		/// values above 20.
		/// </summary>
		private uint						m_VarListChunkSize = DEF_VAR_LIST_CHUNK_SIZE;
		private const int					MAX_VAR_LIST_CHUNK_SIZE = 20;
		private const int					DEF_VAR_LIST_CHUNK_SIZE = 10;

		/// <summary>
		/// Reusable encode buffers, touched only by SendToServer on the Transmitter thread; their
		/// m_Index is reset at the start of each message, so one buffer pair serves every send.
		/// </summary>
		private TECPStream					data = new TECPStream(100);
		private TECPStream					hdr = new TECPStream(Constants.SL_MESSAGE_HDR, false);

		/// <summary>
		/// Callbacks for AR messages, set through setARCallBack; while null, SendAsync substitutes
		/// the default m_callbacks.
		/// </summary>
		private ITECPResponseCallback		m_ARCallback = null;

		/// <summary>
		/// Scales the idle poll's timeout: with a 500 ms granularity and the default multiplier of
		/// 3, a poll times out after 1500 ms.
		/// </summary>
		uint							m_TimeoutMultiplier;
		/// <summary>
		/// Local TECPServer kept up to date with the HMI file name and size, poll timeout, variable
		/// information, parameter blocks and HMI page learnt through this client.
		/// </summary>
		private TECPServer				server = new TECPServer();

		/// <summary>
		/// Set once by ShutDown and never cleared here; volatile so every thread's loop sees it
		/// promptly. It also makes m_connected read false.
		/// </summary>
		private volatile bool			m_ShutDown = false;
		/// <summary>
		/// Configuration CRC from the last Connect, reused by doReconnect so reconnections send the
		/// same value.
		/// </summary>
		private int						m_ConfigCRC = 0;

		/// <summary>
		/// Reads false after ShutDown even if the socket is still open, so every command method
		/// then returns CONNECT_ERROR; the setter writes only the underlying flag.
		/// </summary>
		public bool m_connected
		{
			get { return _m_connected && !m_ShutDown; }
			set { _m_connected = value; }
		}
		public void setARCallBack(ITECPResponseCallback callback)
		{
			m_ARCallback = callback;
		}
		/// <summary>
		/// Convenience constructor: logging off and a timeout multiplier of 3.
		/// </summary>
		public TECPClient(ITECPErrorCallback z_ErrorCallback,
							string localIpAddress, string remoteIpAddress,
							int port)
			: this(z_ErrorCallback, localIpAddress, remoteIpAddress, port, false, 3)
		{
		}

		/// <summary>
		/// Stores the connection settings and builds the command and response tables; no socket is
		/// opened until Connect.
		/// </summary>
		public TECPClient(ITECPErrorCallback z_ErrorCallback,
							string localIpAddress, string remoteIpAddress,
							int port, bool useLogging, uint TimeoutMultiplier)
		{
			m_Port = port;
			m_LocalIPAddress = localIpAddress;
			m_RemoteIPAddress = remoteIpAddress;
			m_connected = false;
			m_TECPResponseCallbacks = null;
			m_UseLogging = useLogging;
			m_ErrorCallback = z_ErrorCallback;
			InitCommands();
			m_TECPMessageQueue = new Queue();
			m_TECPTransmittedList = new List<TECPTransmitMessage>();
			m_TECPTimeoutList = new List<TECPTransmitMessage>();
			m_TimeoutMultiplier = TimeoutMultiplier;
		}

		/// <summary>
		/// Sends IN, the first message after connecting. Items 0 to 3 already hold version
		/// constants written into the template by InitCommands. A synchronous reply supplies the
		/// HMI file name, file size and poll timeout, which go into z_Result in that order and into
		/// the local server.
		/// </summary>
		public TECPErrorCode Init(ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout, int z_Platform, int z_WindowsVersion, short z_WindowHeight, short z_WindowWidth, int z_ConfigCRC, string z_IPAddress)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			// Copying the template keeps the per-call values below out of m_Commands, so the next
			// IN starts from the same version-only template.
			Command cmd = new Command(m_Commands[(int)CommandIndex.IN]);

			cmd.m_DataItem[4].Value       = z_Platform.ToString();
			cmd.m_DataItem[5].Value       = z_WindowsVersion.ToString();
			// Height goes in the low 16 bits and width in the high 16 bits: height 480 and width
			// 640 give 480 | (640 << 16) = 41943520, sent as a DF_INT32.
			cmd.m_DataItem[6].Value       = ((ushort)z_WindowHeight | ((ushort)z_WindowWidth << 16)).ToString();
			cmd.m_DataItem[7].Value       = z_ConfigCRC.ToString();
			cmd.m_DataItem[8].Value       = z_IPAddress;

			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			// Here, as in several other methods, callbacks are attached only on the asynchronous
			// path. A synchronous reply then has no callback, so the Receiver stores it in
			// m_result and sets m_SyncEvent itself.
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_initCallback);
				return SendAsync(transMsg);
			}
			TECPErrorCode err = SendSync(transMsg);
			// m_result is filled only on a successful reply; after an "er" reply or a timeout it
			// stays null and z_Result is left unchanged.
			if (err == TECPErrorCode.NO_ERROR && transMsg.m_result != null)
			{
				if (z_Result == null)
				{
					z_Result = new ArrayList();
				}
				z_Result.Clear();
				z_Result.Add(transMsg.m_result.m_data[6].m_Value);
				z_Result.Add(transMsg.m_result.m_data[7].m_Value);
				z_Result.Add(transMsg.m_result.m_data[8].m_Value);
				// The casts depend on the "in" reply layout: item 6 is a string, items 7 and 8 are
				// 32-bit integers.
				server.HMIFileName = (string) z_Result[0];
				server.HMIFileSize = (int) z_Result[1];
				server.PollTimeout = (int) z_Result[2];
			}
			return err;
		}

		/// <summary>
		/// Sends SE with an error number, message text, program name and program number; the "se"
		/// reply carries no data.
		/// </summary>
		public TECPErrorCode SetError(double z_Number, string z_Message,
										string z_ProgramName, int z_ProgramNumber,
										SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd = new Command(m_Commands[(int)CommandIndex.SE]);

			cmd.m_DataItem[0].Value         = z_Number.ToString();
			cmd.m_DataItem[1].Value         = z_Message;
			cmd.m_DataItem[2].Value         = z_ProgramName;
			cmd.m_DataItem[3].Value         = z_ProgramNumber.ToString();

			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_TECPResponseCallbacks);
				return SendAsync(transMsg);
			}
			return SendSync(transMsg);
		}

		/// <summary>
		/// Sends AE with an ID, an event number and a data string; the reply carries no data.
		/// </summary>
		public TECPErrorCode ActionEvent(double z_ID, double z_Event, string z_Data,
										SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd = new Command(m_Commands[(int)CommandIndex.AE]);

			cmd.m_DataItem[0].Value         = z_ID.ToString();
			cmd.m_DataItem[1].Value         = z_Event.ToString();
			cmd.m_DataItem[2].Value         = z_Data;

			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_TECPResponseCallbacks);
				return SendAsync(transMsg);
			}
			return SendSync(transMsg);
		}

		/// <summary>
		/// Sends EX with a command string; a synchronous call returns the single string value of
		/// the "ex" reply as the only entry in z_Return.
		/// </summary>
		public TECPErrorCode Execute(string z_Command, ref ArrayList z_Return,
									SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd = new Command(m_Commands[(int)CommandIndex.EX]);

			cmd.m_DataItem[0].Value    = z_Command;

			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_TECPResponseCallbacks);
				return SendAsync(transMsg);
			}
			TECPErrorCode err = SendSync(transMsg);
			if (err == TECPErrorCode.NO_ERROR)
			{
				if (z_Return == null)
				{
					z_Return = new ArrayList();
				}
				z_Return.Clear();
				z_Return.Add(transMsg.m_result.m_data[0].m_Value);
			}
			return err;
		}

		/// <summary>
		/// Wrapper around the overload below that drops the gotFile flag and only logs when the
		/// server reported an identical file.
		/// </summary>
		public TECPErrorCode FileGet(bool z_CRCSent, int z_CRC, string z_FileName, string z_ToFileName, ITECPFileTransCallback z_FileTransCallback,
										SyncMode z_SyncMode, ulong z_Timeout)
		{

			bool gotFile = false;

			TECPErrorCode err = FileGet(z_CRCSent,
										z_CRC,
										z_FileName,
										z_ToFileName,
										out gotFile,
										z_FileTransCallback,
										z_SyncMode,
										z_Timeout);

			if ((err == TECPErrorCode.NO_ERROR) && (!gotFile))
			{
				JalvadorLogger.WriteLine("Didn't get the file due to CRC match");
			}


			return err;
		}

		/// <summary>
		/// Starts a block-by-block download into a temporary file that FileGetCallback later moves
		/// to z_ToFileName. The callback is attached for both modes, so a synchronous call keeps
		/// waiting until the callback sets m_SyncEvent after the last block, a CRC match or an
		/// abort. z_fileGot comes out true unless the server said the files match.
		/// </summary>
		public TECPErrorCode FileGet(bool z_CRCSent, int z_CRC, string z_FileName, string z_ToFileName, out bool z_fileGot, ITECPFileTransCallback z_FileTransCallback,
										SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				z_fileGot = false;
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd = new Command(m_Commands[(int)CommandIndex.FG]);

			// "-1" is not "True" or "False", so the DF_BOOL encoder parses it and casts it to
			// byte, giving 0xFF in the default unchecked context; "0" gives 0.
			cmd.m_DataItem[0].Value = (z_CRCSent == true) ? "-1" : "0";
			cmd.m_DataItem[1].Value = z_CRC.ToString();
			cmd.m_DataItem[3].Value = z_FileName;

			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

			transMsg.SetExtra(z_ToFileName);

			// Path.GetTempFileName creates an empty file, so it can be opened with FileMode.Open;
			// blocks are appended to this stream as they arrive.
			transMsg.m_FileData.m_WriteFilename = Path.GetTempFileName();
			transMsg.m_FileData.m_WriteFileStream = new FileStream(transMsg.m_FileData.m_WriteFilename, FileMode.Open, FileAccess.Write, FileShare.Write);
			transMsg.m_FileData.m_FileCRCEqual = false;
			cmd.m_DataItem[2].Value = "0";
			// The same message object, with this temp stream, destination name in m_extra and
			// block count, is reused for every later FH request of this transfer.
			transMsg.SetCallbacks(m_fileGetCallback);
			transMsg.m_FileGetBlockCount = 0;
			transMsg.m_FileGetUserCallback = z_FileTransCallback;
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				z_fileGot = false;
				return SendAsync(transMsg);
			}

			TECPErrorCode err = SendSync(transMsg);
			// Read after the wait, when FileGetCallback has had its chance to set m_FileCRCEqual
			// on a matching-CRC reply.
			z_fileGot = !transMsg.m_FileData.m_FileCRCEqual;
			return err;
		}

		/// <summary>
		/// Continues a download: swaps the message's command for FH carrying the handles from the
		/// previous reply and queues the same message, so the temp stream, destination and
		/// m_SyncEvent of the original caller carry over. It is always queued asynchronously; a
		/// blocking caller is still waiting on the first message's event.
		/// </summary>
		private TECPErrorCode FileGetNextBlock(int z_ClientHandle, int z_ServerHandle,
											 SyncMode z_SyncMode, ulong z_Timeout, string z_ToFileName,
											 TECPTransmitMessage transMsg)
		{
			if (transMsg == null)
			{
				return TECPErrorCode.READFILE_ERROR;
			}

			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.FH]);
			cmd.m_DataItem[0].Value = z_ClientHandle.ToString();
			cmd.m_DataItem[1].Value = z_ServerHandle.ToString();
			// Replacing m_cmd also changes the command the Receiver's timeout and callback paths
			// see for this message from now on.
			transMsg.m_cmd = cmd;
			transMsg.SetExtra(z_ToFileName);
			transMsg.SetCallbacks(m_fileGetNextBlockCallback);
			return SendAsync(transMsg);
		}

		/// <summary>
		/// Sends FA to abort a transfer identified by the client and server handles;
		/// FileAbortCallback releases a synchronous caller.
		/// </summary>
		public TECPErrorCode FileAbort(int z_ClientHandle, int z_ServerHandle,
										SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}
			Command cmd    = new Command(m_Commands[(int)CommandIndex.FA]);
			cmd.m_DataItem[0].Value = z_ClientHandle.ToString();
			cmd.m_DataItem[1].Value = z_ServerHandle.ToString();
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			transMsg.SetCallbacks(m_fileAbortCallback);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				return SendAsync(transMsg);
			}
			return SendSync(transMsg);
		}

		/// <summary>
		/// Starts an upload. The source stream is opened first; if that fails nothing is queued and
		/// READFILE_ERROR is returned. SendToServer reads one block from the stream per message and
		/// closes it at end of file, and FileSendCallback keeps issuing FT messages while the
		/// stream is still open.
		/// </summary>
		public TECPErrorCode FileSend(string z_SourceFileName, string z_DestFileName,
										SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.FS]);
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

			transMsg.m_FileData.m_ReadFilename = z_SourceFileName;
			try
			{
				transMsg.m_FileData.m_ReadFileStream = new FileStream(transMsg.m_FileData.m_ReadFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			catch (Exception)
			{
				if (transMsg.m_FileData.m_ReadFileStream != null)
				{
					transMsg.m_FileData.m_ReadFileStream.Close();
					transMsg.m_FileData.m_ReadFileStream = null;
				}
				return TECPErrorCode.READFILE_ERROR;
			}

			// Item 1 is the client handle, 0 on the first call; item 3 is the timestamp as text,
			// which SendToServer parses back with DateTime.Parse before encoding it as seconds
			// since 1970.
			transMsg.m_cmd.m_DataItem[0].Value   = z_DestFileName;
			transMsg.m_cmd.m_DataItem[1].Value   = "0";
			FileInfo fileInfo = new FileInfo(transMsg.m_FileData.m_ReadFilename);
			transMsg.m_cmd.m_DataItem[2].Value   = ((int)fileInfo.Attributes).ToString();
			transMsg.m_cmd.m_DataItem[3].Value   = fileInfo.LastWriteTime.ToString();
			// EOF is only a placeholder: SendToServer overwrites its value byte once it knows
			// whether the block just read reached the end of the file.
			transMsg.m_cmd.m_DataItem[4].Value   = "1";
			transMsg.SetCallbacks(m_fileSendCallback);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				return SendAsync(transMsg);
			}

			return SendSync(transMsg);
		}

		/// <summary>
		/// Sends the next block of an upload as FT on the same message, so the read stream
		/// continues from where the previous block stopped. Always queued asynchronously; a
		/// blocking caller waits on the original event.
		/// </summary>
		public TECPErrorCode FileSendNextBlock(int z_ClientHandle, int z_ServerHandle,
												SyncMode z_SyncMode, ulong z_Timeout,
												TECPTransmitMessage transMsg)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.FT]);
			cmd.m_DataItem[0].Value = z_ClientHandle.ToString();
			cmd.m_DataItem[1].Value = z_ServerHandle.ToString();
			// Placeholder EOF value, rewritten by the DF_RAW handling in SendToServer.
			cmd.m_DataItem[2].Value = "0";
			transMsg.m_cmd = cmd;
			transMsg.SetCallbacks(m_fileSendCallback);
			return SendAsync(transMsg);
		}

		/// <summary>
		/// Requests a directory listing with FL. The caller's list travels in m_extra;
		/// FileListCallback clears it on the first reply, appends each block's entries and sends FM
		/// until the server reports end of listing. A synchronous call hands back the accumulated
		/// list.
		/// </summary>
		public TECPErrorCode FileList(int z_ShortFormat, string z_Wildcard, int z_Flags,
									ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.FL]);
			cmd.m_DataItem[0].Value = z_ShortFormat.ToString();
			cmd.m_DataItem[1].Value = "0";
			cmd.m_DataItem[2].Value = z_Wildcard;
			cmd.m_DataItem[3].Value = z_Flags.ToString();
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			transMsg.m_extra = z_Result;
			transMsg.SetCallbacks(m_fileListCallback);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				return SendAsync(transMsg);
			}
			TECPErrorCode err = SendSync(transMsg);
			if (err == TECPErrorCode.NO_ERROR)
			{
				z_Result = (ArrayList) transMsg.m_extra;
			}
			return err;
		}

		/// <summary>
		/// Asks for the next block of a listing with FM, reusing the message so m_extra keeps
		/// collecting entries and the original caller stays blocked on the same event.
		/// </summary>
		public TECPErrorCode FileListNext(int z_ClientHandle, int z_ServerHandle, SyncMode z_SyncMode,
									ulong z_Timeout, TECPTransmitMessage transMsg)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.FM]);
			cmd.m_DataItem[0].Value = z_ClientHandle.ToString();
			cmd.m_DataItem[1].Value = z_ServerHandle.ToString();
			transMsg.m_cmd = cmd;
			transMsg.SetCallbacks(m_fileListCallback);
			return SendAsync(transMsg);
		}

		/// <summary>
		/// Sends FD; with no callback on the synchronous path the Receiver signals completion
		/// directly.
		/// </summary>
		public TECPErrorCode FileDelete(string z_FileName, SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.FD]);
			cmd.m_DataItem[0].Value = z_FileName;
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_fileDeleteCallback);
				return SendAsync(transMsg);
			}
			return SendSync(transMsg);
		}

		public TECPErrorCode FileRename(string z_SrcFileName, string z_DstFileName,
										SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.FR]);
			cmd.m_DataItem[0].Value = z_SrcFileName;
			cmd.m_DataItem[1].Value = z_DstFileName;
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			transMsg.SetCallbacks(m_fileRenameCallback);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				return SendAsync(transMsg);
			}
			return SendSync(transMsg);
		}

		/// <summary>
		/// bool.ToString gives "True" or "False", which the DF_BOOL encoder turns into byte 1 or 0.
		/// </summary>
		public TECPErrorCode FileCopy(bool z_Overwrite, string z_SrcFileName, string z_DstFileName,
										SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.FC]);
			cmd.m_DataItem[0].Value = z_Overwrite.ToString();
			cmd.m_DataItem[1].Value = z_SrcFileName;
			cmd.m_DataItem[2].Value = z_DstFileName;
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_fileCopyCallback);
				return SendAsync(transMsg);
			}
			return SendSync(transMsg);
		}

		public TECPErrorCode DirectoryChange(string z_DirName, SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.DC]);
			cmd.m_DataItem[0].Value = z_DirName;
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_TECPResponseCallbacks);
				return SendAsync(transMsg);
			}
			return SendSync(transMsg);
		}

		public TECPErrorCode DirectoryMake(string z_DirName, SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.DM]);
			cmd.m_DataItem[0].Value = z_DirName;
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_TECPResponseCallbacks);
				return SendAsync(transMsg);
			}
			return SendSync(transMsg);
		}

		/// <summary>
		/// Sends VS. The Value item allows two formats, number or string, and SelectedDataFormat
		/// chooses which one is encoded; the value is turned to text here and parsed back by
		/// SendToServer, e.g. 2.5 becomes "2.5" and then a DF_NUMBER.
		/// </summary>
		public TECPErrorCode VarSet(string z_Name, string z_Program, int z_ProcessNumber,
										object z_Value, DataFormat z_Format,
									SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.VS]);
			cmd.m_DataItem[0].Value = z_Name;
			cmd.m_DataItem[1].Value = z_Program;
			cmd.m_DataItem[2].Value = z_ProcessNumber.ToString();
			// The format must be chosen before the value is set, since it decides how SendToServer
			// will parse that string.
			cmd.m_DataItem[3].SelectedDataFormat = z_Format;
			cmd.m_DataItem[3].Value = z_Value.ToString();
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_varSetCallback);
				return SendAsync(transMsg);
			}
			return SendSync(transMsg);
		}

		/// <summary>
		/// Numeric overload: the value is boxed and sent as DF_NUMBER.
		/// </summary>
		public TECPErrorCode VarSet(string z_Name, string z_Program, int z_ProcessNumber,
									double z_Value, SyncMode z_SyncMode, ulong z_Timeout)
		{
			return VarSet(z_Name, z_Program, z_ProcessNumber,
							 z_Value, DataFormat.DF_NUMBER, z_SyncMode, z_Timeout);
		}

		/// <summary>
		/// String overload: the value is sent as DF_TRIOSTRING.
		/// </summary>
		public TECPErrorCode VarSet(string z_Name, string z_Program, int z_ProcessNumber,
									string z_Value, SyncMode z_SyncMode, ulong z_Timeout)
		{

			return VarSet(z_Name, z_Program, z_ProcessNumber,
							 z_Value, DataFormat.DF_TRIOSTRING, z_SyncMode, z_Timeout);

		}

		/// <summary>
		/// Sends VI for a named variable; the reply carries a single integer data type, which a
		/// synchronous call returns and also records in the local server.
		/// </summary>
		public TECPErrorCode VarInfo(string z_Name, string z_Program, ref ArrayList z_Result,
									SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.VI]);
			cmd.m_DataItem[0].Value = z_Name;
			cmd.m_DataItem[1].Value = z_Program;
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_varInfoCallback);
				return SendAsync(transMsg);
			}
			TECPErrorCode err = SendSync(transMsg);
			if (err == TECPErrorCode.NO_ERROR && transMsg.m_result != null && transMsg.m_result.m_data.Length > 0)
			{
				if (z_Result == null)
				{
					z_Result = new ArrayList();
				}
				z_Result.Clear();
				z_Result.Add(transMsg.m_result.m_data[0].m_Value);
				// The cast to int matches the "vi" reply layout, whose only item is a DF_INT32.
				server.SetVariableInfo(z_Name, z_Program, (int) transMsg.m_result.m_data[0].m_Value);
			}
			return err;
		}

		/// <summary>
		/// Sends VG. The response table holds two "vg" layouts, one string and one number, so
		/// z_Result's single entry is whichever type the server sent.
		/// </summary>
		public TECPErrorCode VarGet(string z_Name, string z_Program, int z_ProcessNumber,
									ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout)
		{
			TECPErrorCode err = TECPErrorCode.NO_ERROR;

			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.VG]);
			cmd.m_DataItem[0].Value = z_Name;
			cmd.m_DataItem[1].Value = z_Program;
			cmd.m_DataItem[2].Value = z_ProcessNumber.ToString();
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_varGetCallback);
				return SendAsync(transMsg);
			}
			err = SendSync(transMsg);
			if (err == TECPErrorCode.NO_ERROR && transMsg.m_result != null)
			{
				if (z_Result == null)
				{
					z_Result = new ArrayList();
				}
				z_Result.Clear();
				z_Result.Add(transMsg.m_result.m_data[0].m_Value);
			}
			return err;
		}

		/// <summary>
		/// Sends LP; ListProgsCallback is attached for both modes and appends one TECPProgData per
		/// row to the list carried in m_extra, which a synchronous call returns.
		/// </summary>
		public TECPErrorCode ListProgs(ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout)
		{
			TECPErrorCode err = TECPErrorCode.NO_ERROR;

			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.LP]);
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			transMsg.SetCallbacks(m_listProgsCallback);
			transMsg.m_extra = z_Result;
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				return SendAsync(transMsg);
			}
			err = SendSync(transMsg);
			if (err == TECPErrorCode.NO_ERROR)
			{
				z_Result = (ArrayList) transMsg.m_extra;
			}
			return err;
		}

		/// <summary>
		/// Sends LR without a dedicated callback, so a synchronous reply lands in m_result and is
		/// unpacked here: each row of the array holds a number, a name and another number, turned
		/// into one TECPProcData.
		/// </summary>
		public TECPErrorCode ListProcs(ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout)
		{
			TECPErrorCode err = TECPErrorCode.NO_ERROR;

			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.LR]);
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			transMsg.m_extra = z_Result;
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				return SendAsync(transMsg);
			}
			err = SendSync(transMsg);
			if (err == TECPErrorCode.NO_ERROR)
			{
				z_Result = new ArrayList();
				// Row fields are converted through ToString and int.Parse, so a row whose numeric
				// fields are not integers throws here on the caller's thread.
				for (int i = 0; i < transMsg.m_result.m_data[0].m_ListItems.Length; i++)
				{
					z_Result.Add(new TECPProcData(int.Parse(transMsg.m_result.m_data[0].m_ListItems[i][0].m_Value.ToString()),
													   transMsg.m_result.m_data[0].m_ListItems[i][1].m_Value.ToString(),
													   int.Parse(transMsg.m_result.m_data[0].m_ListItems[i][2].m_Value.ToString())));
				}
			}
			return err;
		}

		/// <summary>
		/// Only the upper bound of 20 is checked; the new size affects the next LV request and any
		/// later ListVarsNext step.
		/// </summary>
		public TECPErrorCode SetVarListChunkSize(uint z_VarListChunkSize)
		{
			if (z_VarListChunkSize > MAX_VAR_LIST_CHUNK_SIZE)
			{
				return TECPErrorCode.INVALID_CHUNK_SIZE;
			}
			m_VarListChunkSize = z_VarListChunkSize;
			return TECPErrorCode.NO_ERROR;
		}

		/// <summary>
		/// Starts a chunked variable listing: the first LV asks for rows 0 to chunk size - 1, e.g.
		/// 0..9 for the default of 10, and VarListCallback keeps requesting further chunks while
		/// full chunks come back.
		/// </summary>
		public TECPErrorCode ListVars(string z_ProgName, ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout)
		{
			TECPErrorCode err = TECPErrorCode.NO_ERROR;

			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.LV]);
			cmd.m_DataItem[0].Value = z_ProgName;
			cmd.m_DataItem[1].Value = "0";
			// The end index is inclusive, hence chunk size minus 1.
			cmd.m_DataItem[2].Value = ((int)m_VarListChunkSize - 1).ToString();
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			transMsg.SetCallbacks(m_varListCallback);
			transMsg.m_extra = z_Result;
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				return SendAsync(transMsg);
			}
			err = SendSync(transMsg);
			if (err == TECPErrorCode.NO_ERROR)
			{
				z_Result = (ArrayList) transMsg.m_extra;
			}
			return err;
		}

		/// <summary>
		/// Moves the LV window of an ongoing listing forward by the chunk size and re-queues the
		/// same message, so rows keep accumulating in m_extra: 0..9 becomes 10..19. Always
		/// asynchronous.
		/// </summary>
		private TECPErrorCode ListVarsNext(TECPTransmitMessage z_TransMsg)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			// Both indexes are read back from the message's own items, so each step builds on the
			// previous window rather than on a counter.
			int startIdx = int.Parse(z_TransMsg.m_cmd.m_DataItem[1].Value) + (int) m_VarListChunkSize;
			int endIdx = int.Parse(z_TransMsg.m_cmd.m_DataItem[2].Value) + (int) m_VarListChunkSize;
			z_TransMsg.m_cmd.m_DataItem[1].Value = startIdx.ToString();
			z_TransMsg.m_cmd.m_DataItem[2].Value = endIdx.ToString();

			return SendAsync(z_TransMsg);
		}

		public TECPErrorCode ParamBlockP0(uint z_blockNumber, uint z_type, string z_progName, int z_processNumber,
										 ArrayList z_Items, SyncMode z_SyncMode, ulong z_Timeout)
		{
			return ParamBlockDefineAppend(z_blockNumber, z_type, z_progName, z_processNumber,
											     z_Items, z_SyncMode, z_Timeout, true);
		}

		public TECPErrorCode ParamBlockP1(uint z_blockNumber, uint z_type, string z_progName, int z_processNumber,
										 ArrayList z_Items, SyncMode z_SyncMode, ulong z_Timeout)
		{
			return ParamBlockDefineAppend(z_blockNumber, z_type, z_progName, z_processNumber,
											    z_Items, z_SyncMode, z_Timeout, false);
		}


		/// <summary>
		/// Reports the client's status to the server as a message that expects no reply: it is
		/// always queued asynchronously with no timeout, so z_SyncMode and z_Timeout have no effect
		/// and NO_ERROR means only that it was queued.
		/// </summary>
		public TECPErrorCode CurrentStatus(int z_currStatus, int z_AssocDataInt, string z_AssocDataString,
									SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.CS]);
			cmd.m_DataItem[0].Value = z_currStatus.ToString();
			cmd.m_DataItem[1].Value = z_AssocDataInt.ToString();
			cmd.m_DataItem[2].Value = z_AssocDataString;
			cmd.m_DataItem[2].SelectedDataFormat = DataFormat.DF_TRIOSTRING;
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, SyncMode.ASYNC, 0);
			// With m_noResponse set the Transmitter does not add the message to
			// m_TECPTransmittedList, so it can neither time out nor be matched to a reply.
			transMsg.m_noResponse = true;
			return SendAsync(transMsg);
		}

		/// <summary>
		/// Sends AR with the request bitmask built from the AR_ flags; always asynchronous with no
		/// timeout, and any reply goes to m_ARCallback.
		/// </summary>
		public TECPErrorCode AsyncRequest(int z_ARMask, SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.AR]);
			cmd.m_DataItem[0].Value = z_ARMask.ToString();
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, SyncMode.ASYNC, 0);
			transMsg.SetCallbacks(m_ARCallback);
			return SendAsync(transMsg);
		}

		/// <summary>
		/// Builds a P0 (define) or P1 (append) message from P0P1CommandData. The type chooses the
		/// layout of item 1, and the item list becomes item 2 as strings for types 0, 1 and 4 or as
		/// integers and ranges for types 2 and 3. A type above 4 matches neither switch, so items 1
		/// and 2 keep their template contents.
		/// </summary>
		private TECPErrorCode ParamBlockDefineAppend(uint z_blockNumber, uint z_type, string z_progName, int z_processNumber,
										  ArrayList z_Items, SyncMode z_SyncMode, ulong z_Timeout, bool z_Define)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd	= new Command(z_Define ?
								m_Commands[(int)CommandIndex.P0] :
								m_Commands[(int)CommandIndex.P1]);

			cmd.m_DataItem[0].Value = z_blockNumber.ToString();
			cmd.m_DataItem[0].SelectedDataFormat = DataFormat.DF_INT32;

			// Item 1 is a list; its Value holds the number of elements SendToServer writes: 1 for
			// the bare type, 3 for type, program name and process number.
			switch (z_type)
			{
				case 0:
				case 1:
				case 2:
				case 3:
					// m_SelectedListFormatIdx selects which alternative list layout of the data
					// item is encoded.
					cmd.m_DataItem[1].m_SelectedListFormatIdx = 0;
					cmd.m_DataItem[1].m_ListFormatOptions[0].m_ListItems[0].Value = z_type.ToString();
					cmd.m_DataItem[1].m_ListFormatOptions[0].m_ListItems[0].SelectedDataFormat = DataFormat.DF_INT32;
					cmd.m_DataItem[1].Value = "1";
					break;
				case 4:
					cmd.m_DataItem[1].m_SelectedListFormatIdx = 1;
					cmd.m_DataItem[1].m_ListFormatOptions[1].m_ListItems[0].Value = z_type.ToString();
					cmd.m_DataItem[1].m_ListFormatOptions[1].m_ListItems[0].SelectedDataFormat = DataFormat.DF_INT32;
					cmd.m_DataItem[1].m_ListFormatOptions[1].m_ListItems[1].Value = z_progName;
					cmd.m_DataItem[1].m_ListFormatOptions[1].m_ListItems[1].SelectedDataFormat = DataFormat.DF_TRIOSTRING;
					cmd.m_DataItem[1].m_ListFormatOptions[1].m_ListItems[2].Value = z_processNumber.ToString();
					cmd.m_DataItem[1].m_ListFormatOptions[1].m_ListItems[2].SelectedDataFormat = DataFormat.DF_INT32;
					cmd.m_DataItem[1].Value = "3";
					break;
			}

			// z_Items are written into consecutive list slots and their count becomes the item's
			// Value, so z_Items must not be longer than the list slots available in the template.
			switch (z_type)
			{
				case 0:
				case 1:
				case 4:
					cmd.m_DataItem[2].m_SelectedListFormatIdx = 1;
					for (int i = 0; i < z_Items.Count; i++)
					{
						cmd.m_DataItem[2].m_ListFormatOptions[1].m_ListItems[i].Value = (string)z_Items[i];
						cmd.m_DataItem[2].m_ListFormatOptions[1].m_ListItems[i].SelectedDataFormat = DataFormat.DF_TRIOSTRING;
					}
					cmd.m_DataItem[2].Value = z_Items.Count.ToString();
					break;
				case 2:
				case 3:
					// An int element is sent as DF_INT32; any other element is cast to string and
					// sent as DF_RANGE, which must look like "3..7".
					cmd.m_DataItem[2].m_SelectedListFormatIdx = 0;
					for (int i = 0; i < z_Items.Count; i++)
					{
						if (z_Items[i] is int)
						{
							cmd.m_DataItem[2].m_ListFormatOptions[0].m_ListItems[i].Value = z_Items[i].ToString();
							cmd.m_DataItem[2].m_ListFormatOptions[0].m_ListItems[i].SelectedDataFormat = DataFormat.DF_INT32;
						}
						else
						{
							cmd.m_DataItem[2].m_ListFormatOptions[0].m_ListItems[i].Value = (string)z_Items[i];
							cmd.m_DataItem[2].m_ListFormatOptions[0].m_ListItems[i].SelectedDataFormat = DataFormat.DF_RANGE;
						}
					}
					cmd.m_DataItem[2].Value = z_Items.Count.ToString();
					break;
			}

			// No callback is attached, so a synchronous reply is handled directly by the Receiver.
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				return SendAsync(transMsg);
			}
			return SendSync(transMsg);
		}

		/// <summary>
		/// Sends P2 for one block; a synchronous call returns the single element count from the
		/// reply.
		/// </summary>
		public TECPErrorCode ParamBlockP2(int z_blockNumber, ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout)
		{
			TECPErrorCode err = TECPErrorCode.NO_ERROR;

			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.P2]);
			cmd.m_DataItem[0].Value = z_blockNumber.ToString();
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				return SendAsync(transMsg);
			}
			err = SendSync(transMsg);
			if (err == TECPErrorCode.NO_ERROR && transMsg.m_result != null)
			{
				if (z_Result == null)
				{
					z_Result = new ArrayList();
				}
				z_Result.Clear();
				z_Result.Add(transMsg.m_result.m_data[0].m_Value);
			}
			return err;
		}

		/// <summary>
		/// Gets the entire contents of the paramblock from the controller
		/// </summary>
		public TECPErrorCode ParamBlockP3(int z_blockNumber, int z_axisType, ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout)
		{
			return ParamBlockGetValues(z_blockNumber, z_axisType, true, ref z_Result, z_SyncMode, z_Timeout);
		}

		/// <summary>
		/// Gets only the changed elements from the paramblock
		/// </summary>
		public TECPErrorCode ParamBlockP4(int z_blockNumber, int z_axisType, ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout)
		{
			return ParamBlockGetValues(z_blockNumber, z_axisType, false, ref z_Result, z_SyncMode, z_Timeout);
		}

		/// <summary>
		/// Gets the paramblock values
		/// </summary>
		public TECPErrorCode ParamBlockGetValues(int z_blockNumber, int z_axisType, bool z_GetAll,
									ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout)
		{
			TECPErrorCode err = TECPErrorCode.NO_ERROR;

			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			// P3 and P4 share one request layout, so only the template chosen here differs between
			// getting all values and getting changed values.
			Command cmd = new Command(m_Commands[(int)(z_GetAll ? CommandIndex.P3 : CommandIndex.P4)]);
			cmd.m_DataItem[0].Value = z_blockNumber.ToString();
			cmd.m_DataItem[1].Value = z_axisType.ToString();
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_varGetCallback);
				return SendAsync(transMsg);
			}
			err = SendSync(transMsg);
			// The reply must hold exactly one item, an array whose rows are pairs of element index
			// and value; each row becomes a TECPParamBlockValue.
			if (err == TECPErrorCode.NO_ERROR && transMsg.m_result != null && transMsg.m_result.m_data != null && transMsg.m_result.m_data.Length == 1)
			{
				z_Result = new ArrayList();
				for (int i = 0; i < transMsg.m_result.m_data[0].m_ListItems.Length; i++)
				{
					z_Result.Add(new TECPParamBlockValue(int.Parse(transMsg.m_result.m_data[0].m_ListItems[i][0].m_Value.ToString()),
														            transMsg.m_result.m_data[0].m_ListItems[i][1]));
				}
			}

			// Runs after every synchronous attempt, successful or not, passing whatever z_Result
			// holds at that point.
			server.SetParameterBlock(z_blockNumber, z_axisType, z_Result);

			return err;
		}

		/// <summary>
		/// Sends P7 for one block. A synchronous reply has two list items; the result holds two
		/// lists, the first with every value in row 0 of the first item and the second with as many
		/// values from row 0 of the second item as its Value gives.
		/// </summary>
		public TECPErrorCode ParamBlockP7(int z_blockNumber, ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout)
		{
			TECPErrorCode err = TECPErrorCode.NO_ERROR;

			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.P7]);
			cmd.m_DataItem[0].Value = z_blockNumber.ToString();
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_varGetCallback);
				return SendAsync(transMsg);
			}
			err = SendSync(transMsg);
			if (err == TECPErrorCode.NO_ERROR)
			{
				z_Result = new ArrayList();
				if (transMsg.m_result != null)
				{
					ArrayList list = new ArrayList();
					// The row length sets the count here, whereas the second list uses the count
					// the server sent in data[1].
					for (int i = 0; i < transMsg.m_result.m_data[0].m_ListItems[0].Length; i++)
					{
						list.Add(transMsg.m_result.m_data[0].m_ListItems[0][i].m_Value);
					}
					z_Result = new ArrayList();
					z_Result.Add(list);
					list = new ArrayList();
					int numItems = int.Parse(transMsg.m_result.m_data[1].m_Value.ToString());
					for (int i = 0; i < numItems; i++)
					{
						list.Add(transMsg.m_result.m_data[1].m_ListItems[0][i].m_Value);
					}
					z_Result.Add(list);
				}
			}
			return err;
		}

		/// <summary>
		/// Sends P8 to delete a block; the "p8" reply carries no data.
		/// </summary>
		public TECPErrorCode ParamBlockP8(int z_blockNumber, SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.P8]);
			cmd.m_DataItem[0].Value = z_blockNumber.ToString();
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_varGetCallback);
				return SendAsync(transMsg);
			}
			return SendSync(transMsg);
		}

		/// <summary>
		/// Sends WC with a channel number and message text.
		/// </summary>
		public TECPErrorCode WriteChannel(int z_ChannelNo, string z_Message, SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.WC]);
			cmd.m_DataItem[0].Value = z_ChannelNo.ToString();
			cmd.m_DataItem[1].Value = z_Message;

			JalvadorLogger.WriteLine("WriteChannel");

			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				transMsg.SetCallbacks(m_varGetCallback);
				return SendAsync(transMsg);
			}
			return SendSync(transMsg);
		}

		/// <summary>
		/// Sends PL, which carries no data. TimeoutThread sends it when no other message went out
		/// during a tick, so the server keeps hearing from the client.
		/// </summary>
		public TECPErrorCode TimeoutPoll(SyncMode z_SyncMode, ulong z_Timeout)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			Command cmd    = new Command(m_Commands[(int)CommandIndex.PL]);
			TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
			if (z_SyncMode == SyncMode.ASYNC || z_SyncMode == SyncMode.ASYNC_TIMEOUT)
			{
				return SendAsync(transMsg);
			}
			return SendSync(transMsg);
		}

		/// <summary>
		/// Used only for the asynchronous SE, AE, EX, DC and DM paths.
		/// </summary>
		public void SetResponseCallbacks(ITECPResponseCallback z_responseCallbacks)
		{
			m_TECPResponseCallbacks = z_responseCallbacks;
		}

		public bool IsConnected()
		{
			return m_connected;
		}

		public void SetLogging(bool useLogging)
		{
			m_UseLogging = useLogging;
		}

		/// <summary>
		/// Values index m_Commands, so the order here must match the slots filled in InitCommands;
		/// PL is last, and the four slots after it hold test messages.
		/// </summary>
		public enum CommandIndex
		{
			IN,
			SE,
			AE,
			EX,
			FG,
			FH,
			FA,
			FS,
			FT,
			FL,
			FM,
			FD,
			FR,
			FC,
			DC,
			DM,
			VS,
			VI,
			VG,
			P0,
			P1,
			P2,
			P3,
			P4,
			P7,
			P8,
			LP,
			LR,
			LV,
			CS,
			AR,
			WC,
            PL
		}

		/// <summary>
		/// Fills m_Commands with request templates and m_correctResp with reply layouts. Field
		/// initializers run before a constructor body, so P0P1CommandData and ArrayTestCommandData,
		/// declared at the end of the class, are already built when this runs from the constructor.
		/// Request IDs are upper case and reply IDs lower case.
		/// </summary>
		private void InitCommands()
		{
			// PL is 32, so this makes 37 slots: 0 to 32 for CommandIndex and 33 to 36 for the test
			// messages.
			m_Commands = new Command[(int)CommandIndex.PL + 5];

			m_Commands[(int)CommandIndex.IN] = new Command("Initialisation", "IN", 9,
															new DataFormat[] {
																DataFormat.DF_INT32,	//Engine Major
																DataFormat.DF_INT32,	//Engine Minor
																DataFormat.DF_INT32,	//TECP Major
																DataFormat.DF_INT32,	//TECP Minor
																DataFormat.DF_INT32,	//Platform
																DataFormat.DF_INT32,	//Windows version
																DataFormat.DF_INT32,	//Window size
																DataFormat.DF_INT32,    //CRC
																DataFormat.DF_STRLEN	//IP
															},
															"Engine Major",
															"Engine Minor",
															"TECP Major",
															"TECP Minor",
															"Platform",
															"Windows Version",
															"Window size",
															"CRC",
															"IP"
													);

			m_Commands[(int)CommandIndex.SE] = new Command("Set Error", "SE", 4,
															new DataFormat[] {
																DataFormat.DF_NUMBER,		//Error Number
																DataFormat.DF_STRLEN,		//Error message
																DataFormat.DF_STRLEN,		//Program name string
																DataFormat.DF_INT32			//Program number
															},
															"Number",
															"Message",
															"Program Name",
															"Program Number"
													);

			m_Commands[(int)CommandIndex.AE] = new Command("Action Event", "AE", 3,
															new DataFormat[] {
																DataFormat.DF_NUMBER,		//ID	
																DataFormat.DF_NUMBER,		//Event
																DataFormat.DF_STRLEN		//Data
															},
															"Id",					//Communications ID
															"Event",				//Event number
															"Data"
													);

			m_Commands[(int)CommandIndex.EX] = new Command("Execute", "EX", 1,
															new DataFormat[] {
																DataFormat.DF_STRLEN		//Data
															},
															"Command"				//Command to execute
													);

			m_Commands[(int)CommandIndex.FG] = new Command("File Get", "FG", 4,
															new DataFormat[] {
																DataFormat.DF_BOOL,		//CRC Sent
																DataFormat.DF_INT32,	//CRC
																DataFormat.DF_INT32,	//Actual Client Handle
																DataFormat.DF_STRLEN	//Name
															},
															"CRC sent",				//CRC sent?
															"CRC",					//CRC
															"Client Handle",		//Client handle
															"FileName"				//Name of the file
													);

			m_Commands[(int)CommandIndex.FH] = new Command("File Get Next Block", "FH", 2,
															new DataFormat[] {
																DataFormat.DF_INT32,	//Client handle
																DataFormat.DF_INT32		//Server handle
															},
															"Client Handle",		//Client handle
															"Server Handle"			//Server handle
													);

			m_Commands[(int)CommandIndex.FA] = new Command("File Abort", "FA", 2,
															new DataFormat[] {
																DataFormat.DF_INT32,	//Client handle
																DataFormat.DF_INT32		//Server handle
															},
															"Client Handle",		//Client handle
															"Server Handle"			//Server handle
													);

			// The DF_BOOL EOF item must sit directly before DF_RAW: SendToServer steps two bytes
			// back from the raw data to overwrite the EOF value once the block is read.
			m_Commands[(int)CommandIndex.FS] = new Command("File Send", "FS", 6,
																new DataFormat[] {
																	DataFormat.DF_STRLEN,		//Filename
																	DataFormat.DF_INT32,		//Client handle
																	DataFormat.DF_INT32,		//Attribs
																	DataFormat.DF_TIME,			//Time/Date file was last written
																	DataFormat.DF_BOOL,			//EOF
																	DataFormat.DF_RAW			//File contents
																},
																"FileName",
																"Client Handle",	//Zero on first call
																"Attribs",			//Attributes of the file
																"TimeStamp",		//Timestamp of original file
																"EOF",
																"File Contents"
													);

			// Same EOF-before-raw layout as FS, needed by the same overwrite in SendToServer.
			m_Commands[(int)CommandIndex.FT] = new Command("File Send Next Block", "FT", 4,
															new DataFormat[] {
																DataFormat.DF_INT32,	//Client handle
																DataFormat.DF_INT32,	//Server handle
																DataFormat.DF_BOOL,	 	//EOF
																DataFormat.DF_RAW		//File contents
															},
															"Client Handle",		//Client handle
															"Server Handle",		//Server handle
															"EOF",				
															"File Contents"
													);

			m_Commands[(int)CommandIndex.FL] = new Command("File List", "FL", 4,
															new DataFormat[] {
																DataFormat.DF_INT32,	//Short format
																DataFormat.DF_INT32,	//Client handle
																DataFormat.DF_STRLEN, 	//Wildcard
																DataFormat.DF_INT32		//Flags
															},
															"Short format",
															"Client Handle",	//Zero on first call
															"Wildcard",			//Wildcard of files and directories
															"Flags"				//Flags
													);

			m_Commands[(int)CommandIndex.FM] = new Command("File List Next", "FM", 2,
															new DataFormat[] {
																DataFormat.DF_INT32,	//Client handle
																DataFormat.DF_INT32,	//Server handle
															},
															"Client Handle",		//Client handle
															"Server Handle"			//Server handle
													);

			m_Commands[(int)CommandIndex.FD] = new Command("File Delete", "FD", 1,
															new DataFormat[] {
																DataFormat.DF_STRLEN	//Filename
															},
															"Filename"			//Filename to delete
													);

			m_Commands[(int)CommandIndex.FR] = new Command("File Rename", "FR", 2,
															new DataFormat[] {
																DataFormat.DF_STRLEN,	//Source Filename
																DataFormat.DF_STRLEN	//Destination filename
															},
															"Source filname",	//Original file name
															"Dest filename"		//New file name
													);
			m_Commands[(int)CommandIndex.FC] = new Command("File Copy", "FC", 3,
															new DataFormat[] {
																DataFormat.DF_BOOL,		//Overwrite
																DataFormat.DF_STRLEN,	//Source Filename
																DataFormat.DF_STRLEN	//Destination filename
															},
															"Overwrite",		//Overwrite
															"Source filname",	//Original file name
															"Dest filename"		//New file name
													);
			m_Commands[(int)CommandIndex.DC] = new Command("Directory Change", "DC", 1,
															new DataFormat[] {
																DataFormat.DF_STRLEN,	//Directory name
															},
															"Directory Name"	//Directory to change to
													);

			m_Commands[(int)CommandIndex.DM] = new Command("Directory Make", "DM", 1,
															new DataFormat[] {
																DataFormat.DF_STRLEN,	//Directory name
															},
															"Directory Name"	//Directory to create
													);

			// Built from DataItem objects rather than a format array so that Value can offer two
			// formats, number or string, chosen per message by VarSet.
			m_Commands[(int)CommandIndex.VS] = new Command("Variable Set", "VS", 4,
																new DataItem[] {
																	new DataItem("Name", new DataFormat[] { DataFormat.DF_TRIOSTRING }),
																	new DataItem("Program", new DataFormat[] { DataFormat.DF_TRIOSTRING }),
																	new DataItem("Process number", new DataFormat[] { DataFormat.DF_INT32 }),
																	new DataItem("Value", new DataFormat[] {
																		DataFormat.DF_NUMBER,
																		DataFormat.DF_TRIOSTRING
																	})
																},
																"Name",
																"Program",
																"Process number",
																"Value"
													);
    
			m_Commands[(int)CommandIndex.VI] = new Command("Variable Information", "VI", 2,
															new DataFormat[] {
																DataFormat.DF_TRIOSTRING,	//Name
																DataFormat.DF_TRIOSTRING	//Program name
															},
															"Name",				//Variable name
															"Program" 			//Program name
													);

			m_Commands[(int)CommandIndex.VG] = new Command("Variable Get", "VG", 3,
															new DataFormat[] {
																DataFormat.DF_TRIOSTRING,	//Name
																DataFormat.DF_TRIOSTRING,	//Program name
																DataFormat.DF_INT32			//Process number
															},
															"Name",				//Variable name
															"Program",			//Program name
															"Process number"	//Process number
													);

			// P0 and P1 share the same item layout, differing only in command ID.
			m_Commands[(int)CommandIndex.P0] = new Command("ParamBlock Define", "P0", 3,
															P0P1CommandData,
															"ParamBlock",
															"Data type",
															"Items"
													);

			m_Commands[(int)CommandIndex.P1] = new Command("ParamBlock Append", "P1", 3,
															P0P1CommandData,
															"ParamBlock",
															"Data type",
															"Items"
													);

			m_Commands[(int)CommandIndex.P2] = new Command("ParamBlock Count", "P2", 1,
															new DataFormat[] {
																DataFormat.DF_INT32		//Paramblock	
															},
															"ParamBlock"		//Parameter block number
													);

			m_Commands[(int)CommandIndex.P3] = new Command("ParamBlock Get All", "P3", 2,
															new DataFormat[] {
																DataFormat.DF_INT32,	//ParamBlock
																DataFormat.DF_INT32		//Axis number
															},
															"ParamBlock",		//Parameter block number
															"Axis number"		//Axis number
													);

			m_Commands[(int)CommandIndex.P4] = new Command("ParamBlock Get Changed", "P4", 2,
															new DataFormat[] {
																DataFormat.DF_INT32,	//ParamBlock
																DataFormat.DF_INT32		//Axis number
															},
															"ParamBlock",		//Parameter block number
															"Axis number"		//Axis number
													);


			m_Commands[(int)CommandIndex.P7] = new Command("ParamBlock List", "P7", 1,
															new DataFormat[] {
																DataFormat.DF_INT32		//ParamBlock
															},
															"ParamBlock"		//Parameter block number
													);

			m_Commands[(int)CommandIndex.P8] = new Command("ParamBlock Delete", "P8", 1,
															new DataFormat[] {
																DataFormat.DF_INT32		//Paramblock	
															},
															"ParamBlock"		//Parameter block number
													);

			m_Commands[(int)CommandIndex.LP] = new Command("List Progs", "LP", 0, new DataFormat[0]);

			m_Commands[(int)CommandIndex.LR] = new Command("List Procs", "LR", 0, new DataFormat[0]);

			m_Commands[(int)CommandIndex.LV] = new Command("List Vars", "LV", 3,
															new DataFormat[] {
																DataFormat.DF_TRIOSTRING,	//Name
																DataFormat.DF_INT32,		//Start idx
																DataFormat.DF_INT32			//End idx
															},
															"Prog Name",		//Name
															"Start Idx",
															"End Idx"
													);

			m_Commands[(int)CommandIndex.CS] = new Command("Current Status", "CS", 3,
															new DataFormat[] {
																DataFormat.DF_INT32,		//Status no
																DataFormat.DF_INT32,		//Associated data
																DataFormat.DF_TRIOSTRING	//Associated data string
															},
															"Information enumeration",	//Information ennumeration
															"Associated Data (int)",	//Associated data
															"Associated Data (string)"  //Associated data string
													);

			m_Commands[(int)CommandIndex.AR] = new Command("Asynchronous Request", "AR", 1,
															new DataFormat[] {
																DataFormat.DF_INT32		//BitMask	
															},
															"BitMask"		//AR request bitmask
													);

			m_Commands[(int)CommandIndex.WC] = new Command("Write Channel", "WC", 2,
															new DataFormat[] {
																DataFormat.DF_INT32,		//ChannelNo
																DataFormat.DF_STRLEN		//Message
															},
															"Channel number",
															"Message"
													);
			m_Commands[(int)CommandIndex.PL] = new Command("Timeout Poll", "PL", 0, new DataFormat[0]);

			// Slots past PL hold test messages T1, T2, T3 and TU; T3 uses the nested
			// ArrayTestCommandData.
			m_Commands[(int)CommandIndex.PL + 1] = new Command("Test Message 1", "T1", 4,
															new DataFormat[] {
																DataFormat.DF_INT32,
																DataFormat.DF_STRLEN,
																DataFormat.DF_STRLEN,
																DataFormat.DF_BOOL
															},
															"Int32",
															"String(len)",
															"String(Zero)",
															"Bool"
													);
			m_Commands[(int)CommandIndex.PL + 2] = new Command("Test Message 2", "T2", 4,
															new DataFormat[] {
																DataFormat.DF_WSTRLEN,
																DataFormat.DF_WSTRLEN,
																DataFormat.DF_RAW,
																DataFormat.DF_BOOL
															},
															"WString(zero)",
															"WString(len)",
															"Raw",
															"Bool"
													);
			m_Commands[(int)CommandIndex.PL + 3] = new Command("Test Message 3", "T3", 1,
															   ArrayTestCommandData,
															"Array"
													 );
			m_Commands[(int)CommandIndex.PL + 4] = new Command("Test Invalid Command", "TU", 0, new DataFormat[0]);

			// Create the command data objects
			m_Commands[0].m_DataItem[0].Value = Constants.ENGINE_VERSION_MAJOR.ToString();
			m_Commands[0].m_DataItem[1].Value = Constants.ENGINE_VERSION_MINOR.ToString();
			m_Commands[0].m_DataItem[2].Value = Constants.ENGINE_VERSION_BUILD.ToString();
			m_Commands[0].m_DataItem[3].Value = Constants.ENGINE_VERSION_REVISION.ToString();

			// Reply layouts keyed by reply ID. The "er" layout, error code and message, can answer
			// any request; the Receiver turns it into SERVER_ERROR for the matching message.
			m_correctResp = new Hashtable();

			// Response hash tables
			addToHash(
				new Command(
										"Error", "er", 2,
										new DataFormat[] {
											DataFormat.DF_INT32,		//Error code
											DataFormat.DF_STRLEN		//Error message
										},
										"Error Code",			//Error Code
										"Message String"
							)
			);

			// Response hash tables
			addToHash(
				new Command(
											"Initialisation", "in", 9,
											new DataFormat[] {
												DataFormat.DF_INT32,		//Engine Major
												DataFormat.DF_INT32,		//Engine Minor
												DataFormat.DF_INT32,		//TECP Major
												DataFormat.DF_INT32,		//TECP Minor
												DataFormat.DF_INT32,		//Max paramblock items
												DataFormat.DF_TIME,			//Current time
												DataFormat.DF_TRIOSTRING,	//Filename
												DataFormat.DF_INT32,		//Filesize
												DataFormat.DF_INT32			//Polling timeout
											},
											"Server Major",
											"Server Minor",
											"TECP Major",
											"TECP Minor",
											"Max paramblock items",
											"Current Time",
											"HMI file name",
											"HMI file size",
											"Polling timeout"
										)
								);
			// Response hash tables
			addToHash(new Command("Set Error", "se", 0, new DataFormat[0]));
			// Replies without data still need an entry: the Receiver drops any reply whose ID is
			// not in this table and raises RECEIVE_ERROR.
			addToHash(new Command("Action Event", "ae", 0, new DataFormat[0]));
			addToHash(
				new Command(
										"Execute", "ex", 1,
										new DataFormat[] {
											DataFormat.DF_STRLEN		//String
										},
										"value"
							)
			);
			// Response hash tables
			addToHash(
				new Command(
										"File Get", "fg", 2,
										new DataFormat[] {
											DataFormat.DF_BOOL,		//Files are same flag
											DataFormat.DF_INT32,	//Client handle
										},
										"Files are same",
										null
							),
				new Command(
										"File Get", "fg", 9,
										new DataFormat[] {
											DataFormat.DF_BOOL,		//Files are same flag
											DataFormat.DF_INT32,	//Client handle
											DataFormat.DF_INT32,	//Server handle
											DataFormat.DF_BOOL,		//EOF
											DataFormat.DF_INT32,	//File size
											DataFormat.DF_INT32,	//CRC
											DataFormat.DF_INT32,	//Attribs
											DataFormat.DF_TIME,		//File timestamp
											DataFormat.DF_RAW		//File contents
										},
										"Files are same",	//Files same
										"Client handle",	//Client handle
										"Server handle",	//Server handle
										"EOF",				//EOF
										"File size",		//File size
										"CRC",				//CRC
										"File Attr",		//Attribs
										"File Timestamp",	//Timestamp
										"File Contents"		//File Contents
							)
				
			);
			// Layout for each further download block: handles to continue with, the EOF flag and
			// the raw block bytes read by FileGetNextBlockCallback.
			addToHash(
				new Command(
										"File Get Next Block", "fh", 4,
										new DataFormat[] {
											DataFormat.DF_INT32,	//Client handle
											DataFormat.DF_INT32,	//Server handle
											DataFormat.DF_BOOL,		//EOF
											DataFormat.DF_RAW		//File contents
										},
										"Client handle",	//Client handle
										"Server Handle",	//Server handle
										"EOF",				//EOF
										"File contents"		//File contents
							
							)
			);
			addToHash(
				new Command(
										"File Abort", "fa", 3,
										new DataFormat[] {
											DataFormat.DF_INT32,	//Client handle
											DataFormat.DF_INT32,	//Server handle
											DataFormat.DF_STRLEN	//Message
										},
										"Client handle",	//Client handle
										"Server handle",	//Server handle
										"Message"			//Message field
							)
			);
			addToHash(
				new Command(
										"File Send", "fs", 2,
										new DataFormat[] {
											DataFormat.DF_INT32,	//Client handle
											DataFormat.DF_INT32		//Server handle
										},
										"Client handle",	//Client handle
										"Server handle"		//Server handle
							)
			);
			addToHash(
				new Command(
										"File Send Next Block", "ft", 2,
										new DataFormat[] {
											DataFormat.DF_INT32,	//Client handle
											DataFormat.DF_INT32		//Server handle
										},
										"Client handle",	//Client handle
										"Server handle"		//Server handle
							)
			);
			addToHash(
				new Command(
										"File List", "fl", 4,
										new DataFormat[] {
											DataFormat.DF_BOOL,		//EOL
											DataFormat.DF_INT32,	//Client handle
											DataFormat.DF_INT32,	//Server handle
											DataFormat.DF_ARRAY		//Listing
										},
										"EOL",			//End of listing
										"Client Handle",//Client handle
										"Server Handle",//Server handle
										"Listing"
							)
			);
			addToHash(
				new Command(
										"File List Next", "fm", 4,
										new DataFormat[] {
											DataFormat.DF_BOOL,		//EOL
											DataFormat.DF_INT32,	//Client handle
											DataFormat.DF_INT32,	//Server handle
											DataFormat.DF_ARRAY		//Listing
										},
										"EOL",			//End of listing
										"Client Handle",//Client handle
										"Server Handle",//Server handle
										"Listing"
							)
			);
			addToHash(
				new Command(
										"File Delete", "fd", 0, new DataFormat[0]
							)
			);
			addToHash(
				new Command(
										"File Rename", "fr", 0, new DataFormat[0]
							)
			);
			addToHash(
				new Command(
										"File Copy", "fc", 0, new DataFormat[0]
							)
			);
			addToHash(
				new Command(
										"Directory Change", "dc", 0, new DataFormat[0]
							)
			);
			addToHash(
				new Command(
										"Directory Make", "dm", 0, new DataFormat[0]
							)
			);
			addToHash(new Command(
									"Variable Set", "vs", 0, new DataFormat[0]
							)
			);
			addToHash(
				new Command(
										"Variable Information", "vi", 1,
										new DataFormat[] {
											DataFormat.DF_INT32		//Data type
										},
										"Data type"				//Data type
							)
			);
			// Two alternative "vg" layouts, one string and one number; the Receiver tries them in
			// this order and keeps the one whose format matches.
			addToHash(
				new Command(
										"Variable Get", "vg", 1,
										new DataFormat[] {
											DataFormat.DF_TRIOSTRING	//Data
										},
										"Value"
							),
				new Command(
										"Variable Get", "vg", 1,
										new DataFormat[] {
											DataFormat.DF_NUMBER	//Data
										},
										"Value"
							)
			);
			addToHash(new Command(
									"ParamBlock Define", "p0", 0, new DataFormat[0]
							)
			);
			addToHash(new Command(
									"ParamBlock Append", "p1", 0, new DataFormat[0]
							)
			);
			addToHash(
				new Command(
										"ParamBlock Count", "p2", 1,
										new DataFormat[] {
											DataFormat.DF_INT32		//Element count
										},
										"Element count"
							)
			);
			addToHash(
				new Command(
										"ParamBlock Get All", "p3", 1,
										new DataFormat[] {
											DataFormat.DF_ARRAY		//Data
										},
										"data"		//Parameter block data
							)
			);
			addToHash(
				new Command(
										"ParamBlock Get Changed", "p4", 1,
										new DataFormat[] {
											DataFormat.DF_ARRAY		//Data
										},
										"data"		//Parameter block data
							)
			);
			addToHash(
				new Command(
										"ParamBlock List", "p7", 2,
										new DataFormat[] {
											DataFormat.DF_LIST,		//Data list
											DataFormat.DF_LIST 		//String array
										},
										"Data type", 				//Data type
										"Param block contents"	    //ParamBlock contents
							)
			);
			addToHash(new Command(
									"ParamBlock Delete", "p8", 0, new DataFormat[0]
							)
			);

			addToHash(
				new Command(
										"List Progs", "lp", 1,
										new DataFormat[] {
											DataFormat.DF_ARRAY
										},
										"data"
							)
			);
			addToHash(
				new Command(
										"List Procs", "lr", 1,
										new DataFormat[] {
											DataFormat.DF_ARRAY
										},
										"data"
							)
			);
			addToHash(
				new Command(
										"List Vars", "lv", 2,
										new DataFormat[] {
											DataFormat.DF_INT32,	//Number
											DataFormat.DF_ARRAY		//Variable names
										},
										"Number",				//Number
										"data"					//data
							)
			);
			// This is a nasty bodge put in place so that the async request can have filename dynamically.
			// The filename is needed to keep the order of file capture is same as the order requested. 
			// This is particularly relevant for phase wizards.
			addToHash(
				new Command(
										"Async request", "ar", 1,
										new DataFormat[] {
											DataFormat.DF_INT32		//bitmask
										},
										"bitmask"
							),
				new Command(
										"Async request", "ar", 1,
										new DataFormat[] {
											DataFormat.DF_INT32,		//bitmask
											DataFormat.DF_TRIOSTRING	//filename
										},
										"bitmask",
										"filename"
							)
			);
			addToHash(new Command(
									"Write Channel", "wc", 0, new DataFormat[0]
							)
			);
			addToHash(new Command(
									"Timeout Poll", "pl", 0, new DataFormat[0]
							)
			);

			// Responses
			addToHash(new Command(
									"Test Command 1", "t1", 0, new DataFormat[0]
							)
			);
			addToHash(new Command(
									"Test Command 2", "t2", 0, new DataFormat[0]
							)
			);
		}
	
		/// <summary>
		/// Keys the layouts by the first entry's ID. Hashtable.Add throws on a duplicate key, so
		/// every alternative layout for one reply ID has to be passed in a single call.
		/// </summary>
		private void addToHash(params Command[] commandList)
		{
			m_correctResp.Add(commandList[0].m_CmdId, commandList);
		}

		/// <summary>
		/// Blocking connect with SyncMode.SYNC and no timeout, reduced to true or false.
		/// </summary>
		public bool Connect(out string z_HMIName, out int z_HMISize, out int z_Timeout, int z_CRC)
		{
			if (Connect(SyncMode.SYNC, 0, out z_HMIName, out z_HMISize, out z_Timeout, z_CRC) == TECPErrorCode.NO_ERROR)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Connect to the HMI
		/// </summary>
		public TECPErrorCode Connect(SyncMode z_SyncMode, ulong z_Timeout, out string z_HMIName, out int z_HMISize, out int z_PollTimeout, int z_CRC)
		{
			// The out values are set first so callers get empty results on every failure path.
			z_HMIName = "";
			z_HMISize = 0;
			z_PollTimeout = 0;
			m_connected = false;
			const int PLATFORM_WINCE =  1;
			const int PLATFORM_WINNT =  2;
			// Platform code 1 for Windows CE, 2 for anything else.
			m_Platform = (Environment.OSVersion.Platform == PlatformID.WinCE ? PLATFORM_WINCE : PLATFORM_WINNT);
			// Major version in the high 16 bits and minor in the low ones, e.g. 6.1 gives (6 <<
			// 16) | 1 = 393217.
			m_WindowsVersion  = Environment.OSVersion.Version.Major << 16 | Environment.OSVersion.Version.Minor;
			m_ConfigCRC = z_CRC;
			TECPErrorCode returnCode = TECPErrorCode.CONNECT_ERROR;
			try
			{
				JalvadorLogger.WriteLine("In Connect");
				if (m_UseLogging)
				{
					JalvadorLogger.WriteLine("Connecting to : " + m_RemoteIPAddress + " Port: " + m_Port);
				}

				JalvadorLogger.WriteLine("Creating new TCPClient");
				m_TCPClient = new TcpClient();

				m_TCPClient.Connect(System.Net.IPAddress.Parse(m_RemoteIPAddress), m_Port);

				JalvadorLogger.WriteLine("Done it");
				JalvadorLogger.WriteLine("Opening stream");
				m_ConnectionStream = m_TCPClient.GetStream();
				JalvadorLogger.WriteLine("Done it");
				// Set before the threads start, because each thread's loop exits as soon as it
				// reads m_connected as false.
				m_connected = true;

				// Message IDs restart from 1 on each new connection; the Transmitter increments
				// before assigning.
				m_MessageId = 0;

				// Receiver, TimeoutThread and Transmitter must all be running before Init, since
				// Init's reply can only be read and matched by them.
				m_ReceiverThread = new Thread(new ThreadStart(Receiver));
				m_ReceiverThread.Name="Receiver" + (m_ReceiverCount++);
				JalvadorLogger.WriteLine("Created new receiver called " + m_ReceiverThread.Name);
				m_ReceiverThread.Start();

				m_TimeoutThread = new Thread(new ThreadStart(TimeoutThread));
				m_TimeoutThread.Name="Timeout" + (m_TimeoutCount++);
				JalvadorLogger.WriteLine("Created new timeout called " + m_TimeoutThread.Name);
				m_TimeoutThread.Start();

				m_TransmitterThread = new Thread(new ThreadStart(Transmitter));
				m_TransmitterThread.Name="Transmitter" + (m_TransmitterCount++);
				JalvadorLogger.WriteLine("Created new transmitter called " + m_TransmitterThread.Name);
				m_TransmitterThread.Start();

				JalvadorLogger.WriteLine("Sending IN");
				ArrayList result = new ArrayList();
				// The window size comes from the HMI client's configuration, with the screen
				// height and width packed into one integer by Init.
				returnCode = Init(ref result, z_SyncMode, z_Timeout, m_Platform, m_WindowsVersion, Jalvador.HMIClient.Program.config.ScreenH, Jalvador.HMIClient.Program.config.ScreenW, z_CRC, m_LocalIPAddress);
				if (returnCode == TECPErrorCode.NO_ERROR)
				{
					z_HMIName = (string) result[0];
					z_HMISize = (int) result[1];
					z_PollTimeout = (int) result[2];
					// The cast applies to the poll timeout before the division, so a 2000 ms
					// timeout gives a 500 ms tick.
					m_timeoutGranularity = (uint) z_PollTimeout / 4;
					JalvadorLogger.WriteLine("Done it. HMI filename returned was: {0}", result[0]);
					// Announces idle, online status without waiting for any reply.
					CurrentStatus((int)Constants.CurrentStatus.STS_IDLE, 
						(int)Constants.StatusMode.SMODE_ONLINE,
						"", SyncMode.ASYNC, 0);
				}
				else
				{
					// Only a server error reply is passed to the error callback; any other failure
					// is logged as a timeout and the link marked down, which makes the three
					// threads leave their loops.
					if (returnCode == TECPErrorCode.SERVER_ERROR)
					{
						m_ErrorCallback.ErrorOccurred(returnCode);
					}
					JalvadorLogger.WriteLine("Connection timed out");
					m_connected = false;

				}
			}
			catch (System.Net.Sockets.SocketException e)
			{
				// The socket may already be partly set up here; clearing the flag lets any thread
				// that did start exit on its next check.
				m_connected = false;
				m_ErrorCallback.ExceptionOccurred(TECPErrorCode.CONNECT_ERROR, e);
				returnCode = TECPErrorCode.CONNECT_ERROR;
			}
			catch (Exception e)
			{
				m_connected = false;
				m_ErrorCallback.ExceptionOccurred(TECPErrorCode.CONNECT_ERROR, e);
				returnCode = TECPErrorCode.CONNECT_ERROR;
				JalvadorLogger.WriteLine("Exception in connect");
				JalvadorLogger.WriteLine("Exception " + e + " Connection failure");
				JalvadorLogger.WriteLine("Exception " + e + " Connection failure");
			}
			return returnCode;
		}

		/// <summary>
		/// Reconnect if the connection fails. Listen to the connections that succeeded
		/// </summary>
		public void Reconnect(IJalvadorReconnectionListener z_Listener)
		{
			// Locks on this object so two simultaneous calls cannot both start a reconnection
			// thread; nothing starts after ShutDown.
			lock (this)
			{
				if ((!m_Reconnecting) && (!m_ShutDown))
				{
					m_Listener = z_Listener;
					m_ReconnectThread = new Thread(new ThreadStart(doReconnect));

					m_ReconnectThread.Name = "Reconnection " + (m_ReconnectionThreadCount++);
					m_ReconnectThread.IsBackground = true;
					m_ReconnectThread.Start();

					m_Reconnecting = true;
				}
			}
		}

		/// <summary>
		/// -1 means retry until success or ShutDown; any other value is the number of attempts
		/// doReconnect makes.
		/// </summary>
		public void SetNumReconnectionTries(int z_NumReconnectionTries)
		{
			m_NumReconnectionTries = z_NumReconnectionTries;
		}

		public void ShutDown()
		{
			m_ShutDown = true;
		}

		/// <summary>
		/// Defaults for reconnection: unlimited tries, 10 seconds between attempts, and IN sent as
		/// SYNC_TIMEOUT with a 5000 ms timeout.
		/// </summary>
		private int m_NumReconnectionTries = -1;
		private int m_ReconnectionInterval = 10;
		private SyncMode m_ReconnectSyncMode = SyncMode.SYNC_TIMEOUT;
		private ulong m_ReconnectTimeout = 5000;

		/// <summary>
		/// The interval is in seconds; doReconnect multiplies it by 1000 for Thread.Sleep.
		/// </summary>
		public void SetReconnectTimeout(SyncMode z_SyncMode, ulong z_Timeout, int z_ReconnectionInterval)
		{
			m_ReconnectSyncMode = z_SyncMode;
			m_ReconnectTimeout = z_Timeout;
			m_ReconnectionInterval = z_ReconnectionInterval;

		}

		/// <summary>
		/// Start listening for a reconnection
		/// </summary>
		private void doReconnect()
		{
			// Every attempt first sleeps for the interval, calls Disconnect to stop the old
			// threads and then Connects afresh; the listener hears each attempt, success and
			// failure. On success the loop returns at once, leaving m_Reconnecting false.
			if (m_NumReconnectionTries == -1)
			{
				int reconnectCount = 1;
				while (!m_ShutDown)
				{
					JalvadorLogger.WriteLine("Connection attempt number:{0}", reconnectCount);
					// The sleep comes before each attempt, so with the default 10 s interval the
					// first try happens 10 s after Reconnect.
					Thread.Sleep(m_ReconnectionInterval*1000);
					if (!m_ShutDown)
					{
						m_Listener.ReconnectionAttempt(reconnectCount, -1);
						// Disconnect waits for the previous Receiver, Transmitter and
						// TimeoutThread to finish, so Connect never runs alongside the old ones.
						Disconnect();
						string hmiName;
						int hmiSize, pollTimeout;
						if (Connect(m_ReconnectSyncMode, m_ReconnectTimeout, out hmiName, out hmiSize, out pollTimeout, m_ConfigCRC) == TECPErrorCode.NO_ERROR)
						{
							JalvadorLogger.WriteLine("Success!");
							m_Reconnecting = false;
							m_Listener.ReconnectionSuccess(reconnectCount, -1, hmiName, hmiSize, pollTimeout);
							return;
						}
						else
						{
							m_Listener.ReconnectionFailure(reconnectCount, -1);
						}

						JalvadorLogger.WriteLine("Failure!");
						reconnectCount++;
					}
				}
			}
			else
			{
				// Attempt numbers reported to the listener start at 1, and remaining tries count
				// down: with 3 tries the listener sees (1,3), (2,2) and (3,1).
				for (int i = 0; i < m_NumReconnectionTries; i++)
				{
					if (m_ShutDown)
					{
						break;
					}
					JalvadorLogger.WriteLine("Connection attempt number:{0}", i);
					Thread.Sleep(m_ReconnectionInterval*1000);
					if (!m_ShutDown)
					{
						m_Listener.ReconnectionAttempt(i+1, m_NumReconnectionTries - i);
						Disconnect();
						string hmiName;
						int hmiSize, pollTimeout;
						if (Connect(m_ReconnectSyncMode, m_ReconnectTimeout, out hmiName, out hmiSize, out pollTimeout, m_ConfigCRC) == TECPErrorCode.NO_ERROR)
						{
							JalvadorLogger.WriteLine("Success!");
							m_Reconnecting = false;
							m_Listener.ReconnectionSuccess(i+1, m_NumReconnectionTries - i, hmiName, hmiSize, pollTimeout);
							return;
						}
						else
						{
							JalvadorLogger.WriteLine("Failure!");
							m_Listener.ReconnectionFailure(i+1, m_NumReconnectionTries - i);
						}
					}
				}
			}
			// Reached when the tries run out or ShutDown stops the loop, allowing a later
			// Reconnect call to start again.
			m_Reconnecting = false;
		}


		/// <summary>
		/// Disconnect the connection
		/// </summary>
		public TECPErrorCode Disconnect()
		{
			// Tears the connection down in order: mark it down, close stream and socket so the
			// Receiver's read fails, wake the Transmitter, release callers blocked on pending
			// replies, wait for all three threads to exit, then flush the send queue. Returns
			// NO_ERROR when nothing was connected.
			TECPErrorCode returnCode = TECPErrorCode.NO_ERROR;
			try
			{
				// Without a client there is nothing to close, so repeated calls do nothing.
				if (m_TCPClient != null)
				{
					JalvadorLogger.WriteLine("In Disconnect");
					// Cleared first so the threads and error reporting treat the closures below as
					// a deliberate shutdown.
					m_connected = false;
					//Close the comms stream
					if (m_ConnectionStream != null)
					{
						m_ConnectionStream.Close();
						m_ConnectionStream = null;
						JalvadorLogger.WriteLine("Close connection stream complete");
					}

					//Close the socket
					m_TCPClient.Close();
					JalvadorLogger.WriteLine("Close socket complete");
					m_TCPClient = null;

					// Setting m_TransmitEvent under the lock wakes a Transmitter waiting for work
					// without interrupting one mid-send.
					Monitor.Enter(m_TransmitterThreadLock);
					JalvadorLogger.WriteLine("In Transmitter Lock");
					m_TransmitEvent.Set();
					JalvadorLogger.WriteLine("Wake up (Set) called to allow transmitter to drop out");
					Monitor.Exit(m_TransmitterThreadLock);

					// Blocked SendSync callers return with whatever m_errorCode their messages
					// hold; the pending list is then emptied so no later reply can match these
					// messages.
					lock (m_TransListLock)
					{
						foreach (TECPTransmitMessage tm in m_TECPTransmittedList)
						{
							tm.m_SyncEvent.Set();
						}
						m_TECPTransmittedList.Clear();
					}

					//Wait for threads to die
					JalvadorLogger.WriteLine("Wait for threads to die");
					// Each thread clears its own field as it exits; there is no limit on this
					// wait.
					while ((m_ReceiverThread != null) || (m_TimeoutThread != null) || (m_TransmitterThread != null))
					{
						Thread.Sleep(100);
					}
					// Runs after the Transmitter has stopped, so no message can be dequeued while
					// the queue is being flushed.
					returnCode = ClearTramsmitterList();
				}
			}
			catch (Exception e)
			{
				JalvadorLogger.WriteLine("Disconnect Exception: " + e);
				returnCode = TECPErrorCode.CONNECT_ERROR;
			}
			return returnCode;
		}

		/// <summary>
		/// Set the default callbacks used by asynchronous messages that have none of their own
		/// </summary>
		public void SetCallbacks(ITECPResponseCallback z_callbacks)
		{
			m_callbacks = z_callbacks;
		}

		/// <summary>
		/// This function fills the list with defaults if it doesn't match what's required
		/// </summary>
		private void FillListWithDefaults(DataItem[] m_List, ref int m_Count)
		{
			for (int i = 0; i < m_List.Length; i++)
			{
				switch (m_List[i].m_DataFormatOptions[0])
				{
					case DataFormat.DF_INT32:
						break;
					case DataFormat.DF_NUMBER:
						break;
					case DataFormat.DF_STRLEN:
						break;
					case DataFormat.DF_WSTRLEN:
						break;
					case DataFormat.DF_RAW:
						break;
					case DataFormat.DF_BOOL:
						break;
					case DataFormat.DF_ARRAY:
						break;
					case DataFormat.DF_LIST:
						break;
				}
			}
		}

		/// <summary>
		/// Send a message synchronously
		/// </summary>
		private TECPErrorCode SendSync(TECPTransmitMessage z_TransmitMessage)
		{
			// Queues the message and blocks until its m_SyncEvent is set by the Receiver, a
			// callback, TimeoutThread, the Transmitter or Disconnect. The 100 ms wait slices let
			// the loop also end on disconnect or ShutDown, in which case the message's current
			// m_errorCode is returned.
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			// Locked because caller threads enqueue while the Transmitter dequeues.
			lock (m_TECPMessageQueue.SyncRoot)
			{
				m_TECPMessageQueue.Enqueue(z_TransmitMessage);
			}

			//Kick transmitter
			m_TransmitEvent.Set();
			while ((m_connected && (!m_ShutDown) && (!z_TransmitMessage.m_SyncEvent.WaitOne(100, false))))
			{
			}
			return z_TransmitMessage.m_errorCode;
		}

		/// <summary>
		/// Send a message asynchronously
		/// </summary>
		private TECPErrorCode SendAsync(TECPTransmitMessage z_TransmitMessage)
		{
			if (!m_connected)
			{
				return TECPErrorCode.CONNECT_ERROR;
			}

			// Queues the message and returns NO_ERROR at once; the outcome arrives only through
			// the message's callbacks. Messages without callbacks get the defaults here, inside
			// the same lock as the enqueue.
			lock (m_TECPMessageQueue.SyncRoot)
			{
				if (z_TransmitMessage.m_callbacks == null)
				{
					z_TransmitMessage.SetCallbacks(m_callbacks);
				}
				m_TECPMessageQueue.Enqueue(z_TransmitMessage);
			}

			//Kick transmitter
			m_TransmitEvent.Set();
			return TECPErrorCode.NO_ERROR;
		}

		public void SetTimeoutGranularity(ulong z_timeoutGranularity)
		{
			m_timeoutGranularity = z_timeoutGranularity;
		}

		public ulong GetTimeoutGranularity()
		{
			return m_timeoutGranularity;
		}

		/// <summary>
		/// Loops once per m_timeoutGranularity milliseconds until the link is down. Each tick it
		/// sends an idle poll when needed, moves expired messages from the transmitted list to the
		/// timeout list, records their IDs in the history ring and reports each one.
		/// </summary>
		private void TimeoutThread()
		{
			DateTime now;
			int execTime = 0;
			int previousID = 0;
			while (true)
			{
				// execTime is 0 inside the loop, so each tick sleeps the full granularity.
				int sleepInterval = (int) m_timeoutGranularity - execTime;
				if (sleepInterval > 0)
				{
					Thread.Sleep(sleepInterval);
				}

				now = System.DateTime.Now;

				// Checked after the sleep, so the thread exits within one tick of a disconnect or
				// ShutDown.
				if (!m_connected || m_ShutDown)
				{
					break;
				}

				// previousID follows m_MessageId only when it changed, so when the link is idle a
				// poll goes out every other tick: tick 1 queues PL, its send raises m_MessageId,
				// tick 2 sees the change, tick 3 polls again. With a 500 ms tick that is a poll
				// about every second.
				if ((m_MessageId == previousID) && (!m_ignore_timeouts))
				{
					// The poll goes through SendAsync, so it is numbered, tracked and timed out
					// like any other message.
					TimeoutPoll(SyncMode.ASYNC_TIMEOUT, m_timeoutGranularity * m_TimeoutMultiplier);
					JalvadorLogger.WriteLine("TimeoutPoll");
				}
				else
				{
					previousID = m_MessageId;
				}

				// Both lists are scanned backwards so RemoveAt(i) leaves the indexes still to be
				// visited unchanged.
				lock (m_TransListLock)
				{
					DateTime temp = System.DateTime.Now;
					ulong ms = (ulong) temp.Ticks / (ulong) TimeSpan.TicksPerMillisecond;

					/* Remove from sendlist and put into timeout list*/
					for (int i = m_TECPTransmittedList.Count - 1; i >= 0; i--)
					{
						if (m_TECPTransmittedList[i].m_useTimeout)
						{
							// m_timeoutStamp is send time plus timeout in milliseconds since
							// DateTime's zero, the same scale as ms; a message expires only once
							// now is strictly past it.
							if (ms > m_TECPTransmittedList[i].m_timeoutStamp)
							{
								m_TECPTimeoutList.Add(m_TECPTransmittedList[i]);
								m_TECPTransmittedList.RemoveAt(i);
							}
						}
					}
				}

				// The history is updated under its own lock because the Receiver searches it when
				// a reply's ID is not pending.
				lock (m_TimeoutHistoryLock)
				{
					for (int i = 0; i < m_TECPTimeoutList.Count; i++)
					{
						// The index advances before writing, so the first recorded ID lands in
						// slot 1 and the ring wraps after slot 99.
						m_TimeoutHistoryIndex++;
						if (m_TimeoutHistoryIndex >= MAX_TIMEOUT_HISTORY)
						{
							m_TimeoutHistoryIndex = 0;
						}
						m_TECPTimeoutHistory[m_TimeoutHistoryIndex] = m_TECPTimeoutList[i].m_msgID;
						// Messages with callbacks hear of the timeout only through ErrorCallback
						// and, for a sync caller, the returned code. Here the response is null
						// because nothing was received.
						if ((m_TECPTimeoutList[i].m_useCallback) && (m_TECPTimeoutList[i].m_callbacks != null))
						{
							m_TECPTimeoutList[i].m_errorCode = TECPErrorCode.TIMEOUT_ERROR;
							m_TECPTimeoutList[i].m_callbacks.ErrorCallback(this, null, m_TECPTimeoutList[i].m_cmd,
																			m_TECPTimeoutList[i], TECPErrorCode.TIMEOUT_ERROR);

						}
						else if ((m_TECPTimeoutList[i].m_syncMode == SyncMode.SYNC_TIMEOUT) || (m_TECPTimeoutList[i].m_syncMode == SyncMode.ASYNC_TIMEOUT))
						{
							// A sync or async message with a _TIMEOUT mode and no callbacks raises
							// ErrorOccurred, unless timeouts are ignored or the link is already
							// down, and its waiting caller is woken.
							if (m_ErrorCallback != null && m_connected && !m_ignore_timeouts) {m_ErrorCallback.ErrorOccurred(TECPErrorCode.TIMEOUT_ERROR);}
							m_TECPTimeoutList[i].m_errorCode = TECPErrorCode.TIMEOUT_ERROR;
							m_TECPTimeoutList[i].m_SyncEvent.Set();
						}
					}
					// Cleared every tick, so each expired message is reported exactly once.
					m_TECPTimeoutList.Clear();
				}
			}
			JalvadorLogger.WriteLine("Exiting Timeout thread");
			m_TimeoutThread = null;
			execTime = (System.DateTime.Now - now).Milliseconds;
		}

		/// <summary>
		/// Sending thread. It takes one message from the queue, or waits on m_TransmitEvent in 100
		/// ms slices while the queue is empty. It stamps the message's deadline and ID, records it
		/// as pending unless no reply is expected, and writes it with SendToServer. It exits when
		/// the link goes down or a write throws.
		/// </summary>
		private void Transmitter()
		{
			try
			{
				TECPTransmitMessage nextMessage;
				while (true)
				{
					//See if we have anymore messages to send
					nextMessage = null;
					// Only the dequeue happens under the queue lock, so callers can keep
					// enqueueing while a message is being written.
					lock (m_TECPMessageQueue.SyncRoot)
					{
						if (m_TECPMessageQueue.Count != 0)
						{
							m_TransmitBusy = true;
							nextMessage = (TECPTransmitMessage)m_TECPMessageQueue.Dequeue();
						}
						else
						{
							m_TransmitBusy = false;
						}
					}

					//If not wait for some
					if (!m_TransmitBusy)
					{
						// After this wait nextMessage is still null, so the loop goes round again
						// to dequeue whatever woke it.
						while ((m_connected && (!m_ShutDown) && (!m_TransmitEvent.WaitOne(100, false))))
						{
						}
					}

					//Check whether we've been shutdown
					if (!m_connected || m_ShutDown)
					{
						break;
					}

					//Now send the message
					Monitor.Enter(m_TransmitterThreadLock);
					if (nextMessage != null)
					{
						//Record the time for timeout purposes
						if (nextMessage.m_useTimeout)
						{
							// Deadline in milliseconds, compared by TimeoutThread; it is taken at
							// send time, so time spent queued does not count.
							DateTime temp = System.DateTime.Now;
							nextMessage.m_timeoutStamp = ((ulong) temp.Ticks / (ulong) TimeSpan.TicksPerMillisecond)
															 + nextMessage.m_timeoutInterval;
						}

						// Every send, continuation blocks included, gets a fresh ID, so a reused
						// transfer message is matched by the ID of its latest block.
						m_MessageId++;
						nextMessage.m_msgID = m_MessageId;

						/* Add to our transmitted list */
						if (!nextMessage.m_noResponse)
						{
							// Added before the write so a reply that arrives immediately already
							// finds its message in the list.
							lock (m_TransListLock)
							{
								m_TECPTransmittedList.Add(nextMessage);
							}
						}

						try
						{
							SendToServer(nextMessage);
						}
						catch (Exception e)
						{
							// Reported only while still connected, so a write failing because
							// Disconnect closed the stream stays silent.
							if (m_ErrorCallback != null && m_connected) {m_ErrorCallback.ExceptionOccurred(TECPErrorCode.TRANSMIT_ERROR, e);}
							Monitor.Exit(m_TransmitterThreadLock);

							// Exit thread if in error
							m_TransmitterThread = null;
							// Wakes a synchronous caller of the failed message so it does not wait
							// for a reply that will never come.
							nextMessage.m_SyncEvent.Set();
							JalvadorLogger.WriteLine("Exiting Transmitter thread");
							return;
						}
					}
					Monitor.Exit(m_TransmitterThreadLock);
				}

				// A message dequeued just before shutdown was never sent; setting its event
				// releases any synchronous caller.
				if (nextMessage != null)
				{
					nextMessage.m_SyncEvent.Set();
				}

				JalvadorLogger.WriteLine("Exiting Transmitter thread");
				
				// Exit thread naturally
				m_TransmitterThread = null;
			}
			catch (Exception e)
			{
				JalvadorLogger.WriteLine("Exception occurred in transmitter thread");
				e.ToString();
			}
			JalvadorLogger.WriteLine("Exiting Transmitter thread");
			m_TransmitterThread = null;
		}

		/// <summary>
		/// Remove all items from the transmit buffer. This is called during disconnection
		/// </summary>
		private TECPErrorCode ClearTramsmitterList()
		{
			TECPErrorCode returnCode = TECPErrorCode.NO_ERROR;
			TECPTransmitMessage nextMessage;
			lock (m_TECPMessageQueue.SyncRoot)
			{
				while (m_TECPMessageQueue.Count != 0)
				{
					nextMessage = (TECPTransmitMessage)m_TECPMessageQueue.Dequeue();
					returnCode = TECPErrorCode.TRANSMIT_ERROR;
					// Callback messages are not woken here; their ErrorCallback implementations
					// set m_SyncEvent for the synchronous modes.
					if (nextMessage.m_useCallback)
					{
						if (nextMessage.m_callbacks != null )
						{
							nextMessage.m_callbacks.ErrorCallback(this, null, null,
															nextMessage, returnCode);
						}
					}
					else
					{
						nextMessage.m_SyncEvent.Set();
					}
				}
				// The Transmitter has already stopped, so nothing will reset this flag otherwise.
				m_TransmitBusy = false;
			}
			return returnCode;
		}

		/// <summary>
		/// Reflects the Transmitter's last check of the queue rather than whether bytes are being
		/// written right now.
		/// </summary>
		public bool IsTransmitBussy()
		{
			return m_TransmitBusy;
		}

		/// <summary>
		/// Send a message to the server
		/// </summary>
        private void SendToServer(TECPTransmitMessage transMsg)
		{
			// Encodes one message and writes it in a single call. The body is every data item as a
			// format byte followed by its value, with nested arrays and lists expanded in place.
			// The header then holds the length of everything after the length field (8 header
			// bytes plus the body, so a 40-byte body gives 48), the message ID, the two-letter
			// command ID, the version and the item count.
			int			  encodingStrLen = 0;
			Command		  cmd = transMsg.m_cmd;
            #region Transmit
                // Clear write buffers
				data.m_Index = 0;
				hdr.m_Index = 0;


				// An explicit stack replaces recursion: each context holds an item array and the
				// index to resume from, and a nested list is encoded completely before its parent
				// carries on.
				Stack<DataEncodingContext> dataEncContStack = new Stack<DataEncodingContext>();

				// create first structure
				// structure read from back to front
				dataEncContStack.Push(new DataEncodingContext(cmd.m_DataItem));

				// For items [INT32, LIST of 2, BOOL]: pass 1 writes the INT32 and the count 2,
				// saves resume index 2 and pushes the list; pass 2 writes both elements and pops;
				// pass 3 resumes the parent at BOOL and pops it.
				while (dataEncContStack.Count > 0)
				{
					DataEncodingContext currDataEncContext = dataEncContStack.Peek();
					DataItem[] currDataItems = currDataEncContext.m_DataItem;
					bool pushedContext = false;

					// Starts at the context's saved m_Count so a parent resumes just after the
					// nested item it pushed.
					for (int i = currDataEncContext.m_Count; i < currDataEncContext.m_UpperBounds; i++)
					{
						// The enum's numeric value is the format code on the wire, written before
						// each item's value.
						data.EncodeByte((byte)(int)currDataItems[i].SelectedDataFormat);
						switch (currDataItems[i].SelectedDataFormat)
						{
							case DataFormat.DF_INT32:
								// bool.ToString text is accepted, with True sent as -1.
								if (currDataItems[i].Value == "True")
								{
									data.EncodeInt32(-1);
								}
								else if (currDataItems[i].Value == "False")
								{
									data.EncodeInt32(0);
								}
								else
								{
									data.EncodeInt32(Int32.Parse(currDataItems[i].Value));
								}
								break;
							case DataFormat.DF_NUMBER:
								if (currDataItems[i].Value == "True")
								{
									data.EncodeNumber(-1);
								}
								else if (currDataItems[i].Value == "False")
								{
									data.EncodeNumber(0);
								}
								else
								{
									data.EncodeNumber(Double.Parse(currDataItems[i].Value));
								}
								break;
							case DataFormat.DF_STRLEN:
								data.EncodeStrLen(currDataItems[i].Value);
								break;
							case DataFormat.DF_TRIOSTRING:
								data.EncodeJalvadorString(currDataItems[i].Value);
								break;
							case DataFormat.DF_WSTRLEN:
								data.EncodeWStrLen(currDataItems[i].Value);
								break;
							case DataFormat.DF_RAW:
								//First save of our length, then save it at the end of the message
								encodingStrLen = data.m_Index - 2;
								// encodingStrLen points two bytes back, past this item's own
								// format byte, at the value byte of the EOF flag that must
								// directly precede the raw item; after the block is read that byte
								// is rewritten to 1 at end of file and 0 otherwise.
								bool eof = data.EncodeRaw(transMsg.m_FileData.m_ReadFileStream);
								int tmpIndex = data.m_Index;
								data.m_Index = encodingStrLen;
								if (eof)
								{
									transMsg.m_FileData.m_ReadFileStream.Close();
									transMsg.m_FileData.m_ReadFileStream = null;
									transMsg.m_FileData.m_ReadFilename = null;
									data.EncodeByte(1);
								}
								else
								{
									data.EncodeByte(0);
								}
								data.m_Index = tmpIndex;
								break;
							case DataFormat.DF_BOOL:
								// Unlike DF_INT32, True is sent as 1 here; an empty string gives 0
								// and anything else is parsed and cast to byte.
								if (currDataItems[i].Value == "True")
								{
									data.EncodeByte(1);
								}
								else if (currDataItems[i].Value == "False")
								{
									data.EncodeByte(0);
								}
								else
								{
									data.EncodeByte((byte)((currDataItems[i].Value.Length > 0) ? Int32.Parse(currDataItems[i].Value) : 0));
								}
								break;
							case DataFormat.DF_ARRAY:
								// The second dimension is written before the first, followed by
								// every entry of the selected list.
								data.EncodeInt32(currDataItems[i].SelectedListItems.m_ArrayDim2);
								data.EncodeInt32(currDataItems[i].SelectedListItems.m_ArrayDim1);
								currDataEncContext.m_Count = i + 1;
								dataEncContStack.Push(
									new DataEncodingContext(
										currDataItems[i].SelectedListItems.m_ListItems,
										currDataItems[i].SelectedListItems.m_ListItems.Length
									)
								);
								pushedContext = true;
								break;
							case DataFormat.DF_LIST:
								// For a list, Value holds how many entries to send; only that many
								// from the start of the selected list are encoded.
								int numDataItems = Int32.Parse(currDataItems[i].Value);
								data.EncodeInt32(numDataItems);
								currDataEncContext.m_Count = i + 1;
								dataEncContStack.Push(
									new DataEncodingContext(
										currDataItems[i].SelectedListItems.m_ListItems,
										numDataItems
									)
								);
								pushedContext = true;
								break;
							case DataFormat.DF_TIME:
								// Whole seconds since 1970-01-01 from the parsed text, e.g. one
								// day after the epoch gives 86400.
								long totalSeconds = (long)(DateTime.Parse(currDataItems[i].Value) - m_StartDate).TotalSeconds;
								data.EncodeTime(totalSeconds);
								break;
							case DataFormat.DF_RANGE:
								string strVal = currDataItems[i].Value.ToString();
								// A range is written as "a..b": splitting "3..7" on '.' gives "3",
								// "" and "7", so 3 and 7 are encoded; "3.7" or "3...7" throws.
								string[] splitValues = strVal.Split('.');
								if (splitValues.Length != 3 || splitValues[1].Length != 0)
								{
									throw new Exception("Range incorrectly formatted");
								}
								data.EncodeInt32(Int32.Parse(splitValues[0]));
								data.EncodeInt32(Int32.Parse(splitValues[2]));
								break;
						}

						// A nested list was pushed, encode it before carrying on with this one
						if (pushedContext)
						{
							break;
						}
					}

					// A context is popped only once all its items are written; after a push it
					// stays so it can resume.
					if (!pushedContext)
					{
						dataEncContStack.Pop();
					}
				}
				
				// Now do the header
				hdr.EncodeInt32(8 + data.m_Index);
				hdr.EncodeInt32(transMsg.m_msgID);
				hdr.EncodeChar2(cmd.m_CmdId);
				hdr.EncodeByte(cmd.m_Version);
				hdr.EncodeByte((byte)cmd.m_NumDataItems);

				// And combine the write buffers into one for writing out
				byte[] fullData = new byte[hdr.m_Index + data.m_Index];
				// Header and body are joined so that one Write call sends the whole message.
				Array.Copy(hdr.m_Buffer, 0, fullData, 0, hdr.m_Index);
				Array.Copy(data.m_Buffer, 0, fullData, hdr.m_Index, data.m_Index);

				// This Write runs on the Transmitter thread; any exception from it reaches the
				// Transmitter's catch.
				m_ConnectionStream.Write(fullData, 0, fullData.Length);
				if (m_UseLogging)
				{
					JalvadorLogger.WriteLine("Send Hdr:" + DumpBytes(hdr.m_Buffer, 65535) +
										 " Dat:" + DumpBytes(data.m_Buffer, 35));
				}
            #endregion
		}

        /// <summary>
        /// Reading thread. For each message it reads the fixed-size header, takes the body length
        /// from it, reads the body and decodes it into a TECPResponseMessage. It then picks a reply
        /// layout and matches the message ID against pending messages. Exceptions end the thread
        /// and are reported only while still connected.
        /// </summary>
        private void Receiver()
        {
            TECPResponseMessage transReceiveMessage = null;
            TECPTransmitMessage transSendMessage = null;
            BinaryReader reader = null;
            try
            {
                reader = new BinaryReader(m_ConnectionStream);
                byte[] updatedHeader = new byte[Constants.SL_MESSAGE_HDR];
                byte[] dataRead = new byte[Constants.SL_MAX_DATA_SIZE];
                int bytesToRead = 0;
                // While we are connected
                while (m_connected && (!m_ShutDown))
                {
                    #region Receive
                    bytesToRead = 0;
                    //Read the header
                    do
                    {
                        List<Socket> readSockets = new List<Socket>() { 
							m_TCPClient.Client
							};
                        // Socket.Select waits up to 100000 µs, i.e. 100 ms, and leaves the list
                        // empty if nothing is readable, so the loop can notice a disconnect or
                        // ShutDown between reads.
                        Socket.Select(readSockets, null, null, 100000);
                        int recvSize;
                        if (readSockets.Count != 0)
                        {
                            recvSize = reader.Read(updatedHeader, bytesToRead, Constants.SL_MESSAGE_HDR - bytesToRead);
                            // A read of zero bytes means the peer closed the connection; the
                            // exception ends the thread through its catch.
                            if (recvSize <= 0)
                            {
                                throw new ObjectDisposedException(string.Format("Socket read returned {0}", recvSize));
                            }
                            else
                            {
                                bytesToRead += recvSize;
                            }
                        }
                    } while ((bytesToRead < Constants.SL_MESSAGE_HDR) && (m_connected && (!m_ShutDown)));

                    if (m_connected && (!m_ShutDown))
                    {
                        // The length is little-endian: bytes 6C 00 00 00 give 108.
                        int totalWithout = updatedHeader[0] + (updatedHeader[1] << 8) + (updatedHeader[2] << 16) + (updatedHeader[3] << 24);
                        // Data length is the total minus the 8 header bytes after the length
                        // field, written here as "- SL_MESSAGE_HDR + 4". For example, a length of 108 means
                        // 100 data bytes follow the 12-byte header.
                        int dataLength = totalWithout - Constants.SL_MESSAGE_HDR + 4;
						// dataRead has a fixed size, so a length outside 0..SL_MAX_DATA_SIZE ends
						// the thread instead of reading past the buffer.
						if(dataLength < 0 || dataLength > Constants.SL_MAX_DATA_SIZE)
						{
							throw new Exception("Packet length out of range");
						}
                        int bytesRead = 0;

                        //Now read the rest of the data, but only if there is anything
                        if (dataLength > 0)
                        {
                            do
                            {
                                List<Socket> readSockets = new List<Socket>() { m_TCPClient.Client };
                                Socket.Select(readSockets, null, null, 100000);
                                int recvSize;
                                if (readSockets.Count != 0)
                                {
                                    recvSize = reader.Read(dataRead, bytesRead, dataLength - bytesRead);
                                    if (recvSize <= 0)
                                    {
                                        throw new ObjectDisposedException(string.Format("Socket read returned {0}", recvSize));
                                    }
                                    else
                                    {
                                        bytesRead += recvSize;
                                    }
                                }
                            } while ((bytesRead < dataLength) && (m_connected && (!m_ShutDown)));
                            if (!m_connected || m_ShutDown)
                            {
                                // The body was abandoned on disconnect; continue goes back to the
                                // loop condition, which now ends the loop.
                                continue;
                            }
                        }

                        if (m_UseLogging)
                        {
                            JalvadorLogger.WriteLine("Recv Hdr:" + DumpBytes(updatedHeader, 65535) +
                                                 " Dat:" + DumpBytes(dataRead, 20));
                        }
                        #endregion Receive
                        #region Find stuff

                        // Find message in our hash table
                        transReceiveMessage = new TECPResponseMessage();
                        // dataRead is reused for every message, so setFields must be given this
                        // header, whose length fixes how much of the buffer belongs to the
                        // message.
                        transReceiveMessage.setFields(updatedHeader, dataRead);

                        // Hashtable returns null for an unknown ID, which is handled just below.
                        Command[] commandList = (Command[])m_correctResp[transReceiveMessage.m_cmd];

                        // The reply is dropped; its request, if any, stays pending until
                        // TimeoutThread expires it or Disconnect releases it.
                        if (commandList == null)
                        {
                            if (m_ErrorCallback != null) {m_ErrorCallback.ErrorOccurred(TECPErrorCode.RECEIVE_ERROR);}
                            continue;
						}

                        Command command = null;
                        // The first layout with the same item count and the same format for every
                        // item wins; if none matches, command stays null and callbacks receive
                        // null.
                        foreach (Command thisCommand in commandList)
                        {
                            if (command != null)
                            {
                                break;
                            }

                            if (thisCommand.m_DataItem.Length == transReceiveMessage.m_data.Length)
                            {
                                command = thisCommand;
                                for (int i = 0; i < thisCommand.m_DataItem.Length; i++)
                                {
                                    if (thisCommand.m_DataItem[i].SelectedDataFormat != transReceiveMessage.m_data[i].m_DataFormat)
                                    {
                                        command = null;
                                        break;
                                    }
                                }
                            }
                        }
                        #endregion Find stuff
                        #region Lookup

						// Searched newest first; the entry is removed as soon as it is found, so a
						// duplicate reply with the same ID is treated as unknown.
						lock (m_TransListLock)
						{
							// See if we are expecting this message id in our structure.
							transSendMessage = null;
							for (int i = m_TECPTransmittedList.Count - 1; i >= 0; i--)
							{
								if (m_TECPTransmittedList[i].m_msgID == (long) transReceiveMessage.m_msgID)
								{
									transSendMessage = m_TECPTransmittedList[i];
									m_TECPTransmittedList.RemoveAt(i);
									break;
								}
							}
						}
                            

						/* PC Sent a message. It is now being answered */
						if (transSendMessage != null)
						{
							// See if it was initiated with a callback
							if ((transSendMessage.m_useCallback) && (transSendMessage.m_callbacks != null))
							{
								// For callback messages the callback alone decides when a
								// synchronous caller is woken; the Receiver only sets m_errorCode
								// beforehand.
								if (transReceiveMessage.m_cmd.CompareTo("er") == 0)
								{
									transSendMessage.m_errorCode = TECPErrorCode.SERVER_ERROR;
									transSendMessage.m_callbacks.ErrorCallback(this, transReceiveMessage, command,
																				transSendMessage, TECPErrorCode.SERVER_ERROR);
								}
								else
								{
									transSendMessage.m_errorCode = TECPErrorCode.NO_ERROR;
									transSendMessage.m_callbacks.SuccessCallback(this, transReceiveMessage, command, transSendMessage);
								}
							}
							// Otherwise, normal sync or async
							else
							{
								// Without callbacks the reply is kept in m_result only on success,
								// so after an "er" reply callers see SERVER_ERROR with m_result
								// still empty.
								if (transReceiveMessage.m_cmd.CompareTo("er") == 0)
								{
									transSendMessage.m_errorCode = TECPErrorCode.SERVER_ERROR;
								}
								else
								{
									transSendMessage.m_errorCode = TECPErrorCode.NO_ERROR;
									transSendMessage.m_result = transReceiveMessage;
								}
								transSendMessage.m_SyncEvent.Set();
							}
						}
						else
						{
							/* Not found. Maybe it was a timeout message */
							bool foundTimeout = false;
							// A reply to a message that already timed out is found in the history
							// ring and silently dropped.
							lock (m_TimeoutHistoryLock)
							{
								for (int i = 0; i < MAX_TIMEOUT_HISTORY; i++)
								{
									if (m_TECPTimeoutHistory[i] == (long)transReceiveMessage.m_msgID)
									{
										m_TECPTimeoutHistory[i] = -1;
										foundTimeout = true;
										break;
									}
								}
							}
							if (!foundTimeout)
							{
								JalvadorLogger.WriteLine("Error, received an unknown message ID {0}", transReceiveMessage.m_msgID);
								JalvadorLogger.WriteLine(transReceiveMessage.m_cmd);
								if (m_ErrorCallback != null) { m_ErrorCallback.ErrorOccurred(TECPErrorCode.MESSAGEID_ERROR); }
							}
                        }
                        #endregion Lookup
                    }
                }// while (ACTIVE)
            }
            catch (EndOfStreamException e)
            {
                JalvadorLogger.WriteLine("Incomplete read" + e.ToString());
                // Each handler reports only while still connected, so a read ended by Disconnect
                // closing the stream does not raise an error.
                if (m_ErrorCallback != null && m_connected) {m_ErrorCallback.ExceptionOccurred(TECPErrorCode.RECEIVE_ERROR, null);}
            }
            catch (IOException e)
            {
                JalvadorLogger.WriteLine("Read aborted with IO exception" + e.StackTrace);
                if (m_ErrorCallback != null && m_connected) {m_ErrorCallback.ExceptionOccurred(TECPErrorCode.RECEIVE_ERROR, null);}
            }
            catch (ObjectDisposedException e)
            {
                JalvadorLogger.WriteLine("Socket closed" + e.StackTrace);
                if (m_ErrorCallback != null && m_connected) {m_ErrorCallback.ExceptionOccurred(TECPErrorCode.RECEIVE_ERROR, null);}
            }
            catch (Exception e)
            {
                JalvadorLogger.WriteLine("Read aborted with exception" + e.StackTrace);
                if (m_ErrorCallback != null && m_connected) {m_ErrorCallback.ExceptionOccurred(TECPErrorCode.RECEIVE_ERROR, e);}
            }

            if (transReceiveMessage != null)
            {
                transReceiveMessage.printData();
            }

            JalvadorLogger.WriteLine("Exiting Reciever thread");
            JalvadorLogger.WriteLine("Connection closed");

            if (reader != null)
            {
                // Closing the BinaryReader also closes the connection stream it wraps.
                reader.Close();
            }

            // Signals Disconnect that the Receiver has finished.
            m_ReceiverThread = null;
        }

		/// <summary>
		/// Formats bytes as two-digit hex, each followed by a space, stopping after z_limit bytes:
		/// {0x0A, 0xFF} gives "0A FF ".
		/// </summary>
		public static string DumpBytes(byte[] z_Data, int z_limit)
		{
			string returnString = "";

			int limitCount = 0;
			foreach (byte item in z_Data)
			{
				returnString += string.Format("{0:X2} ", item);
				if (++limitCount >= z_limit)
				{
					break;
				}
			}
			return returnString;
		}

		/// <summary>
		/// Exceptions from stopping the local server are logged, not passed to the caller.
		/// </summary>
		public void ServerStop()
		{
			try
			{
				server.Stop();
			}
			catch (Exception e)
			{
				JalvadorLogger.WriteLine("Server Shutdown Exception: " + e);
			}
		}

		/// <summary>
		/// Always stops the local server first, so a new start replaces the old one.
		/// </summary>
		public void ServerStart(string address, int port, string TGDDirectory)
		{
			ServerStop();
			try
			{
				// A port of 0 leaves the server stopped.
				if (port != 0)
				{
					server.Start(address, port, TGDDirectory);
				}
			}
			catch (Exception e)
			{
				JalvadorLogger.WriteLine("Server Shutdown Exception: " + e);
			}
		}

		public void ServerHMIFileChanged(string HMIFileName, int HMIFileSize)
		{
			server.HMIFileName = HMIFileName;
			server.HMIFileSize = HMIFileSize;
		}

		public void ServerHMIPageChanged(string HMIPage)
		{
			server.SetHMIPage(HMIPage);
		}

		/// <summary>
		/// Attached only to asynchronous IN messages; it logs the outcome but does not store the
		/// file name, size or poll timeout as the synchronous Init path does.
		/// </summary>
		public class InitCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'in' callback called");
			}
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'IN'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'IN'");
				}
			}
		}

		//Public inner class to handle single file download.
		public class FileGetCallback : ITECPResponseCallback
		{
			/// <summary>
			/// Handles every reply to a download's first FG message. An "fa" reply deletes the temp
			/// file. A "files are same" reply only sets m_FileCRCEqual. Otherwise the block is
			/// appended, and either FH is sent for more or, at EOF, the temp file replaces the
			/// destination. A synchronous caller is woken only when the transfer ends.
			/// </summary>
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'fg' callback called");// Response
				FileData fileData = z_trans.m_FileData;

				/* Clean up temp file if abort */
				if (z_mesg.m_cmd.Equals("fa"))
				{
					// The Receiver passes any reply whose ID matches, so an abort reply arrives
					// here as a success; the partial temp file is discarded.
					JalvadorLogger.WriteLine("'fa' occured during an 'FG'");
					fileData.m_WriteFileStream.Close();
					File.Delete(fileData.m_WriteFilename);
					if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
					{
						z_trans.m_SyncEvent.Set();
					}
				}
				/* Otherwise write out the data */
				else
				{
					// When the server reports identical files it sends the short two-item "fg"
					// layout, so data[8] is only read when the flag is false.
					if (!((bool)z_mesg.m_data[0].m_Value))
					{
						fileData.m_WriteFileStream.Write((byte[])z_mesg.m_data[8].m_Value, 0,
														((byte[])z_mesg.m_data[8].m_Value).Length);
						// data[3] is the EOF flag; while it is false the handles from data[1] and
						// data[2] are sent back in FH.
						if (!((bool)z_mesg.m_data[3].m_Value))
						{
							int clientHandle = int.Parse(z_mesg.m_data[1].m_Value.ToString());
							int serverHandle = int.Parse(z_mesg.m_data[2].m_Value.ToString());

							owner.FileGetNextBlock(
													 clientHandle,
													 serverHandle,
													 z_trans.m_syncMode,
													 z_trans.m_timeoutInterval,
													 (string)z_trans.m_extra,
													 z_trans);
						}
						else
						{
							fileData.m_WriteFileStream.Close();
							// We can't copy or move the file in Windows CE/Pocket PC becuause the file is opened by the OS. We can't close it.
							// Therefore delete and move with File.Move.
							try
							{
								// The destination is deleted first because File.Move fails if the
								// target already exists.
								if (File.Exists((string)z_trans.m_extra))
								{
									File.Delete((string)z_trans.m_extra);
								}
								File.Move(fileData.m_WriteFilename, (string)z_trans.m_extra);
								File.Delete(fileData.m_WriteFilename);
							}
							catch (Exception e)
							{
								JalvadorLogger.WriteLine("File move failed in 'fg' callback: " + e);
								ErrorCallback(owner, z_mesg, z_command, z_trans, TECPErrorCode.WRITEFILE_ERROR);
							}
							if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
							{
								z_trans.m_SyncEvent.Set();
							}
						}
					}
					else
					{
						// Read by the synchronous FileGet to report that no file was fetched.
						z_trans.m_FileData.m_FileCRCEqual = true;
						if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
						{
							z_trans.m_SyncEvent.Set();
						}
					}
				}
			}
			/// <summary>
			/// Logs by error kind and wakes a synchronous caller; z_mesg is read only for
			/// SERVER_ERROR, since timeouts and flushed queues pass null.
			/// </summary>
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.WRITEFILE_ERROR)
				{
					JalvadorLogger.WriteLine("Error writting to file in 'fg'");
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'FG'");
				}
				else if (z_err == TECPErrorCode.FILE_BUSY_ERROR)
				{
					JalvadorLogger.WriteLine("File busy error response from 'FG'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'FG'");
				}

				// m_errorCode was already set by whoever called this, so the woken caller sees the
				// right code.
				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
		}
	
		//Public inner class to handle Get NextBlock.
		public class FileGetNextBlockCallback : ITECPResponseCallback
		{
			/// <summary>
			/// Handles replies to FH continuation blocks: append the block, request the next one
			/// while EOF is false, and on the last block move the temp file into place and wake a
			/// synchronous caller.
			/// </summary>
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'fh' callback called");
				FileData fileData = z_trans.m_FileData;

				/* Clean up temp file if abort */
				if (z_mesg.m_cmd.Equals("fa"))
				{
					JalvadorLogger.WriteLine("'fa' occured during an 'FH'");
					fileData.m_WriteFileStream.Close();
					File.Delete(fileData.m_WriteFilename);
					if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
					{
						z_trans.m_SyncEvent.Set();
					}
				}
				/* Otherwise write out the data */
				else
				{
					// In the "fh" layout the block is item 3 and the EOF flag item 2, unlike the
					// first "fg" reply.
					fileData.m_WriteFileStream.Write((byte[])z_mesg.m_data[3].m_Value, 0,
													((byte[])z_mesg.m_data[3].m_Value).Length);
					if (!((bool)z_mesg.m_data[2].m_Value))
					{
						int clientHandle = int.Parse(z_mesg.m_data[0].m_Value.ToString());
						int serverHandle = int.Parse(z_mesg.m_data[1].m_Value.ToString());

						owner.FileGetNextBlock(
														 clientHandle,
														 serverHandle,
														 z_trans.m_syncMode,
														 z_trans.m_timeoutInterval,
														 (string)z_trans.m_extra,
														 z_trans);
						// The user callback is told about each continuation block after the next
						// request is queued, with counts 0, 1, 2 for the first, second and third
						// FH blocks.
						if (z_trans.m_FileGetUserCallback != null)
						{
							z_trans.m_FileGetUserCallback.OnBlockTransfer(fileData.m_WriteFilename, z_trans.m_FileGetBlockCount++);
						}
					}
					else
					{
						fileData.m_WriteFileStream.Close();
						// We can't copy or move the file in Windows CE/Pocket PC becuause the file is opened by the OS. We can't close it.
						// Therefore delete and move with File.Move.
						try
						{
							if (File.Exists((string)z_trans.m_extra))
							{
								File.Delete((string)z_trans.m_extra);
							}
							File.Move(fileData.m_WriteFilename, (string)z_trans.m_extra);
							File.Delete(fileData.m_WriteFilename);
						}
						catch (Exception e)
						{
							JalvadorLogger.WriteLine("File copy failed in 'fh' callback: " + e);
							ErrorCallback(owner, z_mesg, z_command, z_trans, TECPErrorCode.WRITEFILE_ERROR);
						}
						if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
						{
							z_trans.m_SyncEvent.Set();
						}
					}
				}
			}
			/// <summary>
			/// Same handling as the FG error path, under the FH labels.
			/// </summary>
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.WRITEFILE_ERROR)
				{
					JalvadorLogger.WriteLine("Error writting to file in 'fh'");
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'FH'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'FH'");
				}

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
		}

		/// <summary>
		/// Drives an upload: after each "fs" or "ft" reply, if the read stream is still open the
		/// last block did not reach EOF and FT is sent with the returned handles; once SendToServer
		/// has closed the stream the upload is done and a synchronous caller is woken. A file
		/// needing three blocks goes FS, FT, FT.
		/// </summary>
		public class FileSendCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'fs' callback called");
				FileData fileData = z_trans.m_FileData;
				if (z_mesg.m_cmd.Equals("fa"))
				{
					JalvadorLogger.WriteLine("'fa' occured during an 'FS'");
					if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
					{
						z_trans.m_SyncEvent.Set();
					}
				}
				else
				{
					// SendToServer nulls m_ReadFileStream when a block reaches end of file, which
					// is what ends the chain.
					if (fileData.m_ReadFileStream != null)
					{
						int clientHandle = int.Parse(z_mesg.m_data[0].m_Value.ToString());
						int serverHandle = int.Parse(z_mesg.m_data[1].m_Value.ToString());
						owner.FileSendNextBlock(
														 clientHandle,
														 serverHandle,
														 z_trans.m_syncMode,
														 z_trans.m_timeoutInterval,
														 z_trans);
					}
					else if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
					{
						z_trans.m_SyncEvent.Set();
					}
				}
			}
			/// <summary>
			/// Wakes a synchronous caller after logging; the upload chain stops because no further
			/// FT is sent.
			/// </summary>
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.WRITEFILE_ERROR)
				{
					JalvadorLogger.WriteLine("Error writting to file in 'fs'");
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'FS'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'FS'");
				}

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
		}

        #region FileListCallback
        /// <summary>
        /// Accumulates a directory listing across FL and FM replies into the list held in m_extra,
        /// sending FM until the EOL flag is set and then waking a synchronous caller.
        /// </summary>
        public class FileListCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'fl' callback called");
				if (z_mesg.m_cmd.Equals("fa"))
				{
					JalvadorLogger.WriteLine("'fa' occured during an 'FL'");
					if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
					{
						z_trans.m_SyncEvent.Set();
					}
				}
				else
				{
					ArrayList total;
					if (z_trans.m_extra == null)
					{
						total = new ArrayList();
					}
					else
					{
						total = (ArrayList) z_trans.m_extra;
						// Only the first block (FL) starts the list; each FM continuation adds to it.
						if (z_trans.m_cmd.m_CmdId == "FL")
							total.Clear();
					}
					// The listing item's Value is comma-separated text whose first field is the
					// number of rows present in this block.
					string[] values = z_mesg.m_data[3].m_Value.ToString().Split(',');
					int Num = int.Parse(values[0]);
					int seconds = int.Parse(values[1]);

					// Each row has five fields: a name and four integers, passed in order to
					// TECPFileData.
					for (int i = 0; i < Num; i++)
					{
						total.Add(new TECPFileData(
												z_mesg.m_data[3].m_ListItems[i][0].m_Value.ToString(),
											    int.Parse(z_mesg.m_data[3].m_ListItems[i][1].m_Value.ToString()),
											    int.Parse(z_mesg.m_data[3].m_ListItems[i][2].m_Value.ToString()),
			                                    int.Parse(z_mesg.m_data[3].m_ListItems[i][3].m_Value.ToString()),
											    int.Parse(z_mesg.m_data[3].m_ListItems[i][4].m_Value.ToString())));
					}
					z_trans.m_extra = total;
					// data[0] is EOL; while it is false the handles in data[1] and data[2] fetch
					// the next block.
					if (!((bool)z_mesg.m_data[0].m_Value))
					{
						int clientHandle = int.Parse(z_mesg.m_data[1].m_Value.ToString());
						int serverHandle = int.Parse(z_mesg.m_data[2].m_Value.ToString());

						owner.FileListNext(
													 clientHandle,
													 serverHandle,
													 z_trans.m_syncMode,
													 z_trans.m_timeoutInterval,
													 z_trans);
					}
					else if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
					{
						z_trans.m_SyncEvent.Set();
					}
				}
			}
			/// <summary>
			/// Logs and wakes a synchronous caller; entries gathered so far remain in m_extra.
			/// </summary>
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'FL'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'FL'");
				}

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
		}
        #endregion FileListCallback

		/// <summary>
		/// Used by FileAbort for both modes; wakes a synchronous caller once the abort is answered.
		/// </summary>
		public class FileAbortCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'fa' callback called");
				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'FA'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'FA'");
				}

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
		}

		/// <summary>
		/// Attached only to asynchronous VarSet messages, so there is never a waiting caller to
		/// wake.
		/// </summary>
		public class VarSetCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'vs' callback called");
			}
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'VS'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'VS'");
				}

			}
		}

		/// <summary>
		/// Attached only to asynchronous VarInfo; the data type is parsed but not stored, unlike
		/// the synchronous path that updates the local server.
		/// </summary>
		public class VarInfoCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'vi' callback called");
				int tmp = int.Parse(z_mesg.m_data[0].m_Value.ToString());
			}
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'VI'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'VI'");
				}

			}
		}

		/// <summary>
		/// Shared as the asynchronous callback of VarGet, ParamBlockGetValues, ParamBlockP7,
		/// ParamBlockP8 and WriteChannel; it only logs the first reply item.
		/// </summary>
		public class VarGetCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'vg' callback called");

				JalvadorLogger.WriteLine(z_mesg.m_data[0].m_Value.ToString());
			}
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'VG'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'VG'");
				}

			}
		}

		/// <summary>
		/// Collects variable rows into m_extra and keeps requesting chunks through ListVarsNext
		/// while each reply fills its whole window. With a chunk of 10 and 25 variables the replies
		/// hold 10, 10 and 5 rows; with exactly 20, a third request returns 0 rows and ends the
		/// listing.
		/// </summary>
		public class VarListCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'lv' callback called");
				ArrayList total;
				if (z_trans.m_extra == null)
				{
					total = new ArrayList();
				}
				else
				{
					total = (ArrayList) z_trans.m_extra;
				}

				// data[0] is the number of rows returned; each row of data[1] holds a name and an
				// integer for TECPVarData.
				int Num = int.Parse(z_mesg.m_data[0].m_Value.ToString());

				int startIdx = int.Parse(z_trans.m_cmd.m_DataItem[1].Value.ToString());
				int endIdx = int.Parse(z_trans.m_cmd.m_DataItem[2].Value.ToString());

				for (int i = 0; i < Num; i++)
				{

					total.Add(new TECPVarData(z_mesg.m_data[1].m_ListItems[i][0].m_Value.ToString(),
											    int.Parse(z_mesg.m_data[1].m_ListItems[i][1].m_Value.ToString())));
				}
				z_trans.m_extra = total;
				// The window size comes from the request this reply answers, so a change of chunk
				// size during a listing is judged against the window actually requested.
				int expectedRows = endIdx - startIdx + 1;

				// If we got the maximum number of rows, then there are probably more.
				if (Num == expectedRows)
				{
					// The synchronous caller is not woken yet; it keeps waiting until a short
					// chunk ends the listing.
					owner.ListVarsNext(z_trans);
				}
				else if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
			/// <summary>
			/// Logs and wakes a synchronous caller, ending the chunk chain; rows already gathered
			/// stay in m_extra.
			/// </summary>
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'VG'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'VG'");
				}

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
		}

		/// <summary>
		/// Used by FileRename for both modes; wakes a synchronous caller on success.
		/// </summary>
		public class FileRenameCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'fr' callback called");
				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'FR'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'FR'");
				}

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
		}

		/// <summary>
		/// Attached only to asynchronous FileDelete messages.
		/// </summary>
		public class FileDeleteCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'fd' callback called");
				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'FD'");
				}

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
		}

		/// <summary>
		/// Attached only to asynchronous FileCopy messages.
		/// </summary>
		public class FileCopyCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'fc' callback called");
				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'FC'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'FC'");
				}

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
		}

		/// <summary>
		/// Handles the single LP reply: the array's Value text starts with the row count, and each
		/// row of six fields, a name, three integers and two booleans, is appended to the list in
		/// m_extra without clearing it first.
		/// </summary>
		public class ListProgsCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'lp' callback called");
				if (z_mesg != null)
				{
					ArrayList total;
					if (z_trans.m_extra == null)
					{
						total = new ArrayList();
					}
					else
					{
						total = (ArrayList) z_trans.m_extra;
					}
					// The count is the first comma-separated field of the array's Value text.
					int Num = int.Parse(((string) z_mesg.m_data[0].m_Value).Split(',')[0]);
					for (int i = 0; i < Num; i++)
					{
						total.Add(new TECPProgData(z_mesg.m_data[0].m_ListItems[i][0].m_Value.ToString(),
												   int.Parse(z_mesg.m_data[0].m_ListItems[i][1].m_Value.ToString()),
												   int.Parse(z_mesg.m_data[0].m_ListItems[i][2].m_Value.ToString()),
												   int.Parse(z_mesg.m_data[0].m_ListItems[i][3].m_Value.ToString()),
												   (bool) z_mesg.m_data[0].m_ListItems[i][4].m_Value,
												   (bool) z_mesg.m_data[0].m_ListItems[i][5].m_Value
												   )
												);
					}
					z_trans.m_extra = total;
				}

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'LP'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'LP'");
				}

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
		}

		/// <summary>
		/// Wakes a synchronous caller on success or error.
		/// </summary>
		public class ParamBlockDefineCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'p0' callback called");

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'LP'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'LP'");
				}

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
		}

		/// <summary>
		/// Wakes a synchronous caller on success or error, like the define callback.
		/// </summary>
		public class ParamBlockAppendCallback : ITECPResponseCallback
		{
			public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
			{
				JalvadorLogger.WriteLine("'p1' callback called");

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
			public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
			{
				if (z_err == TECPErrorCode.SERVER_ERROR)
				{
					JalvadorLogger.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
				}
				else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
				{
					JalvadorLogger.WriteLine("Timeout error response from 'LP'");
				}
				else
				{
					JalvadorLogger.WriteLine("Unknown error reponse from 'LP'");
				}

				if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
				{
					z_trans.m_SyncEvent.Set();
				}
			}
		}

		/// <summary>
		/// Callbacks fired when a response or an error arrives for a transmitted message
		/// </summary>
		public interface ITECPResponseCallback
		{
			/// <summary>
			/// z_command is the reply layout the Receiver matched, or null when none matched.
			/// </summary>
			void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans);
			/// <summary>
			/// z_mesg is null for timeouts and for messages flushed at disconnect; z_command is
			/// also null in the flushed case.
			/// </summary>
			void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err);
		}
		/// <summary>
		/// Command methods treat ASYNC and ASYNC_TIMEOUT as queue-and-return and the other two as
		/// blocking. For messages without callbacks, TimeoutThread wakes the caller and sets
		/// TIMEOUT_ERROR only in the _TIMEOUT modes.
		/// </summary>
		public enum SyncMode { SYNC, SYNC_TIMEOUT, ASYNC, ASYNC_TIMEOUT };

		/// <summary>
		/// One instance of each callback is shared by all messages; per-transfer state lives on the
		/// TECPTransmitMessage (file data, m_extra, block count), so concurrent transfers do not
		/// share state here.
		/// </summary>
		public InitCallback m_initCallback						= new InitCallback();
		public FileGetCallback m_fileGetCallback				= new FileGetCallback();
		public FileGetNextBlockCallback m_fileGetNextBlockCallback = new FileGetNextBlockCallback();
		public FileSendCallback m_fileSendCallback				= new FileSendCallback();
		public FileListCallback m_fileListCallback				= new FileListCallback();
		public FileAbortCallback m_fileAbortCallback			= new FileAbortCallback();
		public VarSetCallback m_varSetCallback					= new VarSetCallback();
		public VarInfoCallback m_varInfoCallback				= new VarInfoCallback();
		public VarGetCallback m_varGetCallback					= new VarGetCallback();
		public VarListCallback m_varListCallback				= new VarListCallback();
		public FileRenameCallback m_fileRenameCallback			= new FileRenameCallback();
		public FileDeleteCallback m_fileDeleteCallback			= new FileDeleteCallback();
		public FileCopyCallback m_fileCopyCallback				= new FileCopyCallback();
		public ListProgsCallback m_listProgsCallback			= new ListProgsCallback();
		public ParamBlockDefineCallback m_paramBlockDefineCallback = new ParamBlockDefineCallback();
		public ParamBlockAppendCallback m_paramBlockAppendCallback = new ParamBlockAppendCallback();

		/// <summary>
		/// Item layout shared by the P0 and P1 templates: a block number, then a list with two
		/// alternative layouts (type only, or type, program name and process number), then an items
		/// list with an int-or-range layout and a string layout; ParamBlockDefineAppend picks the
		/// alternatives through m_SelectedListFormatIdx.
		/// </summary>
		private DataItem[] P0P1CommandData = new DataItem[] {
			new DataItem("ParamBlock", new DataFormat[] { DataFormat.DF_INT32 }),
			new DataItem("Data type", new ListFormat[] {
				new ListFormat("Datatype only", 0, -1,
					new DataItem[] {
						new DataItem("Data type", new DataFormat[] { DataFormat.DF_INT32 })
					}),
				new ListFormat("Datatype, Prog Name, Proc Number", 0, -1,
					new DataItem[] {
						new DataItem("Data Type", new DataFormat[] { DataFormat.DF_INT32 }),
						new DataItem("Prog Name", new DataFormat[] { DataFormat.DF_TRIOSTRING }),
						new DataItem("Proc Number", new DataFormat[] { DataFormat.DF_INT32 })
					})
			}),
			new DataItem("Items", new ListFormat[] {
				new ListFormat("Int/Range", 1, -1,
					new DataItem[] {
						new DataItem("", new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_RANGE })
					}),
				new ListFormat("JalvadorString", 1, -1,
					new DataItem[] {
						new DataItem("", new DataFormat[] { DataFormat.DF_TRIOSTRING })
					})
			})
		};

		/// <summary>
		/// Layout for the T3 test message: a list whose rows contain a further list, giving
		/// SendToServer's stack-based encoding two levels of nesting to walk.
		/// </summary>
		private DataItem[] ArrayTestCommandData = new DataItem[] {
			new DataItem("Array Test", new ListFormat[] { 
				new ListFormat("Int-String-Int", 1, 4,
					 new DataItem[] { 
						new DataItem("int", new DataFormat[] { DataFormat.DF_INT32 }),
						new DataItem("array 2", new ListFormat[] {
							new ListFormat("INT-INT_RANGE", 1, 5,
								new DataItem[] {
									new DataItem("1", new DataFormat[] { DataFormat.DF_INT32 }),
									new DataItem("two", new DataFormat[] { DataFormat.DF_INT32 }),
									new DataItem("Three", new DataFormat[] { DataFormat.DF_RANGE })
								}),
						 }),
						new DataItem("Data type", new DataFormat[] { DataFormat.DF_INT32 })
					})
			})
		};
	}
}

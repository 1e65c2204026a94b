/*
 * Shows the Windows shell folder-browse dialog with a typed path box: CallBack handles the
 * dialog's BFFM notifications and reaches the instance through the static me, because the callback
 * is static. At BFFM_INITIALIZED it selects the folder in path, sends BFFM_ENABLEOK and subclasses
 * the dialog's edit control with SubclassEditWindow. On each selection change it writes the
 * selected folder's path into that edit box. SubclassEditWindow accepts WM_SETTEXT only for
 * directories that exist. Pressing Enter in the box starts a BackgroundWorker that reads the typed
 * text and asks the dialog to select that folder.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;

namespace FolderBrowserDialogEx
{
	public partial class FolderBrowserDialog : IDisposable
	{
		#region "P-Invoke API's"
		// http://msdn.microsoft.com/en-us/library/bb762115.aspx
		[StructLayout (LayoutKind.Sequential)]
		internal unsafe struct BROWSEINFO
		{
			/// <summary>
			/// Window that owns the dialog.
			/// </summary>
			public // HWND
				IntPtr hwndOwner;
			/// <summary>
			/// Item ID list the browse tree is rooted at.
			/// </summary>
			public // LPCITEMIDLIST
				IntPtr pidlRoot;
			/// <summary>
			/// Receives the display name of the chosen item.
			/// </summary>
			[MarshalAs (UnmanagedType.LPTStr)]
			public // LPTSTR
				string pszDisplayName;
			[MarshalAs (UnmanagedType.LPTStr)]
			public // LPCTSTR
				string lpszTitle;
			public // UINT
				uint ulFlags;
			/// <summary>
			/// Callback the shell calls with BFFM notifications, here meant for StaticCallBack.
			/// </summary>
			unsafe public // BFFCALLBACK
				BrowseCallBackProc/*optional*/ lpfn;
			/// <summary>
			/// Value handed back to the callback as its last argument; StaticCallBack ignores it.
			/// </summary>
			unsafe public // LPARAM
				void*/*optional*/ context;
			/// <summary>
			/// Receives the image index of the chosen item.
			/// </summary>
			public // int
				int iImage;
		};

		#endregion
		#region "Win32 SHBrowseForFolder"
		// https://msdn.microsoft.com/en-us/library/bb773205.aspx (Version 5.1)
		[DllImport("shell32.dll")]
		internal static extern IntPtr SHBrowseForFolder ([In, Out]ref BROWSEINFO lpbi);
		
		#endregion
		#region "Win32 SHGetPathFromIDList"
		// https://msdn.microsoft.com/en-us/library/bb773565.aspx (Version 5.1)
		[DllImport("shell32.dll", CharSet=CharSet.Unicode)]
		internal static extern int SHGetPathFromIDList (IntPtr pidl,IntPtr pszPath);
		
		#endregion
		#region "Win32 PathCreateFromUrl"
		// HRESULT PathCreateFromUrl([in] PCWSTR pszUrl, [out] PWSTR pszPath, [in, out] DWORD *pcchPath, [in] DWORD dwFlags);
		internal extern unsafe int PathCreateFromUrl(char* pszUrl,char* pszPath,uint* pcchPath, uint dwFlags);
		
		#endregion
		#region "Win32 SendMessage"
		// http://msdn.microsoft.com/en-us/library/bb761473(v=vs.85).aspx
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		internal static extern int SendMessage (IntPtr hwnd,uint msg,uint wParam,int lParam);
		
		#endregion
		#region "Win32 GetDlgItem"
		/// <summary>
		/// Returns the handle of the child control with the given ID inside a dialog, or zero if
		/// there is none.
		/// </summary>
		[DllImportAttribute ("user32.dll", CallingConvention=CallingConvention.Winapi)]
		internal static extern // HWND WINAPI GetDlgItem(_In_opt_ HWND hDlg,_In_ int nIDDlgItem);
		IntPtr GetDlgItem(IntPtr hwnd,uint control_id);
		
		#endregion
		internal unsafe delegate void ValidatePath ();
		internal unsafe delegate int BrowseCallBackProc (IntPtr hwnd, uint msg, IntPtr lp, void* context);
		/// <summary>
		/// Folder to preselect when the dialog starts; null skips the preselection because
		/// StringToHGlobalUni then returns zero.
		/// </summary>
		public string path = null;
		internal static int OK_ID = 1;
		/// <summary>
		/// Control ID passed to GetDlgItem to find the dialog's path edit box.
		/// </summary>
		internal static int EDIT_ID = 14148;
		/// <summary>
		/// Set by each constructor call, so only the most recently constructed dialog gets the
		/// callbacks.
		/// </summary>
		internal static FolderBrowserDialog me = null;
		/// <summary>
		/// Created at BFFM_INITIALIZED once the edit box is found; set back to null by ok and
		/// Dispose.
		/// </summary>
		internal SubclassEditWindow subclass_edit_window = null;
		//**********************************************************************
		internal partial class SubclassEditWindow
			: NativeWindow
			, IDisposable
		{
			#region "class statics and private properties"
			
			/// <summary>
			/// Static instance used by the worker's static DoWork forwarder and by WndProc to reach
			/// the worker.
			/// </summary>
			static SubclassEditWindow me;
		
			#endregion
			#region "members"
		
			protected string name;
			protected IntPtr parent;
			/// <summary>
			/// Worker that sends the edit box text to the dialog as the new selection.
			/// </summary>
			protected readonly BackgroundWorker path_validator;
			
			#endregion
			#region "private/public methods"
			// http://msdn.microsoft.com/en-us/library/system.windows.forms.nativewindow.wndproc(v=VS.90).aspx
			
			protected override void	WndProc (ref System.Windows.Forms.Message m)
			{
				switch ( m.Msg )
				{
					// Default processing runs only when the new text names an existing directory.
					// Other text is dropped, so a path to a missing folder leaves the box
					// unchanged.
					case // WM_SETTEXT
						12:
						if ( m.LParam != IntPtr.Zero && new DirectoryInfo ( Marshal.PtrToStringUni ( m.LParam )).Exists )
							base.WndProc ( ref m );
						// else we stop WM_SETTEXT from being processed
						break;
					case // WM_GETDLGCODE
						135:
						base.WndProc ( ref m );
						// Lets default processing build the dialog code first, then sets bit 0x10
						// on top of it.
						IntPtr bit_mask_result = m.Result;
						IntPtr or_ptr = new IntPtr ( bit_mask_result.ToInt32 () | 16 );
						m.Result = or_ptr;
						break;
					case
						// WM_KEYUP
						257:
					{
						// VK_RETURN 0x0D ENTER   key
						int wParam=(int)m.WParam;
						// Enter is swallowed and starts validation; every other key-up gets
						// default processing.
						if ( wParam == 0x0D )
						{
							// RunWorkerAsync throws while the worker is still running, so a
							// repeated Enter during a run is ignored.
							if ( me.path_validator.IsBusy == false )
							{
								me.path_validator.RunWorkerAsync ();
							}
						}
						else
						{
							base.WndProc ( ref m );
						}
						break;
					}
					default:
						base.WndProc ( ref m );
						break;
				}
			}
			protected static void static_path_validator_dowork(object sender,DoWorkEventArgs e)
			{
				me.path_validator_dowork(sender,e);
			}
			/// <summary>
			/// Runs on the worker thread. It reads the text length, allocates a UTF-16 buffer,
			/// fetches the text with WM_GETTEXT, then sends BFFM_SETSELECTIONW to the dialog. A
			/// wParam of 1 there marks lParam as a path string.
			/// </summary>
			protected unsafe void path_validator_dowork(object sender,DoWorkEventArgs e)
			{
					// WM_GETTEXTLENGTH
					int length = SendMessage ( Handle, 14, 0, 0);
					// One extra character for the terminating null: "C:\data" is 7 characters, so
					// 8 are read into 16 bytes.
					length += 1 ;
					if ( (length > 0) )
					{
						uint characters_size;
						if ( (uint)length <= Int32.MaxValue )
						{
							// Shifting left by one doubles the count, giving two bytes per UTF-16
							// character.
							characters_size = (((uint)(length))<< 1);
						}
						else
						{
							characters_size = uint.MaxValue;
						}
						
						void* ptrchar = NativeHeap.@new ( characters_size );
						if ( ptrchar != null )
						{
							// WM_GETTEXT
							SendMessage ( Handle, 13, (uint)length, ptrchar);
							Trace.WriteLine ( string.Format ( "validator_path={0}", (new string ( (char*)ptrchar) )));
							// BFFM_SETSELECTIONW
							SendMessage ( parent, 1127, 1, ptrchar);
							
							// SendMessage returns only after the target has handled the message,
							// so the buffer can be freed here.
							NativeHeap.delete (ptrchar);
						}
					}
			}
			public void ol()
			{
			}
			[HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose (bool disposing)
			{
				// The worker is disposed in finally, so it is released even if ol throws.
				if ( disposing )
				{
					try
					{
						ol ();
						// Get rid of managed resources.
					}
					finally
					{
						path_validator.Dispose ();
					}
				}
			}
			public void Dispose()
			{
				Dispose(true);
				// Along with the finalizer, prevent the object from being cleaned up twice.
				System.GC.SuppressFinalize(this);
			}
			
			#endregion
		}
		//**********************************************************************
		internal static unsafe int StaticCallBack ( IntPtr hwnd, uint msg, IntPtr lp,void* context)
		{
			// Forwards the shell's callback to the current instance; the context pointer is not
			// used.
			return me.CallBack ( hwnd, msg, lp);
		}
		/// <summary>
		/// Returns 0 for every notification except the validation failures, which return -1.
		/// </summary>
		internal unsafe int CallBack ( IntPtr hwnd, uint msg, IntPtr lParam)
		{
			IntPtr edit_hwnd=IntPtr.Zero;
			int result_as_int = 0;
			switch (msg)
			{
				case // BFFM_INITIALIZED
					1:
				{
					Trace.WriteLine("BFFM_INITIALISED");
					// The path is copied to unmanaged UTF-16 memory and freed as soon as the
					// synchronous BFFM_SETSELECTIONW send returns.
					IntPtr ptrpath = Marshal.StringToHGlobalUni ( path );
					
					edit_hwnd=ptrpath;
					if ( ptrpath != IntPtr.Zero )
					{
						// BFFM_SETSELECTIONW
						SendMessage ( hwnd, 1127, 1, edit_hwnd.ToPointer() );
						Marshal.FreeHGlobal ( edit_hwnd );
					}
					// BFFM_ENABLEOK
					SendMessage ( hwnd, 1125, 0, 0 );
					
					// P/Invoke Win32 API GetDlgItem to get handle of Edit
					edit_hwnd = GetDlgItem ( hwnd, (uint)(EDIT_ID));
					// A zero handle means the dialog has no edit box, so no subclassing happens.
					if ( edit_hwnd.ToPointer () != null )
					{
						Trace.WriteLine("We have EDIT");
						subclass_edit_window = new SubclassEditWindow ( "EDIT",hwnd,edit_hwnd );
					}
					break;
				}

				case // BFFM_SELCHANGED
					2:
				{
					Trace.WriteLine("BFFM_SELCHANGED");
					// Buffer of 260 characters, the MAX_PATH size that SHGetPathFromIDList writes
					// into.
					IntPtr ptrbuffer = Marshal.AllocHGlobal ( Marshal.SystemDefaultCharSize * 260 );
					edit_hwnd=ptrbuffer;
					// Zero is returned for items with no file-system path, such as virtual
					// folders, and the edit box then keeps its text.
					if ( SHGetPathFromIDList ( lParam, ptrbuffer ) != 0 )
					{
						Trace.WriteLine ( string.Format ( "selchanged_path={0}", new string ( (char*)edit_hwnd.ToPointer () )));
						// WM_SETTEXT
						SendMessage ( GetDlgItem ( hwnd, (uint)(EDIT_ID)), 12, uint.MaxValue, edit_hwnd.ToPointer () );
					}
					// Freed whether or not a path was obtained.
					Marshal.FreeHGlobal ( edit_hwnd );
					break;
				}

				case // BFFM_VALIDATEFAILEDA
					3:
				case // BFFM_VALIDATEFAILEDW
					4:
				{
					Trace.WriteLine("BFFM_VALIDATEFAILED");
					// A nonzero result keeps the dialog open after the shell rejects the typed
					// name.
					result_as_int = -1;
					break;
				}

				case // WM_USER + 106
					1130:
					Trace.WriteLine("BFFM_EXPANDED");
					break;
			}
				return result_as_int;
		}
		/// <summary>
		/// Registers this instance as the target of the static callbacks, replacing any earlier
		/// one.
		/// </summary>
		public FolderBrowserDialog ()
		{
			me=this;
			subclass_edit_window = null;
		}

		private void ok()
		{
			if ( subclass_edit_window!= null)
			{
				subclass_edit_window= null;
			}
		}
		/// <summary>
		/// Only clears the reference to the subclassed edit window.
		/// </summary>
		protected virtual void Dispose (bool disposing)
		{
			if (disposing)
			{
				// Get rid of managed resources.
				if ( subclass_edit_window!= null)
				{
					subclass_edit_window= null;
				}
			}
		}
		public void Dispose()
        {
            Dispose(true);
            // Along with the finalizer, prevent the object from being cleaned up twice.
            System.GC.SuppressFinalize(this);
        }
	}

}

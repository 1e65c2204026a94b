using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FolderBrowserDialogEx
{
	/// <summary>
	/// The native heap the dialog code allocates its text buffers from.
	/// </summary>
	internal static unsafe class NativeHeap
	{
		internal static void* @new(uint size)
		{
			return Marshal.AllocHGlobal((int)size).ToPointer();
		}

		internal static void delete(void* pointer)
		{
			Marshal.FreeHGlobal(new IntPtr(pointer));
		}
	}

	public partial class FolderBrowserDialog
	{
		#region "Win32 SendMessage"
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		internal static extern unsafe int SendMessage (IntPtr hwnd,uint msg,uint wParam,void* lParam);

		#endregion
		// BIF_RETURNONLYFSDIRS | BIF_EDITBOX | BIF_VALIDATE | BIF_NEWDIALOGSTYLE
		internal const uint BIF_FLAGS = 0x0001 | 0x0010 | 0x0020 | 0x0040;

		internal partial class SubclassEditWindow
		{
			/// <summary>
			/// Takes over the browse dialog's edit box (edit_hwnd) so that Enter validates the
			/// typed path against the dialog (parent).
			/// </summary>
			internal SubclassEditWindow(string name, IntPtr parent, IntPtr edit_hwnd)
			{
				me = this;
				this.name = name;
				this.parent = parent;
				path_validator = new BackgroundWorker();
				path_validator.DoWork += new DoWorkEventHandler(static_path_validator_dowork);
				AssignHandle(edit_hwnd);
			}
		}

		/// <summary>
		/// Shows the folder browser starting at path; on OK path holds the chosen folder. Where the
		/// Windows shell dialog is not there (Mono), the WinForms folder browser stands in.
		/// </summary>
		public unsafe DialogResult ShowDialog(IWin32Window owner)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
				{
					dialog.SelectedPath = path;
					DialogResult result = dialog.ShowDialog(owner);
					if (result == DialogResult.OK)
					{
						path = dialog.SelectedPath;
					}
					return result;
				}
			}
			BROWSEINFO info = new BROWSEINFO();
			info.hwndOwner = (owner != null) ? owner.Handle : IntPtr.Zero;
			info.pszDisplayName = new string('\0', 260);
			info.ulFlags = BIF_FLAGS;
			info.lpfn = new BrowseCallBackProc(StaticCallBack);
			IntPtr pidl = SHBrowseForFolder(ref info);
			GC.KeepAlive(info.lpfn);
			if (subclass_edit_window != null)
			{
				subclass_edit_window.ReleaseHandle();
				subclass_edit_window.Dispose();
				subclass_edit_window = null;
			}
			if (pidl == IntPtr.Zero)
			{
				return DialogResult.Cancel;
			}
			IntPtr buffer = Marshal.AllocHGlobal(Marshal.SystemDefaultCharSize * 260);
			try
			{
				if (SHGetPathFromIDList(pidl, buffer) == 0)
				{
					return DialogResult.Cancel;
				}
				path = Marshal.PtrToStringUni(buffer);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
				Marshal.FreeCoTaskMem(pidl);
			}
			return DialogResult.OK;
		}
	}
}

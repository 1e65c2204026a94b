using System;
using System.Windows.Forms;

/// <summary>
/// Carries the hook code and the two message arguments from the barcode reader's keyboard hook.
/// </summary>
public class HookEventArgs : EventArgs
{
	public int Code; // Hook code
	public IntPtr wParam; // WPARAM argument
	public IntPtr lParam; // LPARAM argument
}

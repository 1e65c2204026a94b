/*
 * Plain holder of four public integer fields: vkCode, scanCode, flags and time.
 */
using System.Windows.Forms;

public class KeyBoardInfo
{
	public int vkCode;
	public int scanCode;
	public int flags;
	public int time;
}

/*
 * Turns soft-key keywords such as {ENTER} or {LEFT}, and plain text, into keyboard messages posted
 * to a control's window handle through PostKeybdMessage from coredll.dll. SendKey focuses the
 * target and looks the input up in the keyword table. It then posts either one virtual key, for
 * Keys entries, or a character buffer, for everything else. The two static buffers are shared by
 * all calls and are only touched inside the lock on buff. ToChannelCommand uses the same table but
 * returns the channel-side character string instead.
 */
using System;
using System.Windows.Forms;

using System.Runtime.InteropServices;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// Posts soft-key input to controls through the system keyboard message API.
    /// </summary>
    public static class KeyDisdpatcher
    {
        /// <summary>
        /// Focus comes first so the posted keystrokes land in the target. Example: "{left}" matches
        /// case-insensitively and yields Keys.Left, which is posted as a virtual key. "{BS}" yields
        /// a one-character string and goes through the character path. "abc" matches nothing and is
        /// posted as three characters.
        /// </summary>
        public static void SendKey(string chars, Control target)
        {
            target.Focus();
            
            object stdAlterntiveChar = ToTextBoxCommand(chars);

            lock (buff)
            {
                //Convert to post key commands 
                if (/*Special virtual key code*/stdAlterntiveChar is Keys)
                {
                    // The Keys value converts to its numeric virtual-key code; no characters are
                    // sent, so the character count is 0.
                    PostKeybdMessage((int)target.Handle,
                                    Convert.ToUInt16(stdAlterntiveChar),
                                    /*KeyDown*/KeyStateDownFlag,
                                    0,
                                    DownStates,
                                    DownStates);

                }
                else
                {
                    string postString = stdAlterntiveChar == null ? chars : stdAlterntiveChar.ToString();

                    // Buffers only grow. A 40-character string replaces both 32-entry arrays with
                    // 40-entry ones and marks every shift state as key down. Shorter strings reuse
                    // the arrays, and the count passed below limits how many entries are read.
                    if (buff.Length < postString.Length)
                    {
                        buff = new uint[postString.Length];
                        DownStates = new uint[postString.Length];
                        //All key down
                        for (int i = 0; i < DownStates.Length; i++)
                            DownStates[i] = KeyDisdpatcher.KeyStateDownFlag;

                    }

                    for (int i = 0; i < postString.Length; i++)
                        buff[i] = Convert.ToUInt16(postString[i]);
                    
                    PostKeybdMessage((int)target.Handle,
                                    /*unicode*/0,
                                    /*KeyDown*/KeyStateDownFlag,
                                    /*cCharacters*/(uint)postString.Length,
                                    /*pShiftBufferState*/ DownStates,
                                    /*characterBuffer*/ buff);
                }
            }
        }

        
        /// <summary>
        /// Returns the table's text-box form (a string or a Keys value) for a keyword, or the input
        /// itself when nothing matches, so a non-null input never gives null.
        /// </summary>
        private static object ToTextBoxCommand(string cmd)
        {
            for (int i = 0; i < keywords.Length; i++)
            {
                if (string.Equals(keywords[i].keyword, cmd,StringComparison.OrdinalIgnoreCase))
                    return keywords[i].textBoxChr;
            }
            return cmd;
        }
        /// <summary>
        /// Same lookup, but returns the channel form; for example, "{RIGHT}" gives the CaretRight
        /// character, and unknown text comes back unchanged.
        /// </summary>
        public static string ToChannelCommand(string cmd)
        {
            for (int i = 0; i < keywords.Length; i++)
            {
                if (string.Equals(keywords[i].keyword, cmd, StringComparison.OrdinalIgnoreCase))
                    return keywords[i].channelCmd;
            }
            return cmd;
        }

        #region // private

        private static uint[] DownStates = new uint[32];
        
        private static uint[] buff = new uint[32];

        private class KeywordVk
        {
            public KeywordVk(string key, object objectChr, string channelCommand)
            {
                keyword = key;
                textBoxChr = objectChr;
                channelCmd = channelCommand;
            }

            public string keyword;
            public object textBoxChr;
            public string channelCmd;
        }

        /// <summary>
        /// The type stored in the second column decides SendKey's path: Keys entries go as virtual
        /// keys, string entries as characters.
        /// </summary>
        private static KeywordVk[] keywords = {
                                         new KeywordVk("{ENTER}",       new String(KeyCode.Enter,1), KeyCode.Enter.ToString()),
                                         new KeywordVk("{ESC}",         new string(KeyCode.Esc,1), KeyCode.Esc.ToString()),
                                         new KeywordVk("{CLEAR}",       new string(KeyCode.Clear,1), KeyCode.Clear.ToString()),
                                         new KeywordVk("{LEFT}",        Keys.Left, KeyCode.CaretLeft.ToString()),
                                         new KeywordVk("{RIGHT}",       Keys.Right, KeyCode.CaretRight.ToString()),
                                         new KeywordVk("{BS}",          new string(KeyCode.BackSpace,1), KeyCode.BackSpace.ToString()),
        };

        [System.Runtime.InteropServices.DllImport("coredll.dll",
             SetLastError = true)]
        private static extern void PostKeybdMessage(
            Int32 hwnd,
            UInt32 vKey,
            UInt32 flags,
            UInt32 cCharacters,
            UInt32[] pShiftStateBuffer,
            UInt32[] pCharacterBuffer);

        #region Key states
        private const uint KeyStateDownFlag = 0x80;
        private const uint KeyShiftDeadFlag = 0x20000;
        #endregion

        #endregion
    }
}

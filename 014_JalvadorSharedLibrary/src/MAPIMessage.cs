/*
 * Builds a Simple MAPI message from the subject, body, TO recipients and attachment paths gathered
 * by the public members. It passes the message to MAPISendMail with the dialog and logon flags, so
 * the mail program shows the message instead of sending it at once. AllocArray marshals the
 * recipient and file descriptors into unmanaged arrays and records each block. Send's finally
 * clause then destroys the marshalled strings and frees the memory, whether the call succeeds or
 * throws. Any error other than a user cancel becomes an exception whose text comes from resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A mail handed to the user's mail program through Simple MAPI (mapi32 MAPISendMail): the
    /// program shows it so that the user can check and send it.
    /// </summary>
    public class MAPIMessage
    {
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;
        private const int MAPI_TO = 1;
        private const int SUCCESS_SUCCESS = 0;
        private const int MAPI_USER_ABORT = 1;

        /// <summary>
        /// Field order and types follow the native Simple MAPI message structure; with sequential
        /// layout and ANSI strings, reordering or retyping a field shifts everything the native
        /// call reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            /// <summary>
            /// -1 tells MAPI not to place the attachment at a position inside the body text.
            /// </summary>
            public int position = -1;
            public string path;
            public string name;
            public IntPtr type;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        private readonly List<string> _to = new List<string>();
        private readonly List<string> _attachments = new List<string>();

        public string Subject { get; set; }
        public string Body { get; set; }

        /// <summary>Empty addresses are left out.</summary>
        public void AddRecepientTO(string address)
        {
            if (!String.IsNullOrEmpty(address))
                _to.Add(address);
        }

        public void AddAttachment(string path)
        {
            _attachments.Add(path);
        }

        /// <summary>Shows the mail in the mail program; throws with the MAPI error's text when that fails. A cancel by the user is not an error.</summary>
        public void Send()
        {
            var message = new MapiMessage { subject = Subject, noteText = Body };
            var allocated = new List<Tuple<IntPtr, Type, int>>();
            try
            {
                // Each recipient gets the bare address as its name and the address with an "SMTP:"
                // prefix; with no recipients the pointer stays zero and the count is 0.
                message.recips = AllocArray(_to, a => new MapiRecipDesc { recipClass = MAPI_TO, name = a, address = "SMTP:" + a }, allocated);
                message.recipCount = _to.Count;
                // The attachment's display name is the file-name part of its path, for example
                // "log.txt" for a path that ends in "\log.txt".
                message.files = AllocArray(_attachments, p => new MapiFileDesc { path = p, name = Path.GetFileName(p) }, allocated);
                message.fileCount = _attachments.Count;

                // The session and window handles are null; MAPI_LOGON_UI lets MAPI prompt for a
                // logon if it needs one, and MAPI_DIALOG shows the message for the user to edit.
                int error = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_DIALOG | MAPI_LOGON_UI, 0);
                if (error != SUCCESS_SUCCESS && error != MAPI_USER_ABORT)
                {
                    // The resource key is "MAPIError" followed by the number, for example
                    // "MAPIError2"; a number with no resource entry uses the number itself as its
                    // text.
                    string text = MAPIErrors.ResourceManager.GetString("MAPIError" + error) ?? error.ToString();
                    throw new ApplicationException(String.Format(MAPIErrors.StrFormatMAPIError, error, text));
                }
            }
            finally
            {
                // This runs even when marshalling or the call throws, and it covers the blocks
                // that AllocArray recorded.
                foreach (var block in allocated)
                {
                    int size = Marshal.SizeOf(block.Item2);
                    for (int i = 0; i < block.Item3; i++)
                        Marshal.DestroyStructure(new IntPtr(block.Item1.ToInt64() + i * size), block.Item2);
                    Marshal.FreeHGlobal(block.Item1);
                }
            }
        }

        private static IntPtr AllocArray<TItem, TDesc>(List<TItem> items, Func<TItem, TDesc> describe, List<Tuple<IntPtr, Type, int>> allocated)
        {
            // An empty list gives a null pointer and no allocation, so nothing is recorded to
            // free.
            if (items.Count == 0)
                return IntPtr.Zero;
            int size = Marshal.SizeOf(typeof(TDesc));
            // One contiguous block holds every element: element i starts at block + i × size, so
            // with three items the third starts at offset 2 × size.
            IntPtr block = Marshal.AllocHGlobal(size * items.Count);
            for (int i = 0; i < items.Count; i++)
                Marshal.StructureToPtr(describe(items[i]), new IntPtr(block.ToInt64() + i * size), false);
            // Block, element type and count are kept so that Send can destroy each element and
            // free the block afterwards.
            allocated.Add(Tuple.Create(block, typeof(TDesc), items.Count));
            return block;
        }
    }
}

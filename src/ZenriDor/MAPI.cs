/*
 * Collects To addresses and attachment paths, then SendMailPopup builds a Simple MAPI message and
 * passes it to MAPISendMail. AllocArray copies the recipient and attachment descriptors into
 * unmanaged arrays that the message points at, and FreeArray releases them after the call. The two
 * lists are never cleared here, so a second send repeats the earlier entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ZenriDor
{
    //
    //Hands a mail to the system's mail program through Simple MAPI, which shows it to the user before it is sent
    //
    public class MAPI
    {
        /// <summary>
        /// ORed into the flags argument of MAPISendMail: the first lets MAPI prompt for a logon,
        /// the second asks for its compose dialog.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG   = 0x00000008;
        /// <summary>
        /// Recipient class set on every MapiRecipDesc, so all recipients go on the To line.
        /// </summary>
        private const int MAPI_TO       = 1;

        private readonly List<string> recipientsTo = new List<string>();
        private readonly List<string> attachments  = new List<string>();

        /// <summary>
        /// The fields must keep this order and these types to match the native structure. Strings
        /// marshal as ANSI pointers, and because this is a class, the message is passed to
        /// MAPISendMail as a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int    reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int    flags;
            public IntPtr originator;
            public int    recipCount;
            /// <summary>
            /// Points at recipCount entries that AllocArray places back to back.
            /// </summary>
            public IntPtr recips;
            public int    fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int    reserved;
            public int    recipClass;
            public string name;
            public string address;
            public int    eIDSize;
            public IntPtr entryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public int    reserved;
            public int    flags;
            public int    position;
            public string pathName;
            public string fileName;
            public IntPtr fileType;
        }

        [DllImport("MAPI32.DLL")]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        public void AddRecipientTo(string address)
        {
            recipientsTo.Add(address);
        }

        public void AddAttachment(string fileName)
        {
            attachments.Add(fileName);
        }

        public void SendMailPopup(string subject, string body)
        {
            // Each address x becomes name x and address SMTP:x. Each attachment keeps its full
            // path in pathName and only the last segment in fileName, so C:\Temp\s.zip gives
            // s.zip.
            MapiMessage message = new MapiMessage
            {
                subject    = subject,
                noteText   = body,
                recipCount = recipientsTo.Count,
                recips     = AllocArray(recipientsTo.Select(address => new MapiRecipDesc { recipClass = MAPI_TO, name = address, address = "SMTP:" + address }).ToArray()),
                fileCount  = attachments.Count,
                files      = AllocArray(attachments.Select(fileName => new MapiFileDesc { position = -1, pathName = fileName, fileName = System.IO.Path.GetFileName(fileName) }).ToArray())
            };
            try
            {
                MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            }
            finally
            {
                // The counts are read back from the message so each free matches its allocation.
                // The finally block also runs when the call throws, for example when MAPI32.DLL
                // cannot be loaded.
                FreeArray<MapiRecipDesc>(message.recips, message.recipCount);
                FreeArray<MapiFileDesc>(message.files, message.fileCount);
            }
        }

        private static IntPtr AllocArray<T>(T[] items)
        {
            // Unmanaged size of one element; element i starts at array + i * size.
            int size = Marshal.SizeOf(typeof(T));
            IntPtr array = Marshal.AllocHGlobal(size * items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                // false because the new block holds no earlier structure to clean up; each call
                // allocates unmanaged copies of the element's strings.
                Marshal.StructureToPtr(items[i], array + i * size, false);
            }
            return array;
        }

        private static void FreeArray<T>(IntPtr array, int count)
        {
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < count; i++)
            {
                // Frees the strings that StructureToPtr allocated for each element; FreeHGlobal
                // alone would release only the block.
                Marshal.DestroyStructure(array + i * size, typeof(T));
            }
            Marshal.FreeHGlobal(array);
        }
    }
}

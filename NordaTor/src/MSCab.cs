/*
 * Lists or extracts the files in a cabinet archive through the Windows SetupAPI function
 * SetupIterateCabinetW. All three public entry points go through processCabFile, which builds one
 * MSCabCbContext for the call and pins it with a GCHandle. It passes that handle as the callback
 * context, so MSCabFileCallback can reach the managed state from a raw IntPtr. After the native
 * call returns, the handle is freed and whatever the context collected in FileInfo is handed back.
 * Chosen file pairs are sorted by key in the context constructor, which lets BinarySearch look
 * names up.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

namespace NordaTor {
    /// <summary>
    /// Pairs a path name with a size as an unsigned 32-bit count.
    /// </summary>
    public sealed class MSCabFileInfo {
        public string PathName;
        public uint Size;
        public MSCabFileInfo(string _pathName, uint _size) {
            PathName = _pathName;
            Size = _size;
        }
    }

    public sealed partial class MSCab {

        private enum MSCabOp {
            EnumFile,
            Extract
        }

        /// <summary>
        /// Per-call state shared between processCabFile and the native callback; it lives only for
        /// one processCabFile call.
        /// </summary>
        private sealed class MSCabCbContext {

            public List<MSCabFileInfo> FileInfo;

            public MSCabOp Op;

            public string TargetFolder;

            /// <summary>
            /// Keys are matched case-insensitively, both in the constructor's sort and in
            /// BinarySearch.
            /// </summary>
            public KeyValuePair<string, string>[] Files;
            
            public MSCabCbContext(MSCabOp _op, string _targetFolder, KeyValuePair<string, string>[] _files) {
                Op = _op;
                TargetFolder = _targetFolder;
                Files = _files;
                FileInfo = new List<MSCabFileInfo>();
                // The sort reorders the caller's array in place, because Files holds the same
                // reference. A null or empty array is left as is.
                if (Files != null && Files.Length > 0) {
                    Array.Sort<KeyValuePair<string, string>>(Files, delegate (KeyValuePair<string, string> _l, KeyValuePair<string, string> _r) {
                        return string.Compare(_l.Key, _r.Key, true);
                    });
                }
            }
        }

        private const int FILEOP_COPY = 0x0; // Copy mode
        private const int FILEOP_RENAME = 0x1; // Rename mode
        private const int FILEOP_DELETE = 0x2; // Delete mode
        private const int FILEOP_BACKUP = 0x3; // Backup mode

        /// <summary>
        /// Result codes a callback can return for a file operation. FILEOP_RETRY shares the value
        /// of FILEOP_DOIT.
        /// </summary>
        private const int FILEOP_ABORT = 0x0; // abort copy/rename/delete/backup
        private const int FILEOP_DOIT = 0x1; // overwrite existing? (for backup, do it anyway)
        private const int FILEOP_SKIP = 0x2; // skip (for backup, go on without backing up)
        private const int FILEOP_RETRY = FILEOP_DOIT; // retry copy/rename/delete
        private const int FILEOP_NEWPATH = 0x4; // new path supplied (for copy/rename/delete/backup)

        /// <summary>
        /// Notification codes that arrive in the _notification argument of CabFileCallback.
        /// </summary>
        private const int SPFILENOTIFY_STARTQUEUE = 0x1;
        private const int SPFILENOTIFY_ENDQUEUE = 0x2;

        private const int SPFILENOTIFY_STARTSUBQUEUE = 0x3;
        private const int SPFILENOTIFY_ENDSUBQUEUE = 0x4;

        private const int SPFILENOTIFY_STARTDELETE = 0x5;
        private const int SPFILENOTIFY_ENDDELETE = 0x6;
        private const int SPFILENOTIFY_DELETEERROR = 0x7;

        private const int SPFILENOTIFY_STARTRENAME = 0x8;
        private const int SPFILENOTIFY_ENDRENAME = 0x9;
        private const int SPFILENOTIFY_RENAMEERROR = 0xa;

        private const int SPFILENOTIFY_STARTCOPY = 0xb;
        private const int SPFILENOTIFY_ENDCOPY = 0xc;
        private const int SPFILENOTIFY_COPYERROR = 0xd;

        private const int SPFILENOTIFY_NEEDMEDIA = 0xe;

        private const int SPFILENOTIFY_QUEUESCAN = 0xf;

        private const int SPFILENOTIFY_CABINETINFO = 0x10;
        private const int SPFILENOTIFY_FILEINCABINET = 0x11;
        private const int SPFILENOTIFY_NEEDNEWCABINET = 0x12;
        private const int SPFILENOTIFY_FILEEXTRACTED = 0x13;

        private const int SPFILENOTIFY_FILEOPDELAYED = 0x14;

        private const int SPFILENOTIFY_STARTBACKUP = 0x15;
        private const int SPFILENOTIFY_BACKUPERROR = 0x16;
        private const int SPFILENOTIFY_ENDBACKUP = 0x17;

        private const int SPFILENOTIFY_QUEUESCAN_EX = 0x18;

        private const int SPFILENOTIFY_STARTREGISTRATION = 0x19;
        private const int SPFILENOTIFY_ENDREGISTRATION = 0x20;

        /// <summary>
        /// With SetLastError = false, Marshal.GetLastWin32Error carries no result from this call. A
        /// nonzero return means success.
        /// </summary>
        [DllImport("Setupapi.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        internal static extern uint SetupIterateCabinetW([In()] string _cabFile, [In()] uint _dwReserved, [In()] CabFileCallback _callback, [In()] IntPtr _callbackContext);

        /// <summary>
        /// This layout and the one below differ only in packing: Pack = 1 inserts no padding
        /// between or after the fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal unsafe struct FILE_IN_CABINET_INFO_PACK1 {
            public char* NameInCabinet;
            public uint FileSize;
            public uint Win32Error;
            public short DosDate;
            public short DosTime;
            public short DosAttribs;
            public fixed char FullTargetName[260];
        }

        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        internal unsafe struct FILE_IN_CABINET_INFO_PACK8 {
            public char* NameInCabinet;
            public uint FileSize;
            public uint Win32Error;
            public short DosDate;
            public short DosTime;
            public short DosAttribs;
            public fixed char FullTargetName[260];
        }

        /// <summary>
        /// The returned uint is the answer to the notification, for example one of the FILEOP_
        /// codes.
        /// </summary>
        internal delegate uint CabFileCallback(IntPtr _context, uint _notification, IntPtr _param1, IntPtr _param2);

        public static bool ExtractCabFile(string _cabFile, string _toFolder) {
            MSCabFileInfo[] fileInfo;
            // The listing gathered during extraction is discarded.
            return processCabFile(_cabFile, _toFolder, MSCabOp.Extract, null, out fileInfo);
        }

        public static bool ExtractCabFile(string _cabFile, KeyValuePair<string, string>[] _chosenFiles) {
            MSCabFileInfo[] fileInfo;
            // No target folder is passed, so only the chosen pairs describe the extraction.
            return processCabFile(_cabFile, null, MSCabOp.Extract, _chosenFiles, out fileInfo);
        }

        public static MSCabFileInfo[] EnumCabContent(string _cabFile) {
            MSCabFileInfo[] ret;
            // The success flag is ignored, so a failed iteration still yields an array, which may
            // be empty or partial.
            processCabFile(_cabFile, null, MSCabOp.EnumFile, null, out ret);
            return ret;
        }

        private static bool processCabFile(string _cabFile, string _toFolder, MSCabOp _op, KeyValuePair<string, string>[] _chosenFiles, out MSCabFileInfo[] _fileInfo) {
            CabFileCallback cb = new CabFileCallback(MSCabFileCallback);
            GCHandle gch = new GCHandle();
            MSCabCbContext ctx = new MSCabCbContext(_op, _toFolder, _chosenFiles);
            _fileInfo = null;
            bool result;
            // The GCHandle keeps ctx reachable and identifiable from the IntPtr for the whole
            // native iteration.
            gch = GCHandle.Alloc(ctx);
            try {
                result = SetupIterateCabinetW(_cabFile, 0, cb, (IntPtr)gch) != 0;
            } finally {
                if (gch.IsAllocated) {
                    gch.Free();
                }
            }
            _fileInfo = ctx.FileInfo.ToArray();
            return result;
        }

        /// <summary>
        /// Expects _list to be sorted case-insensitively by key. It returns the index of a match,
        /// or else the bitwise complement of the insertion point. For keys ["a","c"] and a search
        /// for "b": mid=0 gives cmp&lt;0, so low=1; mid=1 gives cmp&gt;0, so high=0; the loop ends
        /// and the method returns ~1 = -2.
        /// </summary>
        private static int BinarySearch(KeyValuePair<string, string>[] _list, string _key) {
            int low = 0;
            int high = _list.Length - 1;
            int mid = 0;
            int cmp;
            while (low <= high) {
                mid = (low + high) >> 1;
                cmp = string.Compare(_list[mid].Key, _key, true);
                if (cmp == 0) {
                    return mid;
                }
                if (cmp > 0)
                    high = mid - 1;
                else
                    low = mid + 1;
            }
            return ~low;
        }

    }

}

using System;
using System.Runtime.InteropServices;
using System.IO;

namespace NordaTor {

    public sealed partial class MSCab {

        /// <summary>
        /// Called by SetupIterateCabinetW for each notification; the context is the GCHandle of
        /// the MSCabCbContext that processCabFile allocated.
        /// </summary>
        private static unsafe uint MSCabFileCallback(IntPtr _context, uint _notification, IntPtr _param1, IntPtr _param2) {
            if (_notification != SPFILENOTIFY_FILEINCABINET) {
                return 0; // NO_ERROR
            }
            MSCabCbContext ctx = (MSCabCbContext)GCHandle.FromIntPtr(_context).Target;
            // 64-bit setup services pass the naturally aligned layout, 32-bit ones the packed one.
            char* name;
            uint size;
            char* target;
            if (IntPtr.Size == 8) {
                FILE_IN_CABINET_INFO_PACK8* info = (FILE_IN_CABINET_INFO_PACK8*)_param1;
                name = info->NameInCabinet;
                size = info->FileSize;
                target = info->FullTargetName;
            } else {
                FILE_IN_CABINET_INFO_PACK1* info = (FILE_IN_CABINET_INFO_PACK1*)_param1;
                name = info->NameInCabinet;
                size = info->FileSize;
                target = info->FullTargetName;
            }
            string nameInCab = new string(name);

            if (ctx.Op == MSCabOp.EnumFile) {
                ctx.FileInfo.Add(new MSCabFileInfo(nameInCab, size));
                return FILEOP_SKIP;
            }
            string path;
            if (ctx.Files == null || ctx.Files.Length == 0) {
                // Cabinet names use '\' between folders; make it this platform's separator.
                path = Path.Combine(ctx.TargetFolder, nameInCab.Replace('\\', Path.DirectorySeparatorChar));
            } else {
                int idx = BinarySearch(ctx.Files, nameInCab);
                if (idx < 0) {
                    return FILEOP_SKIP;
                }
                path = ctx.Files[idx].Value;
            }
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir)) {
                Directory.CreateDirectory(dir);
            }
            // FullTargetName holds MAX_PATH chars, the terminating null included.
            int len = Math.Min(path.Length, 259);
            for (int i = 0; i < len; i++) {
                target[i] = path[i];
            }
            target[len] = '\0';
            return FILEOP_DOIT;
        }

    }

}

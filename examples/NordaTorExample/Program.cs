using System;
using NordaTor;

namespace NordaTorExample {
    /// <summary>
    /// Lists a cabinet with sizes; extracts it when a target folder is given.
    /// Usage: NordaTorExample.exe CABINET [FOLDER]
    /// </summary>
    internal static class Program {
        private static int Main(string[] _args) {
            if (_args.Length < 1) {
                Console.Error.WriteLine("usage: NordaTorExample.exe CABINET [FOLDER]");
                return 2;
            }
            foreach (MSCabFileInfo fi in MSCab.EnumCabContent(_args[0])) {
                Console.WriteLine("{0,10}  {1}", fi.Size, fi.PathName);
            }
            if (_args.Length > 1) {
                if (!MSCab.ExtractCabFile(_args[0], _args[1])) {
                    Console.Error.WriteLine("extraction failed");
                    return 1;
                }
                Console.WriteLine("extracted to " + _args[1]);
            }
            return 0;
        }
    }
}

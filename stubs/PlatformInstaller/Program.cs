// Stand-in for the product's installer of the platform module, which is not in this code. It puts
// the platform's files into each launcher's Server folder and records that module the way a
// download does (BinManager.SetBinFolder and SetCurrentVersion).
//   mono PlatformInstaller.exe VERSION MODULEFOLDER LAUNCHERFOLDER...
using System;
using System.IO;
using CalviRio;

namespace PlatformInstaller
{
    public static class Program
    {
        private static readonly string[] m_files = { "PtCoreServer.dll", "PtPlatformClient.dll", "agent.cab", "viewer.cab" };

        public static int Main(string[] args)
        {
            if (args.Length < 3 || !BinManager.IsValidVersion(args[0]))
            {
                Console.Error.WriteLine("usage: PlatformInstaller.exe VERSION MODULEFOLDER LAUNCHERFOLDER...");
                return 1;
            }
            string version = args[0];
            string moduleFolder = args[1];

            for (int i = 2; i < args.Length; i++)
            {
                string serverFolder = Path.Combine(args[i], "Server");
                Directory.CreateDirectory(serverFolder);
                foreach (string file in m_files)
                {
                    File.Copy(Path.Combine(moduleFolder, file), Path.Combine(serverFolder, file), true);
                }
                Console.WriteLine("PlatformInstaller: {0} installed into {1}", String.Join(", ", m_files), serverFolder);
            }

            // The record is relative to the launcher folder ("Server"), so it serves every one.
            string folder = Path.GetDirectoryName(typeof(BinManager).Assembly.Location) + Path.DirectorySeparatorChar + "Server";
            if (!BinManager.SetBinFolder(ProductModule.PlatformService, folder, version)
                || !BinManager.SetCurrentVersion(ProductModule.PlatformService, version))
            {
                Console.Error.WriteLine("PlatformInstaller: the platform module could not be recorded");
                return 1;
            }
            Console.WriteLine("PlatformInstaller: platform module {0} recorded in {1}\\BinManager", version, Constants.RegistryRootPlatform);
            return 0;
        }
    }
}

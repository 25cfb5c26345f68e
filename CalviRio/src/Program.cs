using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;

namespace CalviRio
{
    public class Program
    {

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError=true)]
        static extern void OutputDebugString(string _string);

        [STAThread]
        public static void Main(string[] args)
        {
            // The update must finish before the shell starts and loads the library.
            UpdateCalviRioDllIfExist();
            Run(args);
        }

        static void Run(string[] args)
        {
            OutputDebugString(string.Format(
                "[{0}/{1}] {2} {3} {4}",
                Environment.MachineName,
                Environment.UserDomainName,
                Environment.UserName,
                Environment.UserInteractive,
                Environment.SystemDirectory));

            CalviRioShell.Run(args);
        }

        /// <summary>
        /// Any failure is swallowed so the launch still proceeds with whatever library is present.
        /// </summary>
        static void UpdateCalviRioDllIfExist()
        {
            string process_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dll_path = process_path + Path.DirectorySeparatorChar + "CalviRioDll.dll";
            string dll_path_new = process_path + Path.DirectorySeparatorChar + "CalviRioDll.new.dll";

            try
            {
                if (File.Exists(dll_path_new))
                {
                    AssemblyName old_an = GetModuleVersion(dll_path);
                    AssemblyName new_an = GetModuleVersion(dll_path_new);

                    // Both files must exist, share a name ignoring case, and the new one must be
                    // strictly newer by major, minor and build.
                    if (old_an != null && new_an != null &&
                        string.Compare(new_an.Name, old_an.Name, true) == 0 &&
                        Program.Compare(old_an, new_an) < 0)
                    {
                        // Clearing read-only first lets the overwrite in File.Copy succeed.
                        File.SetAttributes(dll_path, File.GetAttributes(dll_path) & ~FileAttributes.ReadOnly);

                        // Ten attempts one second apart give a process still holding the old
                        // library about ten seconds to let go.
                        int retry = 10;

                        for (int i = 0; i < retry; i++)
                        {
                            try
                            {
                                OutputDebugString(
                                    string.Format(
                                        "Updating '{0}' with '{1}'.", dll_path, dll_path_new));

                                File.Copy(
                                    dll_path_new,
                                    dll_path,
                                    true);

                                // Stop on the first successful copy; a failure falls through to
                                // the sleep and tries again.
                                break;
                            }
                            catch (Exception e)
                            {
                                OutputDebugString(
                                    string.Format(
                                        "Error while updating '{0}' with '{1}'. {2}", dll_path, dll_path_new, e.Message));
                                Thread.Sleep(1000);
                            }
                        }
                    }

                    // Runs whether or not the copy succeeded or was even attempted, so an older,
                    // equal or differently named new file is discarded too; if all ten copies
                    // failed, the update is lost.
                    File.SetAttributes(dll_path_new, FileAttributes.Normal);
                    File.Delete(dll_path_new);
                }
            }
            catch
            {
            }
        }

        static AssemblyName GetModuleVersion(string module)
        {
            if (!File.Exists(module))
                return null;

            // Reads only the assembly name and version without loading it, so the old library
            // stays replaceable.
            return AssemblyName.GetAssemblyName(module);
        }

        /// <summary>
        /// Null, and a missing version, sort before any present value; returns -1, 0 or 1.
        /// </summary>
        static int Compare(AssemblyName l, AssemblyName r)
        {
            if (l == null)
            {
                if (r == null)
                    return 0;

                return -1;
            }

            if (r == null)
                return 1;

            if (l.Version == null)
            {
                if (r.Version != null)
                    return -1;

                return 0;
            }

            if (r.Version == null)
                return 1;

            Version v1 = l.Version;
            Version v2 = r.Version;

            if (v1.Major != v2.Major)
            {
                if (v1.Major < v2.Major)
                    return -1;

                return 1;
            }

            if (v1.Minor != v2.Minor)
            {
                if (v1.Minor < v2.Minor)
                    return -1;

                return 1;
            }

            // Revision is never compared, so two builds differing only in revision count as equal
            // and no update happens.
            if (v1.Build != v2.Build)
            {
                if (v1.Build < v2.Build)
                    return -1;

                return 1;
            }

            return 0;
        }
    }
}

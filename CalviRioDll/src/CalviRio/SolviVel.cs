/*
 * Keeps a module's local binaries in step with a server and runs them by reflection.
 * UpdateAssembly validates host and port and fetches the server's version string over HTTP or
 * HTTPS. If that version has no local folder yet, it downloads the module's cab, extracts it and
 * records the new folder and version with BinManager. RunApplication and its wrappers then load
 * the module DLL from that folder and invoke a static entry method. The static constructor hooks
 * assembly load and resolve events, so dependencies loaded from any module folder can be found
 * again, and installs a certificate callback. A newer copy of this DLL found in a cab is staged as
 * a .new.dll beside it, and UpdateCalviRioDllIfExist later swaps it in by ending and restarting
 * the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using NordaTor;
using NordaTor.Internal;

namespace CalviRio
{
    /// <summary>
    /// InProcess is an alias of Socket, so both share the value 3 and compare equal.
    /// </summary>
    public enum ClientProtocol { Unknown = 0, Http, Https, Socket, InProcess = Socket }

    public enum ConnectCode { Unknown = 0, LocalNetworkDown, NetworkDown, HostUnreachable, ServerDown, ServerBusy, UserNotFound, Success }

    public enum ExecuteStatus { Unknown = 0, Success, Failure, Exception, Timeout, Busy, NotReady }

    public enum PtAssemblyCode { Unknown = 0, Success, DownloadAborted, BadConnection, BadHost, BadPort, BadCab, Restart }

    public enum SolviVelCommand { Version, Cab }

    /// <summary>
    /// Values are fixed: Success is 1, BadPasswordFormat 3 and Invalid 4; no member has the value
    /// 2.
    /// </summary>
    public enum PtLoginCode { Unknown = 0, Success, BadPasswordFormat = 3, Invalid }

    /// <summary>
    /// Bit flags that can be combined; All is 0x1f, the OR of the five single bits 0x1 through
    /// 0x10.
    /// </summary>
    public enum ProductCodeType { Unknown = 0, QuestIxnoTraMsp = 0x1, SolneLioPerspective = 0x2, QuestNetworkManagementSystem = 0x04, IxnoTraPerspective = 0x08, QuestIxnoTraIT = 0x10, All = 0x1f }

    /// <summary>
    /// Numbering starts at 1 for PlatformService and runs to 6 for Login; Debug sits outside that
    /// range at -1.
    /// </summary>
    public enum ProductModule { Unknown = 0, PlatformService = 1, PlatformConfig, AgentService, AgentConfig, Viewer, Login, Debug = -1 }

    public enum ProductType { Unknown = 0, Perspective, PerspectiveMsp, Publisher, ToolSuite }

    /// <summary>
    /// Asked by UpdateAssembly before a download; returning false ends it with DownloadAborted, and
    /// a null delegate means the download always proceeds.
    /// </summary>
    public delegate bool ShouldDownload(string host, string platformVersion, string localVersion);

    /// <summary>
    /// Called after each buffer is written, with the running byte count and the response's content
    /// length; returning true cancels. After a failure or cancel it is called once more with the
    /// count negated.
    /// </summary>
    public delegate bool DownloadProgress(Uri uri, long _downloaded, long _size);

    /// <summary>
    /// The following encapsulated class is designed
    /// to load assemblies and execute the command interface
    /// </summary>
    public class SolviVel
    {

        /// <summary>
        /// Returns Success when the server's version is already local or has just been installed.
        /// Returns Restart when a staged .new.dll exists after the download or when the cab's
        /// target files were locked. Otherwise it returns the code of the first step that failed.
        /// The port must be a decimal string; IsValidHostAndPort checks its range before
        /// Convert.ToUInt16 runs.
        /// </summary>
        public static PtAssemblyCode UpdateAssembly(string host, string port, bool secured, ProductModule module, ShouldDownload shouldDownload, DownloadProgress downloadProgress)
        {
            PtAssemblyCode ptAssemblyCode = PtAssemblyCode.Success;
            // The assignment inside the condition keeps BadHost or BadPort as the result when
            // validation fails.
            if ((ptAssemblyCode = IsValidHostAndPort(host, port)) == PtAssemblyCode.Success)
            {
                string version = null, localVersion;
                localVersion = BinManager.GetCurrentVersion(module);
                ushort ushPort = Convert.ToUInt16(port);
                // This performs the network request for the server's version string; a failed
                // request yields null, and any version BinManager rejects is reported as
                // BadConnection.
                if (IsValidVersion(host, ushPort, secured, out version))
                {
                    if (!BinManager.VersionExists(module, version))
                    {
                        // The callback receives the server version and the module's current local
                        // version, which is read again here rather than taken from localVersion.
                        if ((shouldDownload == null) ||
                            shouldDownload(host, version, BinManager.GetCurrentVersion(module)))
                        {
                            if ((ptAssemblyCode = DownloadCab(host, ushPort, secured, module, version, downloadProgress)) == PtAssemblyCode.Success)
                            {
                                // MoveCalviRioDllHereIfExist, called inside DownloadCab, may have
                                // staged a newer copy of this assembly as <name>.new.dll next to
                                // it; if that file is present, Success becomes Restart so the
                                // caller knows to relaunch.
                                string executingAssemblyPath = Assembly.GetExecutingAssembly().Location;
                                string newExecutingAssemblyPath = Path.GetDirectoryName(executingAssemblyPath)
                                    + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(executingAssemblyPath) + ".new.dll";
                                if (File.Exists(newExecutingAssemblyPath))
                                {
                                    ptAssemblyCode = PtAssemblyCode.Restart;
                                }
                            }
                        }
                        else
                        {
                            ptAssemblyCode = PtAssemblyCode.DownloadAborted;
                        }
                    }
                    else
                    {
                        // The server's version folder already exists, so nothing is downloaded;
                        // the current-version record is switched only when it differs by a
                        // case-sensitive comparison.
                        if (String.Compare(localVersion, version, false) != 0)
                        {
                            BinManager.SetCurrentVersion(module, version);
                        }
                        ptAssemblyCode = PtAssemblyCode.Success;
                    }
                }
                else
                {
                    ptAssemblyCode = PtAssemblyCode.BadConnection;
                }
            }
            return ptAssemblyCode;
        }

        /// <summary>
        /// Runs the module's RunLogin entry with the settings in key/value form. If the entry
        /// returns an object array, a new configuration is built from it. Otherwise, including when
        /// the module or method is not found, the input settings are returned unchanged.
        /// </summary>
        public static ClientConfiguration Login(ClientConfiguration settings, ProductModule module)
        {
            object result = RunApplication(module, "RunLogin", settings.CreateKeyValues());
            if (result != null && result is object[])
            {
                object[] returnValues = (object[])result;
                return ClientConfiguration.GetConfigurationFromObjectArray(returnValues);
            }
            return settings;
        }

        /// <summary>
        /// The method name is built from the enum name; for example, ProductModule.Viewer invokes
        /// RunViewer on the module's entry class.
        /// </summary>
        public static object RunApplication(ProductModule module, object parameter)
        {
            return RunApplication(module, "Run" + module.ToString(), parameter);
        }

        /// <summary>
        /// Same lookup with a Stop prefix; for example, AgentService invokes StopAgentService.
        /// </summary>
        public static object StopApplication(ProductModule module, object parameter)
        {
            return RunApplication(module, "Stop" + module.ToString(), parameter);
        }

        /// <summary>
        /// Only PlatformService and AgentService have their own binaries; every other module, Debug
        /// included, maps to the shared client DLL, the same mapping RunApplication uses.
        /// </summary>
        public static string GetModuleBinaryName(ProductModule module)
        {
            switch (module)
            {
                case ProductModule.PlatformService:
                    return "PtCoreServer.dll";
                case ProductModule.AgentService:
                    return "PtCoreAgent.dll";
                default:
                    return "PtPlatformClient.dll";
            }
        }

        /// <summary>
        /// Both paths are relative to the server root; GetVersion fetches the version path, and
        /// DownloadContent appends cab names to DOWNLOAD_ROOT_PATH.
        /// </summary>
        private static readonly string DOWNLOAD_VERSION_PATH = "/Admin/version.pt";
        private static readonly string DOWNLOAD_ROOT_PATH = "/Admin/";

        /// <summary>
        /// Resolves the module's bin folder, loads its DLL and invokes a public or non-public
        /// static method named methodName on the entry class, ignoring case. The parameter is
        /// wrapped twice because the target takes one object[] argument: Invoke's outer array holds
        /// that inner array. Returns the method's result, or null when the folder, type or method
        /// is missing or when the method returns void.
        /// </summary>
        public static object RunApplication(ProductModule module, string methodName, object parameter)
        {
            object[] p = new object[] { new object[] { parameter } };
            string binFolder = BinManager.GetBinFolder(module);

            if (binFolder != null)
            {
                string dllName, className;
                switch (module)
                {
                    case ProductModule.PlatformService:
                        dllName = "PtCoreServer.dll";
                        className = "PtCoreServer.PtProgram";
                        break;
                    case ProductModule.AgentService:
                        dllName = "PtCoreAgent.dll";
                        className = "PtCoreAgent.PtProgram";
                        break;
                    default:
                        dllName = "PtPlatformClient.dll";
                        className = "PtPlatformClient.PtProgram";
                        break;
                }

                string dllPath = binFolder + Path.DirectorySeparatorChar + dllName;
                if (File.Exists(dllPath))
                {
                    string env;
                    env = Environment.GetEnvironmentVariable("PATH");
                    // Appends the bin folder to PATH only if it is not already the first, last or
                    // a middle entry, compared case-insensitively, so repeated calls do not keep
                    // growing PATH and lookups through PATH include the module folder.
                    if (!env.StartsWith(binFolder + ";", StringComparison.InvariantCultureIgnoreCase) &&
                        !env.EndsWith(";" + binFolder, StringComparison.InvariantCultureIgnoreCase) &&
                        env.IndexOf(";" + binFolder + ";", StringComparison.InvariantCultureIgnoreCase) < 0)
                    {
                        Environment.SetEnvironmentVariable("PATH", env + ";" + binFolder);
                    }
                }

                // Loading by AssemblyName raises the AssemblyLoad event, which records this folder
                // so later AssemblyResolve requests for the module's dependencies can probe it.
                Assembly moduleAssembly = AppDomain.CurrentDomain.Load(AssemblyName.GetAssemblyName(dllPath));
                if (moduleAssembly != null)
                {
                    Type moduleType = moduleAssembly.GetType(className, false, true);
                    if (moduleType != null)
                    {
                        BindingFlags flags = BindingFlags.Static | BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.NonPublic;
                        MethodInfo method = moduleType.GetMethod(methodName, flags);
                        if (method != null)
                        {

                            // Void methods are still invoked, but then fall through to return
                            // null.
                            if (method.ReturnType != typeof(void))
                            {
                                return method.Invoke(null, p);

                            }
                            else
                            {
                                method.Invoke(null, p);
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// These three collections are kept in step under the lock on s_AssemblyMap. They hold
        /// every loaded assembly by full name (case-insensitive), their names in load order for
        /// partial matching, and the distinct folders they came from, used for probing.
        /// </summary>
        private static readonly Dictionary<string, Assembly> s_AssemblyMap = new Dictionary<string, Assembly>(StringComparer.InvariantCultureIgnoreCase);
        private static readonly List<AssemblyName> s_AssemblyList = new List<AssemblyName>();
        private static readonly List<string> s_AssemblyLocation = new List<string>();
        /// <summary>
        /// Runs before any SolviVel member is first used, so the hooks are in place before
        /// RunApplication loads a module. The certificate callback is assigned process-wide through
        /// ServicePointManager and applies to every HTTPS request made this way.
        /// </summary>
        static SolviVel()
        {
            AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(AssemblyLoadEventHandler);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(SolviVel.RemoteCertificateValidation);
        }

        /// <summary>
        /// Records each assembly once, keyed by full name, together with its folder. A duplicate
        /// full name is ignored, so the list and the map never disagree.
        /// </summary>
        private static void AssemblyLoadEventHandler(object sender, AssemblyLoadEventArgs args)
        {
            AssemblyName key = args.LoadedAssembly.GetName();
            string location = Path.GetDirectoryName(args.LoadedAssembly.Location);
            lock (s_AssemblyMap)
            {
                if (!s_AssemblyMap.ContainsKey(args.LoadedAssembly.FullName))
                {
                    s_AssemblyMap.Add(args.LoadedAssembly.FullName, args.LoadedAssembly);
                    s_AssemblyList.Add(key);
                    if (!s_AssemblyLocation.Contains(location))
                    { 
                        s_AssemblyLocation.Add(location); 
                    }
                }
            }

            // auto upgrade sqlce libraries in server.
            if (0 == String.Compare(Path.GetFileName(args.LoadedAssembly.Location), "System.Data.SqlServerCe.dll", true))
            {
                // The managed SQL CE DLL's file version is compared against sqlcese35.dll in the
                // Server folder beside the entry executable.
                string ptServerFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\Server";

                // Any failure here, such as a missing sqlcese35.dll, is ignored, so loading the
                // assembly is never interrupted.
                try
                {
                    FileVersionInfo current = FileVersionInfo.GetVersionInfo(args.LoadedAssembly.Location);
                    FileVersionInfo server = FileVersionInfo.GetVersionInfo(ptServerFolder + @"\sqlcese35.dll");

                    if (current.FileMajorPart != server.FileMajorPart ||
                        current.FileMinorPart != server.FileMinorPart ||
                        current.FileBuildPart != server.FileBuildPart ||
                        current.FilePrivatePart != server.FilePrivatePart)
                    {
                        string sqlceCabFileName = String.Format("sqlce_{0}_{1}_{2}_{3}.cab",
                            IntPtr.Size == 4 ? "x86" : "x64",
                            current.FileMajorPart,
                            current.FileMinorPart,
                            current.FileBuildPart);

                        string sqlceCabFilePath = ptServerFolder + @"\UserFiles\" + sqlceCabFileName;
                        if (File.Exists(sqlceCabFilePath))
                        {
                            NordaTor.MSCab.ExtractCabFile(sqlceCabFilePath, ptServerFolder);
                        }
                    }
                }
                catch 
                {

                }
            }
        }

        /// <summary>
        /// Answers a failed load in three steps. First it looks for an exact full-name hit in the
        /// map. Next it takes the first recorded name that AssemblyName.ReferenceMatchesDefinition
        /// accepts for the request. Finally it probes &lt;Name&gt;.dll in each recorded folder, in
        /// the order the folders were first seen. Returns null when all three fail, leaving the
        /// runtime to report the failure.
        /// </summary>
        private static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            // Loads into the domain that raised the event whenever the sender is an AppDomain.
            AppDomain domain = (sender is AppDomain) ? (AppDomain)sender : AppDomain.CurrentDomain;
            Assembly result;
            if (s_AssemblyMap.TryGetValue(args.Name, out result)) return result;

            AssemblyName requested = new AssemblyName(args.Name);
            for (int index = 0; index < s_AssemblyList.Count; index++)
            {
                if (AssemblyName.ReferenceMatchesDefinition(s_AssemblyList[index], requested))
                {
                    return s_AssemblyMap[s_AssemblyList[index].FullName];
                }
            }

            for (int index = 0; index < s_AssemblyLocation.Count; index++)
            {
                string dll = s_AssemblyLocation[index] + Path.DirectorySeparatorChar + requested.Name + ".dll";
                if (File.Exists(dll))
                {
                    try
                    {
                        // An error loading one candidate is swallowed, and probing continues with
                        // the next folder.
                        Assembly assembly = domain.Load(AssemblyName.GetAssemblyName(dll));
                        if (assembly != null)
                        {
                            return assembly;
                        }
                    }
                    catch { }
                }
            }
            return null;
        }

        /// <summary>
        /// Checks only that the host is non-empty and that the port parses as an integer from 1 to
        /// 65535; for example, "0" or "70000" give BadPort while "8080" passes. Both strings must
        /// be non-null.
        /// </summary>
        private static PtAssemblyCode IsValidHostAndPort(string host, string portString)
        {
            if (host.Length == 0)
            {
                return PtAssemblyCode.BadHost;
            }
            int port;
            if ((portString.Length == 0) ||
                (!int.TryParse(portString, out port)) ||
                (port < 1 || port > 65535))
            {
                return PtAssemblyCode.BadPort;
            }

            return PtAssemblyCode.Success;
        }

        private static bool IsValidVersion(string host, ushort port, bool secured, out string version)
        {
            version = GetVersion(host, port, secured);
            return BinManager.IsValidVersion(version);
        }

        /// <summary>
        /// Downloads the module cab to temp.cab in the version folder and extracts it there. Any
        /// x64 or x86 subfolder matching the process bitness is then flattened into the folder
        /// root, and the folder and version are recorded with BinManager. Returns BadCab when the
        /// download or extraction fails and Restart when a target file is locked; temp.cab is
        /// removed before returning.
        /// </summary>
        private static PtAssemblyCode DownloadCab(string host, ushort port, bool secured, ProductModule module, string version, DownloadProgress progress)
        {
            PtAssemblyCode ptAssemblyCode = PtAssemblyCode.BadCab;
            string destFolder = BinManager.CreateBinFolder(module, version);
            string destFilePath = destFolder + @"\temp.cab";
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }
            // The download opens its target with FileMode.CreateNew, so a leftover temp.cab has to
            // be deleted first.
            if (File.Exists(destFilePath))
            {
                File.Delete(destFilePath);
            }
            // The 30000 ms timeout applies to the request; DownloadContent scales it up for each
            // read.
            if (DownloadContent(host, port, secured, module, 30000, destFilePath, progress))
            {
                MSCabFileInfo[] files = MSCab.EnumCabContent(destFilePath);

                try
                {
                    // try to lock exiting file in order not to complicate the downloading process
                    for (int index = 0; index < files.Length; index++)
                    {
                        // Opening each existing target for exclusive write tests whether it is in
                        // use. A locked file throws IOException here, before extraction starts,
                        // which turns the result into Restart.
                        if (File.Exists(destFolder + Path.DirectorySeparatorChar + files[index].PathName))
                        {
                            Stream stream = File.Open(destFolder + Path.DirectorySeparatorChar + files[index].PathName,
                                FileMode.Open,
                                FileAccess.Write,
                                FileShare.None);
                            stream.Close();
                        }
                    }

                    // may throw System.IO.IOException, file locked
                    if (MSCab.ExtractCabFile(destFilePath, destFolder))
                    {
                        // do we have architecture specified binaries
                        string architectureFolder = Path.Combine(destFolder, IntPtr.Size == 8 ? "x64" : "x86");

                        // Files from the folder matching the process bitness (an IntPtr.Size of 8
                        // means x64) replace same-named root files, then that whole folder is
                        // removed; the other architecture's folder, if present, is left in place.
                        if (Directory.Exists(architectureFolder))
                        {
                            string[] fileEntries = Directory.GetFiles(architectureFolder, @"*", SearchOption.TopDirectoryOnly);
                            for (int index = 0; index < fileEntries.Length; index++)
                            {
                                string destinationFile = Path.Combine(destFolder, Path.GetFileName(fileEntries[index]));

                                // File.Move fails if the target exists, so the target is deleted
                                // first; deleting a file that does not exist is not an error.
                                File.Delete(destinationFile);
                                File.Move(fileEntries[index], destinationFile);
                            }

                            Directory.Delete(architectureFolder, true);
                        }
                        
                        // The version is recorded as current only after extraction succeeds, so a
                        // failed cab leaves the previous version active.
                        BinManager.SetBinFolder(module, destFolder, version);
                        BinManager.SetCurrentVersion(module, version);
                        ptAssemblyCode = PtAssemblyCode.Success;

                        // check if we have fresh version of CalviRio.dll under the newly extracted cab file. If there's then move to version folder as .new
                        MoveCalviRioDllHereIfExist(destFolder);
                    }
                }
                catch (IOException e)
                {
                    WindowsUtility.OutputDebugString("DownloadCab - " + e.Message);
                    ptAssemblyCode = PtAssemblyCode.Restart;
                }
            }
            else
            {
                ptAssemblyCode = PtAssemblyCode.BadCab;
            }
            if (File.Exists(destFilePath))
            {
                File.Delete(destFilePath);
            }
            return ptAssemblyCode;
        }

        /// <summary>
        /// Picks the cab by module: agent.cab for AgentConfig and AgentService, viewer.cab for
        /// Viewer. For every other module the path stays at /Admin/ itself.
        /// </summary>
        private static bool DownloadContent(string host, ushort port, bool secured, ProductModule module, int timeout, string destFile, DownloadProgress progress)
        {
            string path = DOWNLOAD_ROOT_PATH;
            switch (module)
            {
                case ProductModule.AgentConfig:
                case ProductModule.AgentService: path += "agent.cab"; break;
                case ProductModule.Viewer: path += "viewer.cab"; break;
            }

            Uri uri;

            if ((uri = GetUri(host, port, path, secured)) != null)
            {
                return DownloadContent(uri, timeout, destFile, progress);
            }

            return false;
        }

        /// <summary>
        /// Streams the response into destFile in 8 KB chunks and returns true only when the whole
        /// body was read with no exception and no cancel. Otherwise the partial file is deleted,
        /// and progress, if set, gets a final call with the negated byte count, e.g. -16384 after
        /// two full chunks.
        /// </summary>
        private static bool DownloadContent(Uri uri, int timeout, string destFile, DownloadProgress progress)
        {
            Stream destStream = null;
            long size = 0, downloaded = 0;
            bool cancelled = false;

            try
            {
                if (0 == String.Compare(uri.Scheme, "https", true))
                {
                    IPAddress ipaddress = null;

                    if ((0 == String.Compare(uri.Host, "localhost", true))
                        || (IPAddress.TryParse(uri.Host, out ipaddress) && IPAddress.IsLoopback(ipaddress)))
                    {
                        UriBuilder builder = new UriBuilder(uri);
                        uri = builder.Uri;
                    }
                }

                HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
                byte[] buffer = new byte[0x2000];
                request.Method = "GET";
                try
                {
                    // Proxy settings are optional: a specific proxy is applied only when it is
                    // configured and non-null, and any error reading the settings leaves the
                    // default proxy in place.
                    ProxySettingsV2 proxySettings = ProxySettingsV2Ods.Get();
                    if (proxySettings != null && proxySettings.UseSpecificWebProxy)
                    {
                        IWebProxy proxy = proxySettings.WebProxy;
                        if (proxy != null)
                        {
                            request.Proxy = proxy;
                        }
                    }
                }
                catch (Exception) { }

                // A negative timeout leaves the request's default timeout in place.
                if (timeout >= 0)
                {
                    request.Timeout = timeout;
                }
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;

                // ContentLength is -1 when the server sends no length, and that value is passed to
                // progress unchanged as the size.
                size = response.ContentLength;
                using (Stream sourceStream = response.GetResponseStream())
                {
                    // The read timeout is the timeout multiplied by the buffer size in KB, rounded
                    // up. A 0x2000-byte buffer gives a factor of 8, so 30000 ms becomes 240000 ms
                    // per read.
                    if (timeout != -1)
                    {
                        sourceStream.ReadTimeout = timeout * ((buffer.Length + 1023) / 1024);
                    }
                    // CreateNew throws if the file already exists; such an exception is caught
                    // below and reported as a failed download.
                    using (destStream = new FileStream(destFile, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        int read;
                        downloaded = 0;
                        while ((read = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            destStream.Write(buffer, 0, read);
                            downloaded += read;
                            if (progress != null)
                            {
                                // A true return stops the loop and leaves cancelled set, so the
                                // method falls through to the cleanup below.
                                if ((cancelled = progress(uri, downloaded, size)))
                                {
                                    break;
                                }
                            }
                        }

                        destStream.Close();
                    }
                    sourceStream.Close();
                }
                if (!cancelled)
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }

            if (destStream != null)
            {
                destStream.Close();
            }
            if (File.Exists(destFile))
            {
                File.Delete(destFile);
            }

            if (progress != null)
            {
                progress(uri, -downloaded, size);
            }

            return false;
        }

        /// <summary>
        /// Accepts a server certificate only when no SslPolicyErrors flag is set, meaning the name,
        /// chain and availability checks all passed.
        /// </summary>
        public static bool RemoteCertificateValidation(Object sender,
             X509Certificate certificate,
             X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private static string GetVersion(string host, ushort port, bool secured)
        {
            Uri uri = GetUri(host, port, DOWNLOAD_VERSION_PATH, secured);
            return GetHttpString(uri);
        }

        /// <summary>
        /// Reads exactly ContentLength bytes and decodes them as UTF-8. Any WebException, such as a
        /// timeout after 15000 ms or an HTTP error status, yields null.
        /// </summary>
        private static string GetHttpString(Uri uri)
        {
            string httpString = null;
            try
            {
                if (0 == String.Compare(uri.Scheme, "https", true))
                {
                    IPAddress ipaddress = null;

                    if ((0 == String.Compare(uri.Host, "localhost", true))
                        || (IPAddress.TryParse(uri.Host, out ipaddress) && IPAddress.IsLoopback(ipaddress)))
                    {
                        UriBuilder builder = new UriBuilder(uri);
                        uri = builder.Uri;
                    }
                }
                HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
                request.Timeout = 15000;
                request.KeepAlive = true;
                request.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    Stream stream = response.GetResponseStream();
                    BinaryReader reader = new BinaryReader(stream);
                    httpString = Encoding.UTF8.GetString(reader.ReadBytes((int)response.ContentLength));
                    stream.Close();
                }
            }
            catch (System.Net.WebException)
            {
            }
            return httpString;
        }

        private static Uri GetUri(string host, ushort port, string path, bool secured)
        {
            UriBuilder builder = new UriBuilder();
            builder.Scheme = (secured) ? "https" : "http";
            builder.Host = host;
            builder.Port = port;
            builder.Path = path;
            return builder.Uri;
        }

        /// <summary>
        /// Stages a copy of this assembly found in fromFolder as &lt;name&gt;.new.dll next to the
        /// running one. This happens only when both files carry the same assembly name, ignoring
        /// case, and Compare finds the copy's version higher. The copy in fromFolder is deleted
        /// whenever it exists, so module folders do not keep it, and all errors are swallowed.
        /// </summary>
        private static void MoveCalviRioDllHereIfExist(string fromFolder)
        {
            string executingAssemblyPath = Assembly.GetExecutingAssembly().Location;
            string fromCalviRio = fromFolder + Path.DirectorySeparatorChar + Path.GetFileName(executingAssemblyPath);
            string newExecutingAssemblyPath = Path.GetDirectoryName(executingAssemblyPath)
                + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(executingAssemblyPath) + ".new.dll";

            try
            {
                if (File.Exists(fromCalviRio))
                {
                    AssemblyName current = GetModuleVersion(executingAssemblyPath);
                    AssemblyName downloaded = GetModuleVersion(fromCalviRio);

                    if (current != null && downloaded != null && String.Compare (downloaded.Name, current.Name, true) == 0 )
                    {
                        if (Compare (current, downloaded) < 0)
                        {
                            File.SetAttributes(fromCalviRio, File.GetAttributes(fromCalviRio) & ~FileAttributes.ReadOnly);
                            File.Copy(fromCalviRio, newExecutingAssemblyPath, true);
                        }
                    }

                    File.SetAttributes(fromCalviRio, FileAttributes.Normal);
                    File.Delete(fromCalviRio);
                }
            }
            catch { }
        }

        /// <summary>
        /// Applies a staged .new.dll when it carries the same name and a higher version. The
        /// process then either respawns a launcher, or writes and starts a batch file that kills
        /// this process, copies the staged file over the running DLL, deletes it, restarts with the
        /// same command line and deletes itself. Either way this process is killed. A staged file
        /// that is not newer is simply deleted, and all errors are swallowed.
        /// </summary>
        internal static void UpdateCalviRioDllIfExist()
        {
            try
            {
                string executingAssemblyPath = Assembly.GetExecutingAssembly().Location;
                string newExecutingAssemblyPath =
                     Path.GetDirectoryName(executingAssemblyPath)
                    + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(executingAssemblyPath) + ".new.dll";

                if (File.Exists(newExecutingAssemblyPath))
                {
                    AssemblyName current = GetModuleVersion(executingAssemblyPath);
                    AssemblyName newVersion = GetModuleVersion(newExecutingAssemblyPath);

                    if (current != null && newVersion != null && String.Compare(newVersion.Name, current.Name, true) == 0 && Compare(current, newVersion) < 0)
                    {
                        // if the entry assembly is newer than 4.6, re-spawn a new launcher instead of just overwriting the binary.
                        AssemblyName entryAssemblyName = Assembly.GetEntryAssembly().GetName();
                        if (entryAssemblyName != null && entryAssemblyName.Version != null)
                        {
                            // Entry assemblies above version 4.6, e.g. 4.7 or 5.0, only need a
                            // respawn. Kill ends the process, so the batch path below runs only
                            // for versions 4.6 and lower or when the entry version is missing.
                            if (entryAssemblyName.Version.Major > 4 || (entryAssemblyName.Version.Major == 4 && entryAssemblyName.Version.Minor > 6))
                            {
                                // re-spawn a new launcher, no need to overwrite binary.
                                WindowsUtility.ReSpawnProcess(null, null);
                                Process.GetCurrentProcess().Kill();
                            }
                        }

                        // otherwise, replace the binary through a batch file and restart.
                        File.SetAttributes(executingAssemblyPath, File.GetAttributes(executingAssemblyPath) & ~FileAttributes.ReadOnly);
                        File.SetAttributes(newExecutingAssemblyPath, File.GetAttributes(newExecutingAssemblyPath) & ~FileAttributes.ReadOnly);
                        // TMP is the fallback when TEMP is unset, empty or not an existing folder;
                        // tempDirectory then ends up holding the batch file's full path.
                        string tempDirectory = Environment.GetEnvironmentVariable("TEMP");
                        if (tempDirectory == null || tempDirectory.Length == 0 || !Directory.Exists(tempDirectory))
                        {
                            tempDirectory = Environment.GetEnvironmentVariable("TMP");
                        }
                        tempDirectory = tempDirectory + Path.DirectorySeparatorChar + "ptstudio.bat";
                        StringBuilder sb = new StringBuilder();
                        // The DLL cannot be replaced while it is loaded, so the batch first ends
                        // the entry executable by image name and this process by id, and only then
                        // copies.
                        sb.Append(@"TASKKILL /IM """ + Path.GetFileName(Assembly.GetEntryAssembly().Location) + @"""" + Environment.NewLine);
                        sb.Append(@"TASKKILL /PID " + Process.GetCurrentProcess().Id + Environment.NewLine);
                        sb.Append(@"COPY /B /V /Y """ + newExecutingAssemblyPath + @""" """ + executingAssemblyPath + @"""" + Environment.NewLine);
                        sb.Append(@"DEL /Q /F """ + newExecutingAssemblyPath + @"""" + Environment.NewLine);
                        sb.Append(@"START """" " + Environment.CommandLine + Environment.NewLine);
                        sb.Append(@"DEL /Q /F """ + tempDirectory + @"""" + Environment.NewLine);
                        File.WriteAllText(tempDirectory, sb.ToString());
                        ProcessStartInfo info = new ProcessStartInfo(tempDirectory);
                        info.CreateNoWindow = true;
                        info.WindowStyle = ProcessWindowStyle.Hidden;
                        // The notice is shown only in interactive sessions, so non-interactive
                        // processes restart without a dialog.
                        if (Environment.UserInteractive)
                        {
                            MessageBox.Show("Studio needs to be restarted to apply update.", "Studio Update", MessageBoxButtons.OK);
                        }
                        Process.Start(info);
                        Process.GetCurrentProcess().Kill();
                    }
                    else
                    {
                        File.SetAttributes(newExecutingAssemblyPath, File.GetAttributes(newExecutingAssemblyPath) & ~FileAttributes.ReadOnly);
                        File.Delete(newExecutingAssemblyPath);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns null for a missing file; otherwise it reads the assembly identity from the file
        /// without loading the assembly into the domain.
        /// </summary>
        private static AssemblyName GetModuleVersion(string module)
        {
            if (!File.Exists(module))
            {
                return null;
            }

            return AssemblyName.GetAssemblyName(module);
        }

        private static int Compare(AssemblyName l, AssemblyName r)
        {
            if (l == null || r == null)
            {
                if (l != null) return 1;
                else if (r != null) return -1;
                else return 0;
            }

            if (l.Version == null || r.Version == null)
            {
                if (l.Version != null) return 1;
                else if (r.Version != null) return -1;
                else return 0;
            }

            Version lv = l.Version, rv = r.Version;

            if (lv.Major != rv.Major)
            {
                if (lv.Major > rv.Major) return 1;
                else return -1;
            }

            if (lv.Minor != rv.Minor)
            {
                if (lv.Minor > rv.Minor) return 1;
                else return -1;
            }

            if (lv.Build != rv.Build)
            {
                if (lv.Build > rv.Build) return 1;
                else return -1;
            }

            return 0;
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using CalviRio;

namespace CalviRio.Tests
{
    /// <summary>
    /// The launcher folders of the tests: tests/bin, where the tests load CalviRioDll, and the
    /// repository's bin/, which the launcher's own process runs from. build.sh installs the
    /// platform module (version 4.7.0, port 5054) in both.
    /// </summary>
    static class Launcher
    {
        public const string Version = "4.7.0";
        public const string Platform = "http://localhost:5054";
        public static readonly string Folder = Path.GetDirectoryName(typeof(BinManager).Assembly.Location);
        public static readonly string Root = Path.GetFullPath(Path.Combine(Folder, "..", ".."));
        public static readonly string Bin = Path.Combine(Root, "bin");

        /// <summary>
        /// Starts the platform service in this process as "PlatformService Debug" does.
        /// </summary>
        public static void StartPlatform()
        {
            CalviRioShell.Run(new string[] { "PlatformService", "Debug" });
        }

        public static void StopPlatform()
        {
            SolviVel.StopApplication(ProductModule.PlatformService, null);
        }

        /// <summary>
        /// Forgets the module downloaded into that folder of tests/bin, so the next start downloads it.
        /// </summary>
        public static void RemoveModule(string _folder)
        {
            string folder = Path.Combine(Folder, _folder);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        public static void SetAgentPlatform(ushort _port)
        {
            ClientConfiguration cc = new ClientConfiguration(ProductModule.AgentService);
            cc.Host = "localhost";
            cc.Port = _port;
            cc.Secured = false;
            cc.ClientProtocol = ClientProtocol.Http;
            cc.Save();
        }

        /// <summary>
        /// The body, or the HTTP status code when there is none ("404"), or "down".
        /// </summary>
        public static string Get(string _url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Proxy = null;
                    return client.DownloadString(_url);
                }
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                return response == null ? "down" : ((int)response.StatusCode).ToString();
            }
        }

        /// <summary>
        /// Waits up to 30 s for the answer at _url to be _expected.
        /// </summary>
        public static bool WaitFor(string _url, string _expected)
        {
            for (int i = 0; i < 150; i++)
            {
                if (Get(_url) == _expected)
                    return true;
                Thread.Sleep(200);
            }
            return false;
        }

        /// <summary>
        /// Starts a program of this machine with the environment of the tests (LD_PRELOAD of the
        /// kernel32 stand-in, MONO_IOMAP, DISPLAY); standard output and error are collected.
        /// </summary>
        public static Process Start(string _program, string _arguments, StringBuilder _output)
        {
            ProcessStartInfo info = new ProcessStartInfo(_program, _arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            Process process = new Process();
            process.StartInfo = info;
            process.OutputDataReceived += delegate(object s, DataReceivedEventArgs e) { lock (_output) _output.AppendLine(e.Data); };
            process.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e) { lock (_output) _output.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Runs the launcher of _folder with mono to its end; the exit code and what it printed.
        /// </summary>
        public static string RunLauncher(string _folder, string _arguments, out int _exitCode)
        {
            StringBuilder output = new StringBuilder();
            using (Process process = Start("mono", "\"" + Path.Combine(_folder, "CalviRio.exe") + "\" " + _arguments, output))
            {
                if (!process.WaitForExit(60000))
                    process.Kill();
                process.WaitForExit();
                _exitCode = process.ExitCode;
            }
            return output.ToString();
        }
    }
}

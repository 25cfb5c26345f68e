/*
 * Tests run the launcher either in this process through CalviRioShell.Run or as its own mono
 * process through the Launcher helpers. They cover its self-update, the platform service in debug,
 * under mono-service and with a settings file, the restart reports, and the debug runs that last
 * until their Server dialog closes. Each test gets a temporary folder. Dispose stops any platform
 * left running, so a test that starts one need not stop it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CalviRio;
using Xunit;

namespace CalviRio.Tests
{
    /// <summary>
    /// The launcher's own start, its services and its debug runs, through Program and
    /// CalviRioShell as the program joins them.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        readonly string mFolder = Path.Combine(Path.GetTempPath(), "calvirio-launcher-" + Guid.NewGuid().ToString("N"));

        public LauncherTests()
        {
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            Launcher.StopPlatform();
            Directory.Delete(mFolder, true);
        }

        [Fact]
        public void Start_ReplacesTheLibraryByAStrictlyNewerOne_AndDropsTheNewFileInEveryCase()
        {
            // The launcher runs from a copy of the bin, so replacing its library leaves the shared
            // bin untouched.
            foreach (string file in Directory.GetFiles(Launcher.Bin))
                File.Copy(file, Path.Combine(mFolder, Path.GetFileName(file)));
            string library = Path.Combine(mFolder, "CalviRioDll.dll");
            string newLibrary = Path.Combine(mFolder, "CalviRioDll.new.dll");
            int exitCode;

            File.Copy(Path.Combine(Launcher.Root, "build", "update", "CalviRioDll.dll"), newLibrary);
            // On start the launcher handles CalviRioDll.new.dll before the shell runs the given
            // command; RunLauncher returns that process's output and exit code.
            string output = Launcher.RunLauncher(mFolder, "RestartAgentService", out exitCode);
            Assert.Equal(0, exitCode);
            Assert.Equal(new Version(4, 7, 1, 0), AssemblyName.GetAssemblyName(library).Version);
            Assert.False(File.Exists(newLibrary));
            // The shell then ran on it.
            Assert.Contains("Unable to restart the service", output);

            // An older library is dropped, not applied.
            File.Copy(Path.Combine(Launcher.Bin, "CalviRioDll.dll"), newLibrary);
            Launcher.RunLauncher(mFolder, "RestartAgentService", out exitCode);
            Assert.Equal(new Version(4, 7, 1, 0), AssemblyName.GetAssemblyName(library).Version);
            Assert.False(File.Exists(newLibrary));
        }

        [Fact]
        public void PlatformService_Debug_ServesTheVersionAndTheCabinets_UntilStopped()
        {
            Launcher.StartPlatform();
            // Launcher.Get gives the body, "404" for a missing path, and "down" once nothing
            // answers.
            Assert.Equal(Launcher.Version, Launcher.Get(Launcher.Platform + "/Admin/version.pt"));
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(Launcher.Folder, "Server", "agent.cab")), client.DownloadData(Launcher.Platform + "/Admin/agent.cab"));
            }
            Assert.Equal("404", Launcher.Get(Launcher.Platform + "/Admin/other.cab"));

            Launcher.StopPlatform();
            Assert.Equal("down", Launcher.Get(Launcher.Platform + "/Admin/version.pt"));
        }

        [Fact]
        public void PlatformService_UnderMonoService_ServesUntilTheServiceStops()
        {
            string lockFile = Path.Combine(mFolder, "platform.lock");
            StringBuilder output = new StringBuilder();
            // --no-daemon keeps mono-service in the foreground, so this Process tracks it and
            // collects its output; -l names the file where it writes its process id.
            using (Process service = Launcher.Start("mono-service", "--no-daemon -l:" + lockFile + " \"" + Path.Combine(Launcher.Bin, "CalviRio.exe") + "\" PlatformService", output))
            {
                Assert.True(Launcher.WaitFor(Launcher.Platform + "/Admin/version.pt", Launcher.Version));
                // kill sends SIGTERM to that process id, which makes mono-service stop the
                // service.
                Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
                Assert.True(service.WaitForExit(30000));
            }
            Assert.Contains("PtCoreServer: stopped", output.ToString());
            Assert.Equal("down", Launcher.Get(Launcher.Platform + "/Admin/version.pt"));
        }

        [Fact]
        public void PlatformService_WithAnAppSettingsFile_ServesOnItsPort()
        {
            string settings = Path.Combine(mFolder, "server.xml");
            // Save writes default settings. Port 5064 differs from the default 5054, so an answer
            // there proves the file was read.
            Assert.True(new ServerConfiguration().Save(settings));
            ServerConfiguration.GetEditor(settings).SetServerPort(5064);

            StringBuilder output = new StringBuilder();
            using (Process platform = Launcher.Start("mono", "\"" + Path.Combine(Launcher.Bin, "CalviRio.exe") + "\" PlatformService Debug AppSettings=" + settings, output))
            {
                try
                {
                    Assert.True(Launcher.WaitFor("http://localhost:5064/Admin/version.pt", Launcher.Version));
                }
                finally
                {
                    // A debug run does not end by itself, so it is killed even when the wait
                    // fails.
                    platform.Kill();
                }
            }
        }

        [Fact]
        public void PlatformConfig_RunsTheConfigurationModule_FromTheServerFolder()
        {
            string output = User.Console(() => CalviRioShell.Run(new string[] { "ServerConfig" }));
            // With no settings changed, the server port is the default 5054.
            Assert.Contains("Platform configuration started, server port 5054, version " + Launcher.Version, output);
        }

        [Fact]
        public void RestartService_ReportsWhyTheServiceCouldNotBeRestarted()
        {
            // Each pair is the argument and the service name reported. The =Second form appends
            // $Second to the server service's name. The exit code stays 0 when the restart fails.
            foreach (string[] restart in new string[][] { new string[] { "RestartServerService", "IxnoTraItServer" }, new string[] { "/RestartServerService=Second", "IxnoTraItServer$Second" }, new string[] { "RestartAgentService", "IxnoTraItAgent" } })
            {
                int exitCode;
                string output = Launcher.RunLauncher(Launcher.Bin, restart[0], out exitCode);
                Assert.Equal(0, exitCode);
                Assert.Contains("Unable to restart the service '" + restart[1] + "'.", output);
            }
        }

        [Fact]
        public void DebugServer_StartsBothServices_UntilItsDialogCloses()
        {
            // With the agent module removed, the run must download it from the platform it starts
            // itself.
            Launcher.RemoveModule("Agent");
            Launcher.SetAgentPlatform(5054);
            User user = new User();
            user.On("Server", delegate(Form f)
            {
                // While the dialog is open the platform answers; after Close it is down again.
                user.Seen.Add(Launcher.Get(Launcher.Platform + "/Admin/version.pt"));
                User.Click(f, "mCloseButton");
            });

            string output = User.Console(() => user.Run(() => CalviRioShell.Run(new string[] { "DebugServer", "Debug" })));

            Assert.Equal(new string[] { Launcher.Version }, user.Seen.ToArray());
            Assert.Contains("PtCoreAgent: started for platform localhost:5054", output);
            Assert.Equal("down", Launcher.Get(Launcher.Platform + "/Admin/version.pt"));
        }

        [Fact]
        public void DebugAgent_StartsTheAgent_UntilItsDialogCloses()
        {
            Launcher.StartPlatform();
            Launcher.SetAgentPlatform(5054);
            // The agent needs a running platform to fetch from, so the test starts one.
            User user = new User().On("Server", delegate(Form f) { User.Click(f, "mCloseButton"); });

            string output = User.Console(() => user.Run(() => CalviRioShell.Run(new string[] { "DebugAgent", "Debug" })));

            Assert.Equal(1, user.Done);
            Assert.Contains("PtCoreAgent: started for platform localhost:5054", output);
        }

        [Theory]
        [InlineData("Debug", true)]
        [InlineData("Sal", false)]
        public void DebugRuns_ConfigureLocalhost_StartTheirServices_AndTheStudioConnects(string _run, bool _withAgent)
        {
            Launcher.RemoveModule("Studio");
            Launcher.SetAgentPlatform(5054);
            User user = new User()
                .On("Agent Configuration", delegate(Form f)
                {
                    User.Type(f, "mHostTextBox", "localhost");
                    // The port box is left untouched, so the form's default 5054 is used.
                    User.Type(f, "mSecurityKeyTextBox", "adminPpassword");
                    User.Click(f, "mRegisterButton");
                })
                .On("Download Version Request", delegate(Form f) { f.DialogResult = DialogResult.OK; });

            string output = User.Console(() => user.Run(() => CalviRioShell.Run(new string[] { _run, "Debug" })));

            // A debug run saves the server address as every interface on port 5054.
            Assert.Equal(new string[] { "*:5054" }, new ServerConfiguration().ServerAddress);
            Assert.Contains("PtCoreServer: serving on port 5054", output);
            Assert.Equal(_withAgent, output.Contains("PtCoreAgent: started for platform localhost:5054"));
            Assert.Contains("Studio started, host localhost, port 5054, user admin, version " + Launcher.Version, output);
        }
    }
}

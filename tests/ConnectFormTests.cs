/*
 * The constructor starts the platform before each test and Dispose stops it after, so every test
 * finds it at localhost:5054. A test then calls CalviRioShell.Run as the program would, while a
 * scripted User answers each window by its title: On handlers in the order given, Always ones
 * whenever that title appears. Register fills in the connect form and clicks Register, and Accept
 * closes a box with OK. The security key carries user and password, as the assertions show:
 * viewerPsecret saves user viewer with password secret.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CalviRio;
using NordaTor.Internal;
using Xunit;

namespace CalviRio.Tests
{
    /// <summary>
    /// The Studio and agent configuration jobs, with the platform service of tests/bin running in
    /// this process, driven through the connect form as a user would.
    /// </summary>
    public class ConnectFormTests : IDisposable
    {
        public ConnectFormTests()
        {
            Launcher.StartPlatform();
        }

        public void Dispose()
        {
            Launcher.StopPlatform();
        }

        /// <summary>
        /// Returns a handler rather than acting at once, so it can be queued with On and also
        /// called directly on an open form.
        /// </summary>
        static Action<Form> Register(string _host, string _port, string _key)
        {
            return delegate(Form f)
            {
                User.Type(f, "mHostTextBox", _host);
                User.Type(f, "mPortTextBox", _port);
                User.Type(f, "mSecurityKeyTextBox", _key);
                User.Click(f, "mRegisterButton");
            };
        }

        static void Accept(Form _box)
        {
            // Setting DialogResult on a modal form closes it and returns that result from
            // ShowDialog.
            _box.DialogResult = DialogResult.OK;
        }

        [Fact]
        public void Studio_Register_DownloadsTheViewer_SavesTheSettings_AndStartsTheStudio()
        {
            // With the Studio module gone, registering must download viewer.cab from the platform.
            Launcher.RemoveModule("Studio");
            User user = new User()
                .On("Agent Configuration", Register("localhost", "5054", "viewerPsecret"))
                .On("Download Version Request", Accept);

            // User.Console returns what was written to the console during the run; the started
            // Studio module reports its settings there.
            string output = User.Console(() => user.Run(() => CalviRioShell.Run(new string[] { "Studio" })));

            // Done counts the windows answered: the connect form and the download request.
            Assert.Equal(2, user.Done);
            Assert.True(File.Exists(Path.Combine(Launcher.Folder, "Studio", "PtPlatformClient.dll")));
            Assert.Equal(Launcher.Version, BinManager.GetCurrentVersion(ProductModule.Viewer));
            Assert.Contains("Studio started, host localhost, port 5054, user viewer, version " + Launcher.Version, output);
            // A fresh configuration is loaded so the checks read the saved settings and not the
            // form's copy.
            ClientConfiguration saved = new ClientConfiguration(ProductModule.Viewer);
            saved.Load();
            Assert.Equal("localhost", saved.Host);
            Assert.Equal("viewer", saved.Username);
            Assert.Equal("secret", saved.Password);
        }

        [Fact]
        public void Studio_Register_ShowsWhatIsWrong_AndTheFormStaysOpen()
        {
            User user = new User();
            user.On("Agent Configuration", delegate(Form f)
            {
                // Each entry is host and port. An empty host gives "Invalid host."; 0 and "abc"
                // both give the port message; 5999 passes the checks, but nothing listens there,
                // so the connection fails.
                foreach (string[] entry in new string[][] { new string[] { "", "5054" }, new string[] { "localhost", "0" }, new string[] { "localhost", "abc" }, new string[] { "localhost", "5999" } })
                {
                    Register(entry[0], entry[1], "")(f);
                    user.Seen.Add(User.Get<Label>(f, "mErrorMessageLabel").Text);
                }
                // Change Platform clears host and port for another platform.
                User.Click(f, "mClearButton");
                // After Change Platform both boxes are empty and the form is still shown, giving
                // "::True".
                user.Seen.Add(User.Get<TextBox>(f, "mHostTextBox").Text + ":" + User.Get<TextBox>(f, "mPortTextBox").Text + ":" + f.Visible);
                // Closing the form ends the Viewer run without registering.
                f.Close();
            });

            user.Run(() => CalviRioShell.Run(new string[] { "Viewer" }));

            string badPort = "Port must have numeric value between 1-65535.(default: 5054)";
            Assert.Equal(new string[] { "Invalid host.", badPort, badPort, "Unable to connect to platform.", "::True" }, user.Seen.ToArray());
        }

        [Fact]
        public void AgentService_DownloadsTheAgentFromThePlatform_AndRunsIt()
        {
            Launcher.RemoveModule("Agent");
            // Points the agent's settings at the port the constructor's platform listens on.
            Launcher.SetAgentPlatform(5054);

            string output = User.Console(() => CalviRioShell.Run(new string[] { "AgentService", "Debug" }));

            Assert.True(File.Exists(Path.Combine(Launcher.Folder, "Agent", "PtCoreAgent.dll")));
            Assert.Equal(Launcher.Version, BinManager.GetCurrentVersion(ProductModule.AgentService));
            Assert.Contains("PtCoreAgent: started for platform localhost:5054, version " + Launcher.Version, output);
        }

        [Fact]
        public void AgentService_RetriesWhileThePlatformIsUnreachable_UntilStopped()
        {
            // No platform listens on 5998, so the agent download cannot succeed.
            Launcher.SetAgentPlatform(5998);
            AgentLaunchService service = new AgentLaunchService(Constants.AgentServiceName);
            Thread thread = new Thread(service.StartService);
            thread.Start();

            // A thread still running after 3 seconds shows the service keeps retrying instead of
            // giving up; StopService must then end it within 10 seconds.
            Assert.False(thread.Join(3000));
            service.StopService();
            Assert.True(thread.Join(10000));
        }

        [Fact]
        public void AgentConfig_Register_RunsTheAgentConfigurationModule_FromTheAgentsFolder()
        {
            // A new agent machine: no agent modules and no agent settings.
            Launcher.RemoveModule("Agent");
            string key;
            // With false, a machine that has no agent key does not throw.
            WindowsUtility.GetRegistryRoot(Constants.RegistryRootAgent, out key).DeleteSubKeyTree(key, false);
            User user = new User()
                .On("Agent Configuration", Register("localhost", "5054", "agent01"))
                .On("Download Version Request", Accept);

            string output = User.Console(() => user.Run(() => CalviRioShell.Run(new string[] { "AgentConfig" })));

            Assert.Contains("Agent configuration started, host localhost, port 5054, user agent01, version " + Launcher.Version, output);
            // The key agent01 has no password part and becomes the user name kept for the
            // AgentConfig module.
            Assert.Equal("agent01", new ClientConfiguration(ProductModule.AgentConfig).Username);
        }

        [Fact]
        public void ConfigureProxy_SavesLoadsAndTestsTheProxy_AndTheDownloadGoesThroughIt()
        {
            Launcher.RemoveModule("Studio");
            Action<Form> openProxyDialog = delegate(Form f)
            {
                // The link's private click handler is called by reflection with null sender and
                // arguments.
                f.GetType().GetMethod("mConfigureProxyLabel_LinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, new object[] { null, null });
            };
            // The dialog keeps the proxy in the program's .exe.config, here the test host's: it is
            // put back as it was.
            string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            // The original bytes are restored in the finally below, even if the run throws.
            byte[] original = File.ReadAllBytes(config);
            using (TestProxy proxy = new TestProxy())
            {
                User user = new User();
                // Handlers run in this order: set the proxy and press OK; reopen the dialog to
                // record the stored address and test it; record the status message; cancel; then
                // register. Every "Status" box is answered with OK whenever it appears.
                user.Always("Status", Accept)
                    .On("Agent Configuration", openProxyDialog)
                    .On("Proxy Settings", delegate(Form f)
                    {
                        User.Get<RadioButton>(f, "mProxyServerRB").Checked = true;
                        User.Type(f, "mProxyServerTextBox", "127.0.0.1");
                        // A space typed after the port is not part of the address.
                        User.Type(f, "mProxyServerPortTextBox", proxy.Port + " ");
                        User.Click(f, "mOKButton");
                    })
                    .On("Agent Configuration", openProxyDialog)
                    .On("Proxy Settings", delegate(Form f)
                    {
                        user.Seen.Add(User.Get<TextBox>(f, "mProxyServerTextBox").Text + ":" + User.Get<TextBox>(f, "mProxyServerPortTextBox").Text);
                        User.Click(f, "mTestProxyButton");
                    })
                    .On("Connection Status", delegate(Form f) { user.Seen.Add(User.MessageOf(f)); Accept(f); })
                    .On("Proxy Settings", delegate(Form f) { User.Click(f, "mCancelButton"); })
                    // Requests for localhost never go through a proxy: the platform is named by this machine's name.
                    .On("Agent Configuration", Register(Dns.GetHostName(), "5054", "viewerPsecret"))
                    .On("Download Version Request", Accept);
                try
                {
                    user.Run(() => CalviRioShell.Run(new string[] { "Viewer" }));
                }
                finally
                {
                    File.WriteAllBytes(config, original);
                    // Makes ConfigurationManager reread system.net from the restored file, so
                    // later requests in this process no longer use the proxy.
                    System.Configuration.ConfigurationManager.RefreshSection("system.net");

                }

                Assert.Equal("127.0.0.1:" + proxy.Port, user.Seen[0]);
                Assert.StartsWith("Connection successful.", user.Seen[1]);
                // The proxy test's request for a host other than this machine is answered by
                // TestProxy itself with "ok".
                Assert.Contains("http://www.vendor.example/proxy-test.txt", proxy.Requests);
                // Going through Uri gives the same normalized text that TestProxy records with
                // uri.ToString().
                Assert.Contains(new Uri("http://" + Dns.GetHostName() + ":5054/Admin/viewer.cab").ToString(), proxy.Requests);
                Assert.True(File.Exists(Path.Combine(Launcher.Folder, "Studio", "PtPlatformClient.dll")));
            }
        }

        [Fact]
        public void StudioUpdate_ACabinetWithANewerLibrary_KeepsItAsTheNewLibrary_AndAsksForARestart()
        {
            string server = Path.Combine(Launcher.Folder, "Server");
            string work = Path.Combine(Path.GetTempPath(), "calvirio-update-" + Guid.NewGuid().ToString("N"));
            string newLibrary = Path.Combine(Launcher.Folder, "CalviRioDll.new.dll");
            Directory.CreateDirectory(work);
            File.Copy(Path.Combine(server, "PtPlatformClient.dll"), Path.Combine(work, "PtPlatformClient.dll"));
            File.Copy(Path.Combine(Launcher.Root, "build", "update", "CalviRioDll.dll"), Path.Combine(work, "CalviRioDll.dll"));
            // The served viewer.cab is kept aside and put back in the finally block, so other
            // tests keep getting the original.
            File.Copy(Path.Combine(server, "viewer.cab"), Path.Combine(work, "viewer.cab.old"));
            // -n stores bare file names without their folders.
            Process.Start("gcab", "-c -n \"" + Path.Combine(server, "viewer.cab") + "\" \"" + Path.Combine(work, "PtPlatformClient.dll") + "\" \"" + Path.Combine(work, "CalviRioDll.dll") + "\"").WaitForExit();
            Launcher.RemoveModule("Studio");
            try
            {
                // A cabinet carrying a newer CalviRioDll yields Restart. The library is kept as
                // CalviRioDll.new.dll in the launcher folder and is not placed among the Studio
                // files.
                Assert.Equal(PtAssemblyCode.Restart, SolviVel.UpdateAssembly("localhost", "5054", false, ProductModule.Viewer, null, null));
                Assert.Equal(new Version(4, 7, 1, 0), AssemblyName.GetAssemblyName(newLibrary).Version);
                Assert.False(File.Exists(Path.Combine(Launcher.Folder, "Studio", "CalviRioDll.dll")));
            }
            finally
            {
                File.Delete(newLibrary);
                File.Copy(Path.Combine(work, "viewer.cab.old"), Path.Combine(server, "viewer.cab"), true);
                Directory.Delete(work, true);
                Launcher.RemoveModule("Studio");
            }
        }

        [Fact]
        public void Login_ThroughTheStudioModule_HandsBackANewSessionKey()
        {
            // Makes sure the Studio module is in place before logging in through it.
            Assert.Equal(PtAssemblyCode.Success, SolviVel.UpdateAssembly("localhost", "5054", false, ProductModule.Viewer, null, null));
            ClientConfiguration cc = new ClientConfiguration(ProductModule.Viewer);
            cc.Host = "localhost";
            cc.Username = "viewer";
            cc.Password = "secret";

            ClientConfiguration session = SolviVel.Login(cc, ProductModule.Viewer);
            // A successful login returns a new configuration carrying a 32-character session key.
            Assert.NotSame(cc, session);
            Assert.Equal("viewer", session.Username);
            Assert.Equal(32, session.SessionKey.Length);

            // Without a password the module refuses and the settings stay as they were.
            cc.Password = "";
            // On refusal the same instance comes back unchanged.
            Assert.Same(cc, SolviVel.Login(cc, ProductModule.Viewer));
        }

        /// <summary>
        /// A web proxy on this machine: it forwards requests for this machine and answers any
        /// other itself (the proxy test's); it keeps the URLs it was asked for.
        /// </summary>
        sealed class TestProxy : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, which Port reads back from the started
            /// listener.
            /// </summary>
            readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
            public readonly List<string> Requests = new List<string>();
            public int Port { get { return ((IPEndPoint)mListener.LocalEndpoint).Port; } }

            public TestProxy()
            {
                mListener.Start();
                Thread thread = new Thread(Serve);
                // A background thread blocked in AcceptTcpClient does not keep the test process
                // alive.
                thread.IsBackground = true;
                thread.Start();
            }

            void Serve()
            {
                try
                {
                    while (true)
                    {
                        // One request per connection; disposing the client closes it, which ends
                        // the HTTP/1.0 response.
                        using (TcpClient client = mListener.AcceptTcpClient())
                            Answer(client.GetStream());
                    }
                }
                catch (Exception)
                {
                    // stopped
                }
            }

            void Answer(NetworkStream _stream)
            {
                StreamReader reader = new StreamReader(_stream, Encoding.ASCII);
                string line = reader.ReadLine();
                // Reads and discards the header lines up to the blank line; only the request line
                // is used.
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                Uri uri = new Uri(line.Split(' ')[1]);
                // The list is filled on this serving thread.
                lock (Requests)
                    Requests.Add(uri.ToString());
                byte[] answer;
                // Uri lowercases host names, so the machine name is passed through Uri before
                // comparing.
                if (uri.IsLoopback || uri.Host == new Uri("http://" + Dns.GetHostName()).Host)
                {
                    using (WebClient client = new WebClient())
                    {
                        // Without a proxy the forward goes straight to the platform instead of
                        // back through the configured proxy.
                        client.Proxy = null;
                        byte[] body = client.DownloadData(uri);
                        // The header gives the forwarded body's length; a 10-byte body gives
                        // "Content-Length: 10".
                        answer = Concat(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\n\r\n"), body);
                    }
                }
                else
                {
                    // The length 2 matches the body "ok".
                    answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 2\r\n\r\nok");
                }
                _stream.Write(answer, 0, answer.Length);
            }

            static byte[] Concat(byte[] _head, byte[] _body)
            {
                byte[] all = new byte[_head.Length + _body.Length];
                _head.CopyTo(all, 0);
                _body.CopyTo(all, _head.Length);
                return all;
            }

            public void Dispose()
            {
                mListener.Stop();
            }
        }
    }
}

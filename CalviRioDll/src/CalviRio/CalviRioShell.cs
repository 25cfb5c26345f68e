/*
 * Parses the command line of the shared executable and picks one role for the process: restarting
 * a Windows service, hosting the platform or agent service, opening the viewer or configuration
 * tools, or a debug combination of these. Run first detaches from any console and, unless a
 * service or restart switch was given, prepares Windows Forms. It then walks an else-if chain in
 * which the first matching switch wins. ContainsArg and ContainsArgStartsWith do all switch
 * matching, ignoring case and one leading slash. The Run helpers either hand control to the
 * service host or launch a module through SolviVel.RunApplication, reopening the connect form when
 * the module asks for a login restart.
 */
using System;
using System.Runtime.InteropServices;
using CalviRio.Resources;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Security.Principal;
using System.Diagnostics;
using System.Net;

namespace CalviRio
{
    public static class CalviRioShell
    {
        #region DllImport
        /// <summary>
        /// Called at the start of Run to detach the process from any console it was started with;
        /// the return value is ignored.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "FreeConsole")]
        internal static extern UInt32 FreeConsole();
        #endregion

        #region Methods
        public static void Run(String[] args)
        {
            FreeConsole(); 

            String restartServerServiceArg;

            // Windows Forms setup runs only when no service or restart switch is present, and it
            // must come before any form is created, since SetUnhandledExceptionMode cannot be
            // called once a window exists.
            if (ContainsArg(args, "RestartServerService") == false && ContainsArgStartsWith(args, "RestartServerService=", out restartServerServiceArg) == false && ContainsArg(args, "RestartAgentService") == false && ContainsArg(args, "AgentService") == false && 
                ContainsArg(args, "ServerService") == false && ContainsArg(args, "PlatformService") == false)
            {
                // CatchException sends exceptions thrown on the UI thread to the Application
                // thread-exception handling instead of ending the process.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);                
            }
            // Stored on the AppDomain before any role starts, so code running later in this domain
            // can read the registry location for trace log settings through GetData.
            AppDomain.CurrentDomain.SetData("TraceLogSettingsRegistry", "HKEY_LOCAL_MACHINE\\SOFTWARE\\" + Constants.CompanyNameForRegistry);

            // Only an exact Debug switch sets this; DebugServer or DebugAgent alone leave it
            // false, because ContainsArg matches whole switches.
            bool isDebug = ContainsArg(args, "Debug");

            // Order matters: the first matching branch wins, so AgentService together with Viewer
            // runs only the agent service. The bare RestartServerService switch does not match
            // RestartServerService=name, since ContainsArg needs an exact match.
            if (ContainsArg(args, "RestartServerService"))
            {
                WindowsUtility.RestartService(Constants.PlatformServiceName, new TimeSpan(0,2,0));
            }
            else if (ContainsArgStartsWith(args, "RestartServerService=", out restartServerServiceArg))
            {
                // Names one instance: RestartServerService=Blue gives the platform service name
                // followed by $Blue, restarted with a two-minute timeout like the other restarts.
                string instanceServiceName = Constants.PlatformServiceName + '$' + restartServerServiceArg;
                WindowsUtility.RestartService(instanceServiceName, new TimeSpan(0,2,0));
            }
            else if (ContainsArg(args, "RestartAgentService"))
            {
                WindowsUtility.RestartService(Constants.AgentServiceName, new TimeSpan(0, 2, 0));
            }
            else if (ContainsArg(args, "AgentService"))
            {
                RunAgentService(isDebug);
            }
            else if (ContainsArg(args, "AgentConfig"))
            {
                RunAgentConfig(ProductModule.AgentConfig, Constants.RegistryRootAgent);
            }
            else if (ContainsArg(args, "Viewer") || ContainsArg(args, "Studio"))
            {
                RunViewer();
            }
            else if (ContainsArg(args, "PlatformConfig") || ContainsArg(args, "ServerConfig"))
            {
                RunPlatformConfig();
            }
            else if (ContainsArg(args, "PlatformService") || ContainsArg(args, "ServerService"))
            {
                RunPlatformService(isDebug);
            }
            else if (ContainsArg(args, "DebugServer"))
            {
                // These calls run one after another on this thread, so the agent starts only after
                // RunPlatformService returns, and the dialog appears only after both have
                // returned.
                RunPlatformService(isDebug);
                RunAgentService(isDebug);

                ServerDialog sdlg = new ServerDialog();
                sdlg.ShowDialog();
            }
            else if (ContainsArg(args, "DebugAgent"))
            {
                RunAgentService(isDebug);

                ServerDialog sdlg = new ServerDialog();
                sdlg.ShowDialog();
            }
            else if (ContainsArg(args, "Debug") && ContainsArg(args, "Sal") == false)
            {
                // Prepares a local all-in-one setup: the server listens on the default platform
                // port on every address and the tunnel listens on the default tunnel port on
                // IPAddress.Any. Platform service, agent service and viewer are then run in turn.
                ServerConfigurationEditor sce = new ServerConfigurationEditor();
                sce.SetServerInstanceName("");
                sce.SetServerAddress(new String[] { "*:" + Constants.DefaultPlatformPort });
                IPEndPoint ep = new IPEndPoint(IPAddress.Any, Constants.DefaultTunnelPort);
                sce.SetTunnelServerAddress(new IPEndPoint[] { ep });

                ServerConfiguration sc = new ServerConfiguration();

                // Both client settings point at localhost, with port and protocol taken from the
                // stored Secured flag so the two always agree; the agent's copy has SaveSettings
                // false, the viewer's true.
                ClientConfiguration cc = new ClientConfiguration(ProductModule.AgentService);
                cc.Load();
                cc.Host = "localhost";
                cc.Port = cc.Secured ? Constants.DefaultPlatformHttpsPort : Constants.DefaultPlatformPort;
                cc.SaveSettings = false;
                ClientProtocol protocol = cc.Secured ? ClientProtocol.Https : ClientProtocol.Http;
                cc.ClientProtocol = protocol;
                cc.Save();

                cc = new ClientConfiguration(ProductModule.Viewer);
                cc.Load();
                cc.Host = "localhost";
                cc.Port = cc.Secured ? Constants.DefaultPlatformHttpsPort : Constants.DefaultPlatformPort;
                cc.SaveSettings = true;
                protocol = cc.Secured ? ClientProtocol.Https : ClientProtocol.Http;
                cc.ClientProtocol = protocol;
                cc.Username = "admin";
                cc.Password = "password";
                cc.Save();

                RunPlatformService(isDebug);
                RunAgentService(isDebug);
                RunViewer();
            }
            else if (ContainsArg(args, "Sal"))
            {
                // This branch is also reached when Debug is present, since the branch above
                // excludes Sal. It forces the server to unsecured and runs only the platform
                // service and the viewer, without the agent.
                ServerConfigurationEditor sce = new ServerConfigurationEditor();
                sce.SetServerInstanceName("");
                sce.SetServerAddress(new String[] { "*:" + Constants.DefaultPlatformPort });
                IPEndPoint ep = new IPEndPoint(IPAddress.Any, Constants.DefaultTunnelPort);
                sce.SetTunnelServerAddress(new IPEndPoint[] { ep });
                sce.SetIsSecured(false);

                ClientConfiguration cc = new ClientConfiguration(ProductModule.Viewer);
                cc.Load();
                cc.Host = "localhost";
                cc.Port = cc.Secured ? Constants.DefaultPlatformHttpsPort : Constants.DefaultPlatformPort;
                cc.SaveSettings = true;
                ClientProtocol protocol = cc.Secured ? ClientProtocol.Https : ClientProtocol.Http;
                cc.ClientProtocol = protocol;
                cc.Username = "admin";
                cc.Password = "password";
                cc.Save();

                RunPlatformService(isDebug);
                RunViewer();
            }
        }

        /// <summary>
        /// Shows the connect form and, on OK, saves the chosen settings, stamps the viewer's
        /// current binary version and runs the viewer module. When the module returns the
        /// LoginRestart string, the method calls itself to show the form again, so each login
        /// restart adds a stack frame; cancelling the form ends the chain.
        /// </summary>
        private static void RunViewer()
        {
            ClientConfiguration cc = new ClientConfiguration(ProductModule.Viewer);
            AgentConnectForm form = new AgentConnectForm();
            form.Initialize(cc);
            form.ShowDialog();
            if (form.DialogResult == DialogResult.OK)
            {
                cc = form.GetSettings();
                cc.Save();
                cc.CurrentVersion = BinManager.GetCurrentVersion(ProductModule.Viewer);
                Object ms = SolviVel.RunApplication(ProductModule.Viewer, cc.CreateKeyValues());
                if (ms != null && ms is String)
                {
                    String smessage = (String)ms;
                    if (smessage.Equals(Constants.LoginRestart))
                        RunViewer();
                }
            }
        }

        /// <summary>
        /// Works like RunViewer, except that settings are saved only when SaveSettings is set in
        /// the form's result. The form always loads the AgentConfig settings, while module supplies
        /// the version lookup and the module to run.
        /// </summary>
        private static void RunAgentConfig(ProductModule module, String registryAppPath)
        {
            ClientConfiguration cc = new ClientConfiguration(ProductModule.AgentConfig);
            AgentConnectForm form = new AgentConnectForm();
            form.Initialize(cc);
            form.ShowDialog();
            if (form.DialogResult == DialogResult.OK)
            {
                cc = form.GetSettings();
                if (cc.SaveSettings)
                    cc.Save();

                cc.CurrentVersion = BinManager.GetCurrentVersion(module);
                Object ms = SolviVel.RunApplication(module, cc.CreateKeyValues());
                if (ms != null && ms is String)
                {
                    String smessage = (String)ms;
                    if (smessage.Equals(Constants.LoginRestart))
                        RunAgentConfig(module, registryAppPath);
                }
            }
        }

        /// <summary>
        /// Outside a service process, an interactive session or the Debug switch runs StartService
        /// directly on this thread and returns when it does. In every other case RegisterMain hands
        /// the thread to ServiceBase.Run, which blocks until the service stops.
        /// </summary>
        private static void RunPlatformService(bool isDebug)
        {
            PlatformLaunchService pls = new PlatformLaunchService(Constants.PlatformServiceName);
            if (WindowLaunchService.IsServiceProcess() == false)
            {                
                if (System.Environment.UserInteractive || isDebug == true)
                {
                    pls.StartService();
                    return;
                }
            }
            pls.RegisterMain();
        }

        /// <summary>
        /// Makes the same choice as RunPlatformService, for the agent service.
        /// </summary>
        private static void RunAgentService(bool isDebug)
        {
            AgentLaunchService als = new AgentLaunchService(Constants.AgentServiceName);
            if (WindowLaunchService.IsServiceProcess() == false)
            {
                if (System.Environment.UserInteractive || isDebug == true)
                {
                    als.StartService();
                    return;
                }
            }
            als.RegisterMain();
        }

        private static void RunPlatformConfig()
        {
            // Launches the platform configuration module with no connect form and null key values.
            SolviVel.RunApplication(ProductModule.PlatformConfig, null);
        }

        #endregion

        #region Util
        /// <summary>
        /// Matches a whole switch, ignoring case, with or without one leading slash. For /debug
        /// against Debug the compare length is max(6 - 1, 5) = 5, so debug equals Debug; for
        /// /DebugServer the length is 11 and the compare fails, so prefixes never match. A null
        /// array, a null switch and null or empty entries count as no match.
        /// </summary>
        public static bool ContainsArg(String[] args, string arg)
        {
            if (args == null || arg == null)
                return false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] != null && args[i].Length > 0)
                {
                    if (args[i][0] == '/' && (String.Compare(args[i], 1, arg, 0, Math.Max(args[i].Length - 1, arg.Length), true) == 0))
                    {
                        return true;
                    }
                    else if (String.Compare(args[i], arg, true) == 0)
                    {
                        return true;
                    }
                }

            }
            return false;

        }
        /// <summary>
        /// Returns the text after the first entry that starts with startsWithArg, ignoring case and
        /// one leading slash: /RestartServerService=Blue yields Blue. An entry equal to the prefix
        /// yields an empty string and still returns true; argParam is empty whenever the result is
        /// false.
        /// </summary>
        public static bool ContainsArgStartsWith(String[] args, string startsWithArg, out string argParam)
        {
            argParam = "";
            if (args == null || startsWithArg == null)
                return false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] != null && args[i].Length > 0)
                {
                    String arg = args[i];
                    if (arg[0] == '/')
                        arg = arg.Substring(1);
    
                    if (arg.StartsWith(startsWithArg, StringComparison.InvariantCultureIgnoreCase))
                    {
                        argParam = arg.Substring(startsWithArg.Length);
                        return true;
                    }
                }

            }
            return false;

        }
        #endregion
    }
}

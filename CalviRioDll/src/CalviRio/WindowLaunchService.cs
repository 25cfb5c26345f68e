/*
 * Hosts module launches as Windows services. WindowLaunchService runs StartService on a new thread
 * from OnStart. In OnStop it runs StopService on another thread and keeps asking the service
 * control manager for more time while it polls for up to a minute, then kills the process if
 * stopping has not finished. PlatformLaunchService waits for registry settings before running the
 * platform module and shares a volatile state with its stop path. AgentLaunchService loops,
 * updating and running the agent module, until a reset event is signalled.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;

namespace CalviRio
{
    public class WindowLaunchService : ServiceBase
    {
        public WindowLaunchService(String serviceName)
        {
            // CanStop must be true for the service control manager to deliver stop requests to
            // OnStop.
            CanStop = true;
            ServiceName = serviceName;
        }
        /// <summary>
        /// Blocks the calling thread inside ServiceBase.Run until the service stops.
        /// </summary>
        public void RegisterMain()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { this };
            ServiceBase.Run(ServicesToRun);
        }

        #region Methods
        /// <summary>
        /// Treats the process as a service when it runs as LocalSystem or when its token holds the
        /// well-known service SID; any other account counts as not a service.
        /// </summary>
        public static bool IsServiceProcess()
        {
            // Mono has no Windows identity for the process; there UserInteractive tells services apart.
            if (Type.GetType("Mono.Runtime") != null)
                return false;
            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            if (wi.User == new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null))
                return true;
            WindowsPrincipal windUser = new WindowsPrincipal(wi);
            return windUser.IsInRole(new SecurityIdentifier(WellKnownSidType.ServiceSid, null));
        }

        /// <summary>
        /// Hooks for subclasses; the base versions do nothing, so a plain WindowLaunchService
        /// starts and stops without doing any work.
        /// </summary>
        public virtual void StartService()
        {
        }

        public virtual void StopService()
        {
        }

        /// <summary>
        /// Mono's ServiceBase does not implement RequestAdditionalTime; there the request is dropped.
        /// </summary>
        private new void RequestAdditionalTime(int milliseconds)
        {
            try
            {
                base.RequestAdditionalTime(milliseconds);
            }
            catch (NotImplementedException)
            {
            }
        }

        #endregion

        #region ServiceBase Methods
        protected override void OnStart(string[] args)
        {
            // StartService may run for the life of the service, so it gets its own thread and
            // OnStart returns at once; the new thread is a foreground thread and keeps the process
            // alive.
            RequestAdditionalTime(5000);
            Thread thread = new Thread(new ThreadStart(StartService));
            thread.Start();

        }

        protected override void OnStop()
        {
            // StopService runs on its own thread so this method can keep the stop request alive:
            // every 100 ms it asks for 5 more seconds, for at most 60 seconds of waiting, which is
            // about 600 polls.
            RequestAdditionalTime(5000);

            // Wait a maximum of 1 min to stop
            DateTime start = DateTime.UtcNow; 
            TimeSpan max = new TimeSpan(0, 1, 0); 
            
            Thread thread = new Thread(new ThreadStart(StopService));
            thread.Start();

            while (thread.IsAlive == true && (DateTime.UtcNow - start) <= max)
            {
                RequestAdditionalTime(5000);
                Thread.Sleep(100);
            }

            // If StopService is still running after the minute, the process is killed from another
            // thread and OnStop returns without waiting for it.
            if (thread.IsAlive == true)
            {
                RequestAdditionalTime(5000);
                Thread thread1 = new Thread(new ThreadStart(TerminateProcess));
                thread1.Start();
            }
                
        }

        /// <summary>
        /// Brute force kill this process, must be done in a separate thread
        /// or OnStop() will hang and the service wont stop properly. 
        /// </summary>
        private void TerminateProcess()
        {
            // The one-second pause gives OnStop time to return before the kill.
            Thread.Sleep(1000);
            Process.GetCurrentProcess().Kill();
        }
        #endregion
    }

    #region PlatformLaunchService
    public class PlatformLaunchService : WindowLaunchService
    {
        /// <summary>
        /// Unknown covers the time spent loading settings; RunningStarted and RunningFinished are
        /// the only states in which StopService asks the module to stop.
        /// </summary>
        enum ServiceState
        {
            Unknown = 0,
            RunningStarted = 1,
            RunningFailed = 2,
            RunningFinished = 3,
            Stopped = 4,
        };

        /// <summary>
        /// Written by the thread running StartService and by the one running StopService, hence
        /// volatile.
        /// </summary>
        private volatile ServiceState State;

        public PlatformLaunchService(String serviceName)
            :base(serviceName)
        {
            // AutoLog lets ServiceBase write start and stop entries to the Application event log.
            AutoLog = true;
        }
        public override void StartService()
        {
            ServerConfiguration config = null; 
            State = ServiceState.Unknown;

            try
            {
                // True in a 64-bit process, or in a 32-bit process under WOW64, where the
                // environment reports AMD64 in PROCESSOR_ARCHITEW6432.
                if (IntPtr.Size == 8 || (IntPtr.Size == 4 && System.Environment.OSVersion.Platform == PlatformID.Win32NT && 
                                                    string.Compare(System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"), "AMD64") == 0))
                {
                    // 32 bit .net apps on 64 bit windows uses the 32 bit registry, we have services that are launching the correct process 
                    // but if the 64 bit registry is not properly configured it could be an issue. Initially the agent win is a 32 bit .net
                    // app that does the install. The platform service inparticular is vulnerable to launching with out the proper settings.
                    // 5 minute wait time 
                    for (int i = 0; State != ServiceState.Stopped && i < 1200; i++)
                    {
                        // Polls every 250 ms until a version is recorded, so 1200 polls make the
                        // 300 seconds; StopService setting Stopped ends the wait early.
                        config = new ServerConfiguration(null, null);
                        if (config != null && config.CurrentVersion != null && config.CurrentVersion.Length > 0)
                            break; 
                        WindowsUtility.OutputDebugString(String.Format("PlatformLaunchService: Waiting({0}) for 64bit registry to be populated.", i+1));
                        Thread.Sleep(250);
                    }
                    // With no version after the wait, the method returns with State still Unknown
                    // or Stopped, so a later StopService does not call StopApplication.
                    if (config == null || config.CurrentVersion == null || config.CurrentVersion.Length <= 0)
                        return; 
                }


                // Read again here because the 64-bit branch is skipped on other systems, where
                // this is the only read.
                config = new ServerConfiguration(null, null);
                // do not attempt to run if service is stopped while we were loading settings from the registry. 
                if (State != ServiceState.Stopped)
                {
                    // Set before RunApplication so that a stop arriving while the module runs
                    // knows to call StopApplication.
                    State = ServiceState.RunningStarted;
                    SolviVel.RunApplication(ProductModule.PlatformService, config.CreateKeyValues());
                }
                State = ServiceState.RunningFinished;
            }
            catch (Exception error)
            {
                // Failures go to the debug output and to the event log under the entry assembly's
                // file name, and the exception is not rethrown.
                State = ServiceState.RunningFailed;

                WindowsUtility.OutputDebugString(WindowsUtility.ToString(error)); 

                WindowsUtility.WriteToEventLog((new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location)).Name, WindowsUtility.ToString(error), EventLogEntryType.Error, 0);
            }
            
        }

        public override void StopService()
        {
            // The previous state is captured before Stopped is written, so the start thread sees
            // the stop while this method still knows whether the module was launched.
            ServiceState lcl_State = State;
            State = ServiceState.Stopped;
            // The module may still run after its Run call returned.
            if (lcl_State == ServiceState.RunningStarted || lcl_State == ServiceState.RunningFinished)
                SolviVel.StopApplication(ProductModule.PlatformService, null);
        }
    }
    #endregion

    #region AgentLaunchService
    public class AgentLaunchService : WindowLaunchService
    {
        /// <summary>
        /// Manual reset, so once StopService sets it, every later wait in the loop returns at once.
        /// </summary>
        private ManualResetEvent _stopEvent = new ManualResetEvent(false);

        public AgentLaunchService(String serviceName)
            : base(serviceName)
        {
        }
        public override void StartService()
        {
            // An agent service should be robust and should not stop unless something has gone wrong and it cannot continue
            // exceptions will cause the service to stop and would mean that this agent will no longer dependably generate 
            // packet files for ingestion. Communication errors with a platform should not stop the agent. If the platform 
            // has been re-installed the agent will just need to be restarted. 
            PtAssemblyCode atc = PtAssemblyCode.Success;
            // Cleared on entry so that a signal left over from an earlier stop does not end this
            // start immediately.
            _stopEvent.Reset();
            while (_stopEvent.WaitOne(0, false) == false)
            {
                // After a Restart result the process has already been respawned, so this instance
                // only idles in one-second waits until it is stopped.
                if (atc == PtAssemblyCode.Restart)
                {
                    _stopEvent.WaitOne(1000, false);
                    continue;   // A restart needs to happen to ensure that fileIO threads and FilterIO threads have been reset appropriately. 
                }
                try
                {
                    // Read fresh on each pass and never saved here, so a protocol switch made
                    // below lasts only for this pass.
                    ClientConfiguration cc = new ClientConfiguration(ProductModule.AgentService);
                    
                    // Tries each protocol at most once: an HTTPS BadConnection switches to HTTP on
                    // the default platform port and retries, and an HTTP BadConnection switches to
                    // HTTPS on the default HTTPS port. Starting from HTTPS, two failures end the
                    // loop with BadConnection, and the pass falls through to the wait below.
                    for (int i = 0; i < 2; i++)
                    {
                        atc = SolviVel.UpdateAssembly(cc.Host, cc.Port.ToString(), cc.ClientProtocol == ClientProtocol.Https, ProductModule.AgentService, null, new DownloadProgress(OnDownloadProgress));
                        if (atc == PtAssemblyCode.BadConnection && cc.ClientProtocol == ClientProtocol.Https)
                        {
                            cc.ClientProtocol = ClientProtocol.Http;
                            cc.Port = Constants.DefaultPlatformPort;
                            continue;
                        }
                        else if (atc == PtAssemblyCode.BadConnection && cc.ClientProtocol == ClientProtocol.Http)
                        {
                            cc.ClientProtocol = ClientProtocol.Https;
                            cc.Port = Constants.DefaultPlatformHttpsPort;
                            continue;
                        }
                        break;
                    }
                    
                    // Only Success runs the module; any other result leaves atc as it is and tries
                    // again after the wait.
                    if (atc == PtAssemblyCode.Success)
                    {
                        cc.CurrentVersion = BinManager.GetCurrentVersion(ProductModule.AgentService);
                        SolviVel.RunApplication(ProductModule.AgentService, cc.CreateKeyValues());
                        break;  // agent service is an infinite loop so this should only be fallen out of if running in debug mode.
                    }
                    else if (atc == PtAssemblyCode.Restart)                
                    {
                        // Passes RestartAgentService and AgentService to ReSpawnProcess;
                        // afterwards the Restart result keeps this loop idle.
                        String[] restartArgs = new string[] { "RestartAgentService" };
                        String[] restartArgsRemoved = new string[] { "AgentService" };
                        WindowsUtility.ReSpawnProcess(restartArgs, restartArgsRemoved);
                    }
                }
                catch (Exception error)
                {
                    // Errors are logged and the loop carries on, so a failed pass is retried after
                    // the wait.
                    error.Data["Message"] = "Error starting AgentLaunchService.";
                    WindowsUtility.OutputDebugString(WindowsUtility.ToString(error));
                    WindowsUtility.WriteToEventLog((new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location)).Name, WindowsUtility.ToString(error), EventLogEntryType.Error, 0);
                }

                // Waits 10 seconds between passes with the Debug switch and 30 seconds otherwise;
                // a stop signal ends the wait early, and the loop condition then exits.
                _stopEvent.WaitOne((CalviRioShell.ContainsArg(Environment.GetCommandLineArgs(), "Debug") ? 10000 : 30000), false);
            }
        }
        /// <summary>
        /// Passed to UpdateAssembly as the DownloadProgress callback; it ignores its arguments and
        /// always returns false.
        /// </summary>
        public bool OnDownloadProgress(Uri uri, long _downloaded, long _size)
        {
            return false;
        }

        public override void StopService()
        {
            // The event is set first so the loop leaves at its next wait, then StopApplication is
            // called to end a module that is already running.
            _stopEvent.Set();
            SolviVel.StopApplication(ProductModule.AgentService, null);
        }
    }
    #endregion
}

// Stand-in for the product's client module PtPlatformClient.dll (Studio, agent configuration,
// platform configuration and login), which is not in this code. Each entry point rebuilds the
// configuration it is handed and says which module started with it.
using System;
using System.Collections;
using CalviRio;

namespace PtPlatformClient
{
    public static class PtProgram
    {
        public static void RunViewer(object[] parameters)
        {
            ClientConfiguration cc = ClientConfiguration.GetConfigurationFromObjectArray(parameters);
            Print("Studio", cc);
        }

        /// <summary>
        /// The real module registers the agent with its platform; this one keeps the settings it
        /// was handed.
        /// </summary>
        public static void RunAgentConfig(object[] parameters)
        {
            ClientConfiguration cc = ClientConfiguration.GetConfigurationFromObjectArray(parameters);
            Print("Agent configuration", cc);
            if (cc != null)
            {
                cc.Save();
            }
        }

        /// <summary>
        /// CalviRioShell passes no table, so the platform's own configuration is read.
        /// </summary>
        public static void RunPlatformConfig(object[] parameters)
        {
            ServerConfiguration sc = (parameters != null && parameters.Length > 0 && parameters[0] is Hashtable)
                ? ServerConfiguration.GetConfigurationFromObjectArray(parameters)
                : new ServerConfiguration();
            Console.WriteLine("PtPlatformClient: Platform configuration started, server port {0}, version {1}, AppSettings {2}",
                sc.GetServerPort(), sc.CurrentVersion, sc.AppSettings);
        }

        /// <summary>
        /// Answers SolviVel.Login: any non-empty user and password log in with a new session key;
        /// otherwise null (the caller keeps its settings).
        /// </summary>
        public static object RunLogin(object[] parameters)
        {
            ClientConfiguration cc = ClientConfiguration.GetConfigurationFromObjectArray(parameters);
            if (cc == null || String.IsNullOrEmpty(cc.Username) || String.IsNullOrEmpty(cc.Password))
            {
                return null;
            }
            cc.SessionKey = Guid.NewGuid().ToString("N");
            Console.WriteLine("PtPlatformClient: {0} logged in to {1}", cc.Username, cc.PlatformName);
            return new object[] { cc.CreateKeyValues() };
        }

        private static void Print(string _module, ClientConfiguration _cc)
        {
            if (_cc == null)
            {
                Console.WriteLine("PtPlatformClient: {0} started without a configuration", _module);
                return;
            }
            Console.WriteLine("PtPlatformClient: {0} started, host {1}, port {2}, user {3}, version {4}",
                _module, _cc.Host, _cc.Port, _cc.Username, _cc.CurrentVersion);
        }
    }
}

// Stand-in for the product's agent module PtCoreAgent.dll, which is not in this code. It only
// says which platform it was started for, and that it stopped.
using System;
using CalviRio;

namespace PtCoreAgent
{
    public static class PtProgram
    {
        public static void RunAgentService(object[] parameters)
        {
            ClientConfiguration cc = ClientConfiguration.GetConfigurationFromObjectArray(parameters);
            if (cc == null)
            {
                Console.WriteLine("PtCoreAgent: started without a configuration");
                return;
            }
            Console.WriteLine("PtCoreAgent: started for platform {0}, version {1}", cc.PlatformName, cc.CurrentVersion);
        }

        public static void StopAgentService(object[] parameters)
        {
            Console.WriteLine("PtCoreAgent: stopped");
        }
    }
}

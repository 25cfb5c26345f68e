/*
 * Holds the fixed product names, service names, login status strings and registry locations that
 * the rest of the program reads. The registry roots are full paths that start with a hive name, so
 * they can be passed straight to path-based registry calls such as those in Settings, which pair a
 * root with one of the value names below. Every member is a static readonly string, and the class
 * is never meant to be instantiated.
 */
using Microsoft.Win32;
using PtUtility;

namespace PtCore
{
   public sealed class Constants
   {
      #region Constants 

      public static readonly string FullProductName = "IxnoTra Perspective";
      public static readonly string ViewerName = "Studio";
      public static readonly string PlatformName = "Server";

      public static readonly string HelpFile = "IxnoTraPerspective.chm";
      public static readonly string PerspectiveProductGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68876D}";
      public static readonly string PatchUpdateUrl = @"http://patcher.example/patches";
      public static readonly string ToolSuiteGuid = "{74B4F7ED-8579-44FC-9E11-3904897F75E4}";

      // LocalMachine root paths used by both the pt viewer and the pt platform
      public static readonly string RegistryRootCompany = @"HKEY_LOCAL_MACHINE\SOFTWARE\IxnoTra Networks";
      /// <summary>
      /// Built from the company root at type initialisation, giving
      /// "HKEY_LOCAL_MACHINE\SOFTWARE\IxnoTra Networks\Perspective Server"; the agent and
      /// machine-wide studio roots follow the same pattern.
      /// </summary>
      public static readonly string RegistryRootPlatform = RegistryRootCompany + @"\Perspective Server";
      public static readonly string RegistryRootAgent = RegistryRootCompany + @"\Perspective Agent";
      public static readonly string RegistryRootLocalMachineViewer = RegistryRootCompany + @"\Perspective Studio";
      /// <summary>
      /// Spelled out in full instead of built from RegistryRootCompany, because it lives under the
      /// current-user hive rather than the machine hive.
      /// </summary>
      public static readonly string RegistryRootUserViewer = @"HKEY_CURRENT_USER\SOFTWARE\IxnoTra Networks\Perspective Studio";

      // common keys for the local machine registry paths above
      public static readonly string RegKeyUserName = "Username";
      /// <summary>
      /// Settings writes the encrypted form of the password under this value name, never the plain
      /// text.
      /// </summary>
      public static readonly string RegKeyPassword = "Password";
      public static readonly string RegKeyHost = "Host";
      public static readonly string RegKeyPort = "Port";
      public static readonly string RegKeySaveSettings = "SaveSettings";
      public static readonly string RegKeySecured = "Secured";
      /// <summary>
      /// Settings only carries this one in its key/value table; its registry load and save skip it.
      /// </summary>
      public static readonly string RegKeyCurrentVersion = "CurrentVersion";
      public static readonly string RegKeyDataPath = "DataPath";
      public static readonly string RegKeyProxySettings = "ProxySettings";


      public static readonly string DefaultDBPath = "PerspectiveDB";

      public static readonly string AgentServiceName = "IxnoTraPerspectiveAgent";
      public static readonly string PlatformServiceName = "IxnoTraPerspectiveServer";

      /// <summary>
      /// Status strings for the login flow, compared as exact strings, so any change must be
      /// matched wherever they are read or sent.
      /// </summary>
      public static readonly string LoginInvalid = "Invalid";
      public static readonly string LoginSuccess = "Success";
      public static readonly string LoginRestart = "RestartLogin";
      public static readonly string ProcessRestart = "ProcessRestart";

      // key only used to encrypt the sensitive agent info (no need to mess with product key since only used internally
      public static readonly string PKey = "ENCRYPTION_KEY_PLACEHOLDER";         
      #endregion
   }
}

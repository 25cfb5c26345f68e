using System.Net;
using System.Configuration;
using System.Net.Configuration;

namespace NordaTor.Internal
{
	// Reads and writes the proxy settings in the app .exe.config
	public class ProxySettingsV2Ods
	{
		// Return the proxy settings for the app .exe.config
		public static ProxySettingsV2 Get ()
		{
			// If there is no system.net group or the default proxy is disabled, every setting
			// stays empty and DisableDefaultProxy is true.
			ProxySettingsV2 proxySettingsV2 = new ProxySettingsV2();

			// First of all, using the App .config file to determine it's filename.
			Configuration configuration = ConfigurationManager.OpenExeConfiguration (ConfigurationUserLevel.None);

			NetSectionGroup webSectionGroup = configuration.GetSectionGroup ("system.net") as NetSectionGroup;
			if (webSectionGroup != null)
			{
				// By default, if DefaultProxy is not found, we will use IE settings
				if (webSectionGroup.DefaultProxy != null && webSectionGroup.DefaultProxy.Enabled == true)
				{
					proxySettingsV2.AutoDetectSettings = webSectionGroup.DefaultProxy.Proxy.AutoDetect == ProxyElement.AutoDetectValues.True;
					proxySettingsV2.ScriptLocation = webSectionGroup.DefaultProxy.Proxy.ScriptLocation;
					proxySettingsV2.UseSystemDefault = webSectionGroup.DefaultProxy.Proxy.UseSystemDefault == ProxyElement.UseSystemDefaultValues.True;

					// If a proxy was specified, configure it
					if (webSectionGroup.DefaultProxy.Proxy.ProxyAddress != null)
					{
						// Only the address and bypass-on-local flag come from config; no
						// credentials or bypass list are read.
						proxySettingsV2.WebProxy = new WebProxy();
						proxySettingsV2.WebProxy.Address = webSectionGroup.DefaultProxy.Proxy.ProxyAddress;
						proxySettingsV2.WebProxy.BypassProxyOnLocal = (webSectionGroup.DefaultProxy.Proxy.BypassOnLocal == ProxyElement.BypassOnLocalValues.True);
					}
				}
			}

			return proxySettingsV2;
		}

		// Write the proxy settings for this app's .exe.config
		public static void Set (ProxySettingsV2 proxySettingsV2)
		{
			// First of all, using the App .config file to determine it's filename.
			Configuration configuration = ConfigurationManager.OpenExeConfiguration (ConfigurationUserLevel.None);

			NetSectionGroup webSectionGroup = configuration.GetSectionGroup ("system.net") as NetSectionGroup;

			// System.net section doesn't exist - create one
			if (webSectionGroup == null)
			{
				// The group is fetched again after Add so the instance used is the one attached to
				// this configuration.
				configuration.SectionGroups.Add ("system.net", new NetSectionGroup ());
				webSectionGroup = configuration.GetSectionGroup ("system.net") as NetSectionGroup;
			}

			// Blank the proxy section
			if (proxySettingsV2.DisableDefaultProxy == true)
			{
				// Disable default proxy
				webSectionGroup.DefaultProxy.Enabled = false;

				// Erase all leftover settings
				webSectionGroup.DefaultProxy.Proxy.AutoDetect = ProxyElement.AutoDetectValues.Unspecified;
				webSectionGroup.DefaultProxy.Proxy.ScriptLocation = null;
				webSectionGroup.DefaultProxy.Proxy.UseSystemDefault = ProxyElement.UseSystemDefaultValues.Unspecified;
				webSectionGroup.DefaultProxy.Proxy.ProxyAddress = null;
				webSectionGroup.DefaultProxy.Proxy.BypassOnLocal = ProxyElement.BypassOnLocalValues.Unspecified;
			}
			else
			{
				// Use default proxy
				webSectionGroup.DefaultProxy.Enabled = true;

				// Write the new settings
				webSectionGroup.DefaultProxy.Proxy.AutoDetect = proxySettingsV2.AutoDetectSettings ? ProxyElement.AutoDetectValues.True: ProxyElement.AutoDetectValues.False;
				webSectionGroup.DefaultProxy.Proxy.ScriptLocation = proxySettingsV2.ScriptLocation;
				webSectionGroup.DefaultProxy.Proxy.UseSystemDefault = proxySettingsV2.UseSystemDefault ? ProxyElement.UseSystemDefaultValues.True : ProxyElement.UseSystemDefaultValues.False;

				// If a specific proxy was configured, use it...
				if (proxySettingsV2.WebProxy != null)
				{
					webSectionGroup.DefaultProxy.Proxy.ProxyAddress = proxySettingsV2.WebProxy.Address;
					webSectionGroup.DefaultProxy.Proxy.BypassOnLocal = proxySettingsV2.WebProxy.BypassProxyOnLocal ? ProxyElement.BypassOnLocalValues.True : ProxyElement.BypassOnLocalValues.False;
				}
				else	// No specific proxy - erase the old one from the settings  
				{
					webSectionGroup.DefaultProxy.Proxy.ProxyAddress = null;
					webSectionGroup.DefaultProxy.Proxy.BypassOnLocal = ProxyElement.BypassOnLocalValues.Unspecified;
				}
			}

			// Save this per-app config
			configuration.Save (ConfigurationSaveMode.Minimal);

			// Tell .NET to re-validate it's information from disk with our new value
			ConfigurationManager.RefreshSection ("system.net");
		}
	}
}

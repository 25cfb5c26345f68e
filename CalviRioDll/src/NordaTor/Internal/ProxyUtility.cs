using System.Net;
using System.Xml.Serialization;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Security;
using System.Windows.Forms;

namespace NordaTor.Internal
{
    /// <summary>
    /// Checks whether the test URL can be fetched with the configured proxy settings.
    /// </summary>
    public class ProxyUtility
	{
		/// <summary>
		/// Test the ability to get a web response from the test server using the current proxy config - this method uses the .NET HttpWebRequest
		/// & WebResponse classes and will observe the global IE proxy settings+per app .exe.config sections and will
		/// reflect whatever settings <see cref="ProxySettingsV2Ods.Get"/> would return.
		/// </summary>
		/// <returns>Result is one of the <see cref="ProxyTestResult"/> enum. See <see cref="ProxyTestResult.ProxyConnectSuccess"/> for Caveats.
		/// </returns>
		public static ProxyTestResult TestWebProxyCurrentSettings()
		{
			ProxySettingsV2 proxySettings = ProxySettingsV2Ods.Get();

			if (proxySettings == null)
				return ProxyTestResult.Unknown;

			ProxyTestResult testResult = ProxyTestResult.Unknown;

			// Allows two attempts. A failure on the last attempt leaves the result from the
			// previous attempt in place, and any exception other than WebException escapes.
			int x = 2;
			while (x > 0)
			{
				try
				{
					string url = "http://www.vendor.example/proxy-test.txt";

					HttpWebRequest request = (HttpWebRequest)WebRequest.Create (url);

					request.Method = "GET";
					request.Timeout = 25000; // milliseconds
					// Redirects are not followed, so any response reached through the proxy counts
					// as a success.
					request.AllowAutoRedirect = false;

					// Without a specific proxy, the request keeps the default proxy from the
					// config file and system settings.
					if (proxySettings.UseSpecificWebProxy)
						request.Proxy = proxySettings.WebProxy;

					WebResponse response = request.GetResponse();
					Stream s = response.GetResponseStream ();
					
					s.Close ();
					response.Close ();

					testResult = ProxyTestResult.ProxyConnectSuccess; // this indicates a succesful round trip through web server, with possible redirect

					x = 0;
				}
				catch (WebException e)
				{
					if (e.Response != null)
						e.Response.Close ();
					--x;
					if (x > 0)
					{
						if (e.Status == WebExceptionStatus.ProxyNameResolutionFailure)
							testResult = ProxyTestResult.ProxyNameResolutionFailure;
						else
							testResult = ProxyTestResult.ProxyUnableToConnect; 
					}
				}
			}
			return testResult;
		}
    }
}

using System.Xml.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

namespace NordaTor.Internal
{
    public class ProxyUIUtility
	{
		/// <summary>
		/// Show ProxyDialog using owner as the parent window (this can be null).
		/// </summary>
		/// <param name="owner">The parent window of the dialog, may be null</param>
		/// <returns>true if the ProxyDialog was dismissed with a DialogResult of DialogResult.OK, otherwise false</returns>
		public static bool ConfigureProxy(IWin32Window owner)
		{
			ProxySettingsV2 proxySettingsV2;
			return ConfigureProxy(owner, out proxySettingsV2);
		}

		/// <summary>
		/// Show ProxyDialog using owner as the parent window (this can be null), if the
		/// user presses the OK button in the dialog, the users selection is stored in the out parameter passed
		/// as proxySettings. Otherwise proxySettings is set to null.
		/// </summary>
		/// <param name="owner">The parent window of the dialog, may be null</param>
		/// <param name="proxySettings">Out parameter of type proxySettingsV2 - the settings chosen in the dialog when true is returned.
		/// </param>
		/// <returns>true if the ProxyDialog was dismissed with a DialogResult of DialogResult.OK, otherwise false</returns>
		public static bool ConfigureProxy(IWin32Window owner, out ProxySettingsV2 proxySettings)
		{
			bool returnSuccess = false;

			proxySettings = null;

			ProxyDialog proxyDialog = new ProxyDialog();

			// Initialize must be called before the dialog is shown.
			proxyDialog.Initialize();

			// Show ProxyDialog
			if (proxyDialog.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK)
			{
				proxySettings = proxyDialog.GetProxySettings();

				returnSuccess = true;
			}
			proxyDialog.Dispose();

			return returnSuccess;
		}
    }
}

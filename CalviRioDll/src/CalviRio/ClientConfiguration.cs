/*
 * Holds a client's connection settings (user name, password, host, port, secure flag, save flag,
 * site number and site id) and moves them between memory and a settings store. The store is named
 * by the AppSettings string, which comes from the constructor argument, else a command-line
 * argument, else a per-module default. Each read or write goes to registry-value helpers or
 * XML-file helpers, depending on WindowsUtility.IsRegistryPath. The constructor loads the values
 * at once, except for a Viewer in a non-interactive process. Save writes them back, encrypting the
 * password with the key Load decrypts with. CreateKeyValues and GetConfigurationFromObjectArray
 * turn an instance into a case-insensitive Hashtable and rebuild one from it.
 */
using System;
using System.Xml;
using System.Collections;
using System.Windows.Forms;
using System.ServiceProcess;

using Path = System.IO.Path;
using Encoding = System.Text.Encoding;

namespace CalviRio
{
    [Serializable]
    public sealed partial class ClientConfiguration
    {
        /// <summary>
        /// Location of the settings store, fixed in the constructor; when null or empty, Load and
        /// Save return without touching anything.
        /// </summary>
        public readonly string AppSettings;
        /// <summary>
        /// Chooses which command-line argument and which default location the constructor falls
        /// back to.
        /// </summary>
        public readonly ProductModule ProductModule;
        /// <summary>
        /// Load derives this from Secured; Save stores Secured as true when either Secured is set
        /// or this is Https.
        /// </summary>
        public ClientProtocol ClientProtocol;
        public bool Secured;
        public bool SaveSettings;
        /// <summary>
        /// Parsed from the number before the ';' in the stored site id value, which Save writes
        /// back as "number;id".
        /// </summary>
        public int SiteNo;

        public string CurrentVersion = "";
        public string Username = "";
        public string Password = "";
        public string SessionKey = "";
        public string Host = "";
        /// <summary>
        /// Load overwrites this only when the stored text parses as a ushort, so a missing or bad
        /// value keeps the current port.
        /// </summary>
        public ushort Port = Constants.DefaultPlatformPort;
        public string SiteId = "";

        public ClientConfiguration()
            : this(ProductModule.AgentService, null)
        {
        }

        public ClientConfiguration(ProductModule productModule)
            : this(productModule, null)
        {
        }

        /// <summary>
        /// Resolves the location in order: explicit argument, command-line argument, module
        /// default. For example, a Viewer with no argument and no matching command-line switch gets
        /// Constants.RegistryRootUserViewer. The result is then passed through GetRootedPath.
        /// </summary>
        public ClientConfiguration(ProductModule productModule, string appSettings)
        {
            ProductModule = productModule;

            AppSettings = appSettings;

            if (AppSettings == null)
                AppSettings = GetAppSettings(productModule);

            if (AppSettings == null)
                AppSettings = GetDefaultAppSettings(productModule);

            AppSettings = ServerConfiguration.GetRootedPath(AppSettings);

            if (AppSettings != null && AppSettings.Length > 0)
            {
                // Registry-style locations get SetupSecurity before Load reads from them.
                if (WindowsUtility.IsRegistryPath(AppSettings))
                    ServerConfigurationEditor.SetupSecurity(AppSettings);

                // A Viewer running non-interactively skips Load and keeps the field defaults;
                // every other module loads at once.
                if (productModule != ProductModule.Viewer || Environment.UserInteractive)
                    Load();
            }
        }

        /// <summary>
        /// Reads a value from a "Configuration" area using the enum member's name: for a registry
        /// location, the AppSettings\Configuration subkey; otherwise the child node "Configuration"
        /// under the XML root. Returns null when the XML cannot be loaded or the node is absent.
        /// </summary>
        public object GetConfigurationParameterValue(ServerConfiguration.ConfigurationParameter param)
        {
            string name;
            name = param.ToString();

            if (WindowsUtility.IsRegistryPath(AppSettings))
            {
                return WindowsUtility.GetRegistryValue(AppSettings + @"\Configuration", name, null);
            }
            else
            {
                XmlDocument xml = WindowsUtility.LoadXml(AppSettings);

                if (xml != null)
                {
                    XmlNode node = WindowsUtility.GetNode(xml.DocumentElement, "Configuration");

                    if (node != null)
                    {
                        return WindowsUtility.GetValue(node, name);
                    }
                }

                return null;
            }
        }

        public string PlatformName
        {
            // For example, Host "srv" and Port 8080 give "srv:8080".
            get { return Host + ":" + Port.ToString(); }
        }

        public ClientConfiguration Clone()
        {
            // A member-by-member copy, so the clone reads and writes the same AppSettings location
            // as the original.
            return (ClientConfiguration)this.MemberwiseClone();
        }

        /// <summary>
        /// Reads all seven keys before assigning anything. Username, Password and Host are replaced
        /// unconditionally, so they take whatever GetAppSettingsParameter returns, including null
        /// when an XML file cannot be loaded.
        /// </summary>
        public void Load()
        {
            if (AppSettings == null || AppSettings.Length == 0)
                return;

            string username = GetAppSettingsParameter(AppSettings, Constants.RegKeyUserName);

            string encrypted = GetAppSettingsParameter(AppSettings, Constants.RegKeyPassword);

            // A missing or empty stored password becomes "" without calling Decrypt.
            string password = (encrypted == null || encrypted.Length == 0) ? "" : PtUtility.CryptoFunc.Decrypt(encrypted, Constants.PKey);

            string host = GetAppSettingsParameter(AppSettings, Constants.RegKeyHost);

            string port = GetAppSettingsParameter(AppSettings, Constants.RegKeyPort);

            string secured = GetAppSettingsParameter(AppSettings, Constants.RegKeySecured);

            string saveSettings = GetAppSettingsParameter(AppSettings, Constants.RegKeySaveSettings);

            string siteId = GetAppSettingsParameter(AppSettings, Constants.RegKeySiteId);

            Username = username;
            Password = password;
            Host = host;

            ushort p;

            if (ushort.TryParse(port, out p))
                Port = p;

            bool s = false;

            // bool.TryParse accepts "True"/"False" in any case and leaves s false on failure, so
            // missing or unreadable text means not secured.
            bool.TryParse(secured, out s);

            Secured = s;

            // The protocol is recomputed from Secured on every load, replacing any value set
            // earlier.
            ClientProtocol = (s ? ClientProtocol.Https : ClientProtocol.Http);

            bool b;

            // Unlike Secured, SaveSettings keeps its current value when the stored text does not
            // parse.
            if (bool.TryParse(saveSettings, out b))
                SaveSettings = b;

            // Cases: "12;Main" gives SiteNo 12 and SiteId "Main"; "12" gives 12 and ""; "abc;x"
            // fails both parses, so SiteId is "abc;x" and SiteNo is 0. A null value leaves both
            // fields untouched.
            if (siteId != null)
            {
                siteId = siteId.Trim();
                int index = siteId.IndexOf(';');

                if (index >= 0 && int.TryParse(siteId.Substring(0, index).Trim(), out SiteNo))
                {
                    SiteId = siteId.Substring(index + 1).Trim();
                }
                else if (int.TryParse(siteId, out SiteNo))
                {
                    SiteId = "";
                }
                else
                {
                    SiteId = siteId;
                    SiteNo = 0;
                }
            }
        }

        /// <summary>
        /// Writes only the keys named in the array, matched case-insensitively after trimming; null
        /// or blank entries and unknown names are skipped. Returns false for a null array or when
        /// an exception is caught. Otherwise it returns true, without checking what each
        /// SetAppSettingsParameter call returned.
        /// </summary>
        public bool Save(string[] _variables)
        {
            if (_variables == null)
                return false;

            try
            {
                // Encrypted once before the loop, so it is reused for every matching entry.
                string encrypted = (Password == null || Password.Length == 0) ? "" : PtUtility.CryptoFunc.Encrypt(Password, Constants.PKey);

                string k;

                int i;

                for (i = 0; i < _variables.Length; i++)
                {
                    k = _variables[i];
                    if (k == null || (k = k.Trim()).Length == 0)
                        continue;

                    // The checks are independent ifs, so a name listed twice writes its key twice.
                    if (String.Compare(Constants.RegKeyUserName, k, true) == 0)
                        SetAppSettingsParameter(AppSettings, Constants.RegKeyUserName, Username);
                    if (String.Compare(Constants.RegKeyPassword, k, true) == 0)
                        SetAppSettingsParameter(AppSettings, Constants.RegKeyPassword, encrypted);
                    if (String.Compare(Constants.RegKeyHost, k, true) == 0)
                        SetAppSettingsParameter(AppSettings, Constants.RegKeyHost, Host);
                    if (String.Compare(Constants.RegKeyPort, k, true) == 0)
                        SetAppSettingsParameter(AppSettings, Constants.RegKeyPort, Port.ToString());
                    if (String.Compare(Constants.RegKeySecured, k, true) == 0)
                        SetAppSettingsParameter(AppSettings, Constants.RegKeySecured, (Secured || ClientProtocol == ClientProtocol.Https).ToString());
                    if (String.Compare(Constants.RegKeySaveSettings, k, true) == 0)
                        SetAppSettingsParameter(AppSettings, Constants.RegKeySaveSettings, SaveSettings.ToString());
                    // For example, SiteNo 12 and SiteId "Main" are stored as "12;Main", which Load
                    // splits back; an empty SiteId gives "12;", which Load reads as 12 and "".
                    if (String.Compare(Constants.RegKeySiteId, k, true) == 0)
                        SetAppSettingsParameter(AppSettings, Constants.RegKeySiteId, SiteNo.ToString() + ";" + SiteId);

                }

                return true;
            }
            catch (Exception error)
            {
                WindowsUtility.OutputDebugString(WindowsUtility.ToString(error));
            }

            return false;
        }

        /// <summary>
        /// Writes all seven keys. Exceptions are logged with OutputDebugString and swallowed, so
        /// the caller gets no sign of failure.
        /// </summary>
        public void Save()
        {
            if (AppSettings == null || AppSettings.Length == 0)
                return;

            try
            {
                string encrypted = (Password == null || Password.Length == 0) ? "" : PtUtility.CryptoFunc.Encrypt(Password, Constants.PKey);

                SetAppSettingsParameter(AppSettings, Constants.RegKeyUserName, Username);

                SetAppSettingsParameter(AppSettings, Constants.RegKeyPassword, encrypted);

                SetAppSettingsParameter(AppSettings, Constants.RegKeyHost, Host);

                SetAppSettingsParameter(AppSettings, Constants.RegKeyPort, Port.ToString());

                SetAppSettingsParameter(AppSettings, Constants.RegKeySecured, (Secured || ClientProtocol == ClientProtocol.Https).ToString());

                SetAppSettingsParameter(AppSettings, Constants.RegKeySaveSettings, SaveSettings.ToString());

                SetAppSettingsParameter(AppSettings, Constants.RegKeySiteId, SiteNo.ToString() + ";" + SiteId);

            }
            catch (Exception error)
            {
                error.Data["Message"] = "Error starting AgentLaunchService.";
                WindowsUtility.OutputDebugString(WindowsUtility.ToString(error));
            }
        }

#pragma warning disable 618

        /// <summary>
        /// Looks for a command-line argument starting with "&lt;root&gt;AppSettings="
        /// (case-insensitive). The first match wins, and its trimmed value is rooted. AgentService
        /// and AgentConfig share the agent root; any other module returns null without scanning.
        /// </summary>
        static public string GetAppSettings(ProductModule productModule)
        {
            string rootName;

            switch (productModule)
            {
                case ProductModule.AgentService:
                case ProductModule.AgentConfig:
                    rootName = Constants.AgentName;
                    break;

                case ProductModule.Viewer:
                    rootName = Constants.ViewerName;
                    break;

                default:
                    return null;
            }

            string[] args = System.Environment.GetCommandLineArgs();

            string appSettingsArg = rootName + "AppSettings=";

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith(appSettingsArg, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ServerConfiguration.GetRootedPath(args[i].Substring(appSettingsArg.Length).Trim());
                }
            }

            return null;
        }

        /// <summary>
        /// The fallback location when no argument names one; null for any module other than the
        /// three listed.
        /// </summary>
        static public string GetDefaultAppSettings(ProductModule productModule)
        {
            switch (productModule)
            {
                case ProductModule.AgentService:
                case ProductModule.AgentConfig:
                    return Constants.RegistryRootAgent;

                case ProductModule.Viewer:
                    return Constants.RegistryRootUserViewer;

                default:
                    return null;
            }
        }

        /// <summary>
        /// For a registry location a missing value comes back as "", since that is the default
        /// passed in. For XML the value is read under the document root, and the result is null
        /// when the file cannot be loaded.
        /// </summary>
        static public string GetAppSettingsParameter(string appSettings, string key)
        {
            if (WindowsUtility.IsRegistryPath(appSettings))
            {
                return WindowsUtility.GetRegistryValue(appSettings, key, "") as string;
            }
            else
            {
                XmlDocument xml = WindowsUtility.LoadXml(appSettings);

                if (xml != null)
                    return WindowsUtility.GetValue(xml.DocumentElement, key);
            }

            return null;
        }

        /// <summary>
        /// A null or empty value removes the entry instead of storing an empty one, so saving an
        /// empty Password deletes the stored password. Returns the helper's success flag.
        /// </summary>
        static public bool SetAppSettingsParameter(string appSettings, string key, string value)
        {
            if (WindowsUtility.IsRegistryPath(appSettings))
            {
                if (value == null || value.Length == 0)
                    return WindowsUtility.DeleteRegistryValue(appSettings, key);
                else
                    return WindowsUtility.SetRegistryValue(appSettings, key, value, Microsoft.Win32.RegistryValueKind.String);
            }
            else
            {
                if (value == null || value.Length == 0)
                    return WindowsUtility.RemoveXml(appSettings, key);
                else
                    return WindowsUtility.UpdateXmlValue(appSettings, key, value);
            }
        }

#pragma warning restore 618

        /// <summary>
        /// Keys compare case-insensitively. The password goes in as held in memory, not encrypted.
        /// ProductModule and ClientProtocol are keyed by their type names, which is what
        /// GetConfigurationFromObjectArray matches on. SiteNo and SiteId are separate entries here
        /// rather than the stored "number;id" form.
        /// </summary>
        public Hashtable CreateKeyValues()
        {
            return new Hashtable(StringComparer.InvariantCultureIgnoreCase)
            {
                { Constants.RegKeyAppSettings, AppSettings },
                { typeof(ProductModule).Name, ProductModule.ToString() },
                { Constants.RegKeyCurrentVersion, CurrentVersion },
                { Constants.RegKeySessionKey, SessionKey },
                { Constants.RegKeyUserName, Username },
                { Constants.RegKeyPassword, Password },
                { Constants.RegKeyHost, Host },
                { Constants.RegKeyPort, Port.ToString() },
                { Constants.RegKeySecured, Secured.ToString() },
                { Constants.RegKeySaveSettings, SaveSettings.ToString() },
                { ClientProtocol.GetType().Name, ClientProtocol.ToString() },
                { Constants.RegKeySiteNo, SiteNo.ToString() },
                { Constants.RegKeySiteId, SiteId },
            };
        }

        /// <summary>
        /// Returns null unless the first element is a Hashtable.
        /// </summary>
        static public ClientConfiguration GetConfigurationFromObjectArray(object[] parameters)
        {
            if (parameters != null && parameters.Length > 0 && parameters[0] is Hashtable)
            {
                Hashtable keyValues = (Hashtable)parameters[0];

                // This lookup ignores case only if the table was built with a case-insensitive
                // comparer, as CreateKeyValues does.
                string appSettings = (string) keyValues[Constants.RegKeyAppSettings];

                ProductModule productModule = ProductModule.Unknown;

                string typeName = typeof(ProductModule).Name;

                // Finds the ProductModule entry by a case-insensitive key scan, then matches its
                // value against the enum names, ignoring case; with no match the module stays
                // Unknown.
                foreach (DictionaryEntry pair in keyValues)
                {
                    if (String.Compare(typeName, pair.Key as string, true) == 0)
                    {
                        string[] enames = Enum.GetNames(typeof(ProductModule));

                        for (int i = 0; i < enames.Length; i++)
                        {
                            if (String.Compare(enames[i], pair.Value as string, true) == 0)
                            {
                                productModule = (ProductModule)Enum.Parse(typeof(ProductModule), enames[i]);
                            }

                            if (productModule != ProductModule.Unknown)
                                break;
                        }
                        break;
                    }
                }

                // The constructor loads from the store first, so values in the table then override
                // the loaded ones, and keys absent from the table keep their loaded values.
                ClientConfiguration cc = new ClientConfiguration(productModule, appSettings);

                foreach (DictionaryEntry pair in keyValues)
                {
                    // Entries whose key is not a string are skipped. Port, Secured, SaveSettings
                    // and SiteNo are set only when their text parses.
                    string key = pair.Key as string;
                    string strValue = pair.Value as string;

                    if (key == null || key.Length == 0)
                        continue;

                    if (String.Compare(key, Constants.RegKeyCurrentVersion, true) == 0)
                        cc.CurrentVersion = strValue;
                    else if (String.Compare(key, Constants.RegKeySessionKey, true) == 0)
                        cc.SessionKey = strValue;
                    else if (String.Compare(key, Constants.RegKeyUserName, true) == 0)
                        cc.Username = strValue;
                    else if (String.Compare(key, Constants.RegKeyPassword, true) == 0)
                        cc.Password = strValue;
                    else if (String.Compare(key, Constants.RegKeyHost, true) == 0)
                        cc.Host = strValue;
                    else if (String.Compare(key, Constants.RegKeyPort, true) == 0)
                    {
                        ushort p;

                        if (ushort.TryParse(strValue, out p))
                            cc.Port = p;
                    }
                    else if (String.Compare(key, Constants.RegKeySecured, true) == 0)
                    {
                        bool b;

                        if (bool.TryParse(strValue, out b))
                            cc.Secured = b;
                    }
                    else if (String.Compare(key, Constants.RegKeySaveSettings, true) == 0)
                    {
                        bool b;

                        if (bool.TryParse(strValue, out b))
                            cc.SaveSettings = b;
                    }
                    else if (String.Compare(key, typeof(ClientProtocol).Name, true) == 0)
                    {
                        // Secured and ClientProtocol are set independently here, with no
                        // derivation between them as Load does, and Enum.Parse with two arguments
                        // matches the value's case exactly.
                        cc.ClientProtocol = (ClientProtocol) Enum.Parse(typeof(ClientProtocol), strValue);
                    }
                    else if (String.Compare(key, Constants.RegKeySiteNo, true) == 0)
                    {
                        int siteNo;

                        if (int.TryParse(strValue, out siteNo))
                            cc.SiteNo = siteNo;
                    }
                    else if (String.Compare(key, Constants.RegKeySiteId, true) == 0)
                    {
                        cc.SiteId = strValue;
                    }
                }

                return cc;
            }
            return null;
        }
    }
}

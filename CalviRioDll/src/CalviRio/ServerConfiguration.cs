/*
 * Reads a server's settings from a location that is either a registry path or an XML file, chosen
 * from an explicit argument, an "AppSettings=" command-line argument, or the default registry
 * root, in that order. The constructor reads each value once through ServerConfigurationEditor
 * into cached fields, and the getters return those cached values. Each setter writes through an
 * editor first and updates its cached field only when that write reports success. Save copies the
 * cached values to another location. CreateKeyValues and GetConfigurationFromObjectArray pass the
 * location and version along as a Hashtable so another instance can be rebuilt from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Net;

namespace CalviRio
{
    [Serializable]
    public sealed class ServerConfiguration
    {
        public enum DbProvider
        {
            MSSqlCe,
            MSSqlServer,
        }

        public enum EncryptionMode
        {
            None,
            Payload,
            HTTPS,
            SSL,
        }

        public enum ConfigurationParameter : uint
        {
            SimultaneousAgentPatchLimit = 1,
        }

        /// <summary>
        /// Set once by the static constructor to the last path segment of the default registry
        /// root.
        /// </summary>
        public static readonly string ProductName;

        /// <summary>
        /// Either a registry path, kept as given, or a rooted file path produced by GetRootedPath;
        /// never null or empty once construction succeeds.
        /// </summary>
        public readonly string AppSettings;

        string _license;
        DbProvider _dbProvider;
        string _dbStore;
        /// <summary>
        /// May be null when nothing is configured; TunnelServerAddress and GetTunnelServerPort both
        /// handle that case.
        /// </summary>
        IPEndPoint[] _tunnelServerAddress;
        EncryptionMode _tunnelEncryptionMode;
        EncryptionMode _agentEncryptionMode;
        ushort _serverHttpsPort;
        
        public readonly string ServerInstanceName;
        public readonly string CurrentVersion;

        public readonly string[] ServerAddress;
        public readonly bool IsSecured;

        static ServerConfiguration()
        {
            ProductName = Path.GetFileName(GetDefaultAppSettings());
        }

        public ServerConfiguration() : this(null, null) { }

        public ServerConfiguration(string appSettings) : this(appSettings, null) { }

        /// <summary>
        /// Null arguments fall back in order: command-line "AppSettings=", then the default
        /// registry root. An explicit path containing invalid path characters is not replaced by a
        /// fallback; GetRootedPath turns it into null and the check below throws.
        /// </summary>
        public ServerConfiguration(string appSettings, string version)
        {
            AppSettings = appSettings;
            if (AppSettings == null)
            {
                AppSettings = GetAppSettings();
            }
            if (AppSettings == null)
            {
                AppSettings = GetDefaultAppSettings();
            }
            AppSettings = GetRootedPath(AppSettings);
            if (AppSettings == null || AppSettings.Length == 0)
            {
                throw new ArgumentException();
            }
            // Cached so GetConfigurationParameterValue can pick between registry and XML lookup
            // without testing the path again.
            IsAppSettingsInRegistry = WindowsUtility.IsRegistryPath(AppSettings);
            if (IsAppSettingsInRegistry)
            {
                // ensure registry security
                ServerConfigurationEditor.SetupSecurity(AppSettings);
            }
            ServerConfigurationEditor e = new ServerConfigurationEditor(AppSettings);
            _license = e.GetLicense();
            _dbProvider = e.GetDbProvider();
            _dbStore = e.GetDataStore();
            ServerInstanceName = e.GetServerInstanceName();
            // Normalised to empty so GetProductSetupId can read Length without a null check.
            if (ServerInstanceName == null)
            {
                ServerInstanceName = "";
            }
            // A non-empty explicit version wins; null or "" falls back to the version stored at
            // the location.
            CurrentVersion = (version != null && version.Length > 0) ? version : e.GetDislayVersion();
            ServerAddress = e.GetServerAddress();
            IsSecured = e.GetIsSecured();
            _serverHttpsPort = e.GetServerHttpsPort();
            _tunnelServerAddress = e.GetTunnelServerAddress();
            _tunnelEncryptionMode = e.GetTunnelEncryptionMode();
            _agentEncryptionMode = e.GetAgentEncryptionMode();
        }

        /// <summary>
        /// Holds exactly the two values GetConfigurationFromObjectArray reads back. Keys are
        /// compared case-insensitively.
        /// </summary>
        public Hashtable CreateKeyValues()
        {
            return new Hashtable(StringComparer.InvariantCultureIgnoreCase)
            {
                { Constants.RegKeyAppSettings, AppSettings },
                { Constants.RegKeyCurrentVersion, CurrentVersion }
            };
        }

        /// <summary>
        /// If the first element is a Hashtable missing either key, the cast gives null and that
        /// constructor argument falls back as usual. A null array, an empty array or a
        /// non-Hashtable first element leads to the parameterless constructor.
        /// </summary>
        public static ServerConfiguration GetConfigurationFromObjectArray(object[] parameters)
        {
            if (parameters != null && parameters.Length > 0 && parameters[0] is Hashtable)
            {
                Hashtable env = (Hashtable)parameters[0];
                return new ServerConfiguration((string)env[Constants.RegKeyAppSettings], (string)env[Constants.RegKeyCurrentVersion]);
            }
            return new ServerConfiguration();
        }

        /// <summary>
        /// The cached license changes only when the editor reports a successful write; a failed
        /// write is dropped without any signal to the caller.
        /// </summary>
        public string License { get { return _license; } set { if (new ServerConfigurationEditor(AppSettings).SetLicense(value)) { _license = value; } } }
        public DbProvider DatabaseProvider { get { return _dbProvider; } }
        public string DataStore { get { return _dbStore; } }

        public ushort ServerHttpsPort { get { return _serverHttpsPort; } }

        /// <summary>
        /// Returns a shallow copy, so callers cannot swap entries in the cached array, though the
        /// IPEndPoint objects themselves are shared.
        /// </summary>
        public IPEndPoint[] TunnelServerAddress { get { return (_tunnelServerAddress == null ? new IPEndPoint[0] : (IPEndPoint[])_tunnelServerAddress.Clone()); } }
        public EncryptionMode TunnelEncryptionMode { get { return _tunnelEncryptionMode; } }
        public EncryptionMode AgentEncryptionMode { get { return _agentEncryptionMode; } }

        /// <summary>
        /// A port is the text after the last ':'. An entry with no colon, a leading colon or an
        /// unparsable suffix counts as DefaultPlatformPort. Example: {"a:8080", "b:8080"} gives
        /// 8080, while {"a:8080", "b"} gives 0 unless DefaultPlatformPort is 8080. A null or empty
        /// list gives 0.
        /// </summary>
        public ushort GetServerPort()
        {
            // only agree if all platform address has the same non-zero port
            ushort port = 0;
            if (ServerAddress != null)
            {
                for (int i = 0; i < ServerAddress.Length; i++)
                {
                    if (ServerAddress[i] != null)
                    {
                        ushort curport;
                        int pos = ServerAddress[i].LastIndexOf(':');
                        if (pos <= 0 || !ushort.TryParse(ServerAddress[i].Substring(pos + 1), out curport))
                        {
                            curport = Constants.DefaultPlatformPort;
                        }
                        if (i == 0)
                        {
                            port = curport;
                        }
                        else if (port != curport)
                        {
                            // not agree
                            return 0;
                        }
                    }
                }
            }
            return port;
        }

        /// <summary>
        /// Zero means HTTPS is not configured, so there are no addresses.
        /// </summary>
        public string[] GetServerHttpsAddress()
        {
            if (_serverHttpsPort == 0)
            {
                return new string[0];
            }
            string[] _addrs = ServerAddress;
            List<string> _https = new List<string>();
            for (int i = 0; i < _addrs.Length; i++)
            {
                if (_addrs[i] != null)
                {
                    ushort port;
                    int pos = _addrs[i].LastIndexOf(':');
                    // Only entries with an explicit non-zero port are kept; entries without one
                    // are dropped rather than defaulted.
                    if (pos > 0 && ushort.TryParse(_addrs[i].Substring(pos + 1), out port) && port != 0)
                    {
                        // Keeps the host part and the colon, then appends the HTTPS port. For
                        // example "host:8080" with HTTPS port 8443 becomes "host:8443".
                        string https = _addrs[i].Substring(0, pos + 1); // include ':'
                        _https.Add(https + _serverHttpsPort);
                    }
                }
            }
            return _https.ToArray();
        }

        public string GetProductSetupId()
        {
            // Adds the instance name as a suffix so each named instance gets its own id.
            if (ServerInstanceName.Length > 0)
            {
                return Constants.PerspectiveProductGuid + ":" + ServerInstanceName;
            }
            else
            {
                return Constants.PerspectiveProductGuid;
            }
        }

        public ushort GetTunnelServerPort()
        {
            // Uses only the first endpoint. The cast is needed because IPEndPoint.Port is an int.
            return (ushort)(_tunnelServerAddress != null && _tunnelServerAddress.Length > 0 ? _tunnelServerAddress[0].Port : 0);
        }

        /// <summary>
        /// Returns null when the value, the "Configuration" section or the XML file is absent. The
        /// value name is the enum member's name.
        /// </summary>
        public object GetConfigurationParameterValue(ConfigurationParameter param)
        {
            string key = param.ToString();
            if (IsAppSettingsInRegistry)
            {
                // In the registry, the values live in a "Configuration" subkey under the settings
                // path.
                return WindowsUtility.GetRegistryValue(AppSettings + "\\Configuration", key, null);
            }
            XmlDocument xml = WindowsUtility.LoadXml(AppSettings);
            if (xml != null)
            {
                // In XML, the values live in a "Configuration" child of the document element.
                XmlNode node = WindowsUtility.GetNode(xml.DocumentElement, "Configuration");
                if (node != null)
                {
                    return WindowsUtility.GetValue(node, key);
                }
            }
            return null;
        }

        /// <summary>
        /// Registry paths are returned before the invalid-character test, so registry syntax never
        /// reaches the file-path checks. A relative file name is joined to the entry assembly's
        /// directory; for example "conf.xml" becomes that directory plus separator plus "conf.xml".
        /// </summary>
        internal static string GetRootedPath(string _path)
        {
            if (_path == null || _path.Length == 0)
            {
                return null;
            }
            if (WindowsUtility.IsRegistryPath(_path))
            {
                return _path;
            }
            if (_path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return null;
            }
            if (Path.IsPathRooted(_path))
            {
                return _path;
            }
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar + _path;
        }

        /// <summary>
        /// Compares the two arrays as sets, ignoring order and duplicates, with null and empty
        /// counted as equal. Array.IndexOf uses Equals, and IPEndPoint compares address and port.
        /// For example {A, A, B} and {B, A} count as the same.
        /// </summary>
        internal static bool IsSame(IPEndPoint[] _l, IPEndPoint[] _r)
        {
            if (_l == null || _l.Length == 0)
            {
                return (_r == null || _r.Length == 0);
            }
            if (_r == null || _r.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < _l.Length; i++)
            {
                if (Array.IndexOf(_r, _l[i]) < 0)
                {
                    return false;
                }
            }
            for (int i = 0; i < _r.Length; i++)
            {
                if (Array.IndexOf(_l, _r[i]) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Scans every argument, including the program path, and uses the first "AppSettings="
        /// match. The prefix is matched case-insensitively and the value is trimmed and rooted.
        /// </summary>
        public static string GetAppSettings()
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("AppSettings=", StringComparison.InvariantCultureIgnoreCase))
                {
                    return GetRootedPath(args[i].Substring("AppSettings=".Length).Trim());
                }
            }
            return null;
        }

        public static string GetDefaultAppSettings()
        {
            return Constants.RegistryRootPlatform;
        }

        /// <summary>
        /// Uses |= rather than ||, so every write is attempted even after one fails. Returns true
        /// only when all writes succeed. The install location written is the entry assembly's
        /// directory.
        /// </summary>
        public bool Save(string path)
        {
            bool changed = false;
            ServerConfigurationEditor e = GetEditor(path);
            changed |= !e.SetLicense(License);
            changed |= !e.SetDataStore(_dbProvider, _dbStore);
            changed |= !e.SetServerInstanceName(ServerInstanceName);
            changed |= !e.SetServerAddress(ServerAddress);
            changed |= !e.SetIsSecured(IsSecured);
            changed |= !e.SetServerHttpsPort(_serverHttpsPort);
            changed |= !e.SetTunnelServerAddress(_tunnelServerAddress);
            changed |= !e.SetTunnelEncryptionMode(_tunnelEncryptionMode);
            changed |= !e.SetAgentEncryptionMode(_agentEncryptionMode);
            changed |= !e.SetDislayVersion(CurrentVersion);
            changed |= !e.SetInstallLocation(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            return !changed;
        }

        public bool SetDataStore(DbProvider provider, string dataStore)
        {
            // Trims before storing. Unlike the other setters, an unchanged value is still written.
            if (dataStore == null || (dataStore = dataStore.Trim()).Length == 0)
            {
                return false;
            }
            ServerConfigurationEditor e = new ServerConfigurationEditor(AppSettings);
            if (!e.SetDataStore(provider, dataStore))
            {
                return false;
            }
            _dbProvider = provider;
            _dbStore = dataStore;
            return true;
        }

        public bool SetServerHttpsPort(ushort port)
        {
            // An unchanged value skips the write and counts as success.
            if (port == _serverHttpsPort)
            {
                return true;
            }
            ServerConfigurationEditor e = GetEditor(AppSettings);
            if (e != null)
            {
                if (e.SetServerHttpsPort(port))
                {
                    _serverHttpsPort = port;
                    return true;
                }
            }
            return false;
        }

        public bool SetTunnelServerAddress(IPEndPoint[] tunnelServerAddress)
        {
            // IsSame treats reordered or duplicated endpoints as unchanged, so no write happens.
            if (IsSame(tunnelServerAddress, _tunnelServerAddress))
            {
                return true;
            }
            ServerConfigurationEditor e = GetEditor(AppSettings);
            if (e != null)
            {
                if (e.SetTunnelServerAddress(tunnelServerAddress))
                {
                    // Keeps the caller's array reference itself, not a copy.
                    _tunnelServerAddress = tunnelServerAddress;
                    return true;
                }
            }
            return false;
        }

        public bool SetTunnelEncryptionMode(EncryptionMode encryptionMode)
        {
            // Rejects values cast from undefined numbers, such as (EncryptionMode)7, before
            // anything is compared or written.
            if (!Enum.IsDefined(typeof(EncryptionMode), encryptionMode))
            {
                return false;
            }
            if (encryptionMode == _tunnelEncryptionMode)
            {
                return true;
            }
            ServerConfigurationEditor e = GetEditor(AppSettings);
            if (e != null)
            {
                if (e.SetTunnelEncryptionMode(encryptionMode))
                {
                    _tunnelEncryptionMode = encryptionMode;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the same validate, short-circuit, then write-through order as
        /// SetTunnelEncryptionMode, but for the agent setting.
        /// </summary>
        public bool SetAgentEncryptionMode(EncryptionMode encryptionMode)
        {
            if (!Enum.IsDefined(typeof(EncryptionMode), encryptionMode))
            {
                return false;
            }
            if (encryptionMode == _agentEncryptionMode)
            {
                return true;
            }
            ServerConfigurationEditor e = GetEditor(AppSettings);
            if (e != null)
            {
                if (e.SetAgentEncryptionMode(encryptionMode))
                {
                    _agentEncryptionMode = encryptionMode;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Throws ArgumentException when the path is null, empty or holds invalid characters. For a
        /// file path it creates the missing directory and a minimal XML document with an empty
        /// AppSettings root, so the editor always has a file to open. Registry paths are passed
        /// through unchanged.
        /// </summary>
        public static ServerConfigurationEditor GetEditor(string path)
        {
            string _path = GetRootedPath(path);
            if (_path == null)
            {
                throw new ArgumentException();
            }
            bool isReg = WindowsUtility.IsRegistryPath(_path);
            if (!isReg)
            {
                if (!Directory.Exists(Path.GetDirectoryName(_path)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                }
                if (!File.Exists(_path))
                {
                    File.WriteAllText(_path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<AppSettings></AppSettings>");
                }
            }
            return new ServerConfigurationEditor(_path);
        }

        readonly bool IsAppSettingsInRegistry;
    }
}

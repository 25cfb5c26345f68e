/*
 * Reads and writes one server's settings in a single backing store, chosen once at construction: a
 * registry key or an XML settings file. The settings cover listening addresses and port, HTTPS
 * port, the secured flag, tunnel endpoints, tunnel and agent encryption modes, license, database
 * provider and store, instance name, version, install location and auto-patch. Every getter
 * branches on the store flag, reads the raw text and parses it, falling back to a default when it
 * is missing or malformed. Most setters delete the entry when given the default or an empty value,
 * so an absent entry reads back as that default. GetServerPort and SetServerPort are built on the
 * address list from GetServerAddress and SetServerAddress. Nothing is cached, so every call goes
 * back to the store.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace CalviRio
{
	/// <summary>
	/// Wraps one settings location; all instance methods act on AppSettings, and the static
	/// SetupSecurity works on a registry path passed to it.
	/// </summary>
	[Serializable]
	public sealed class ServerConfigurationEditor
	{
		/// <summary>
		/// Either a registry path or an XML file path, depending on what
		/// WindowsUtility.IsRegistryPath reports for it in the constructor.
		/// </summary>
		public readonly string AppSettings;
		/// <summary>
		/// Set once in the constructor from AppSettings. Every accessor picks its registry or XML
		/// branch from this flag, so both must describe the same location.
		/// </summary>
		private readonly bool IsAppSettingsInRegistry = false;

		/// <summary>
		/// Edits the location named by a freshly built ServerConfiguration's AppSettings.
		/// </summary>
		public ServerConfigurationEditor()
			: this(new ServerConfiguration().AppSettings)
		{
		}

		public ServerConfigurationEditor(string appSettings)
		{
			this.AppSettings = appSettings;
			this.IsAppSettingsInRegistry = WindowsUtility.IsRegistryPath(this.AppSettings);
		}

		#region Properties

		public ushort GetServerPort()
		{
			ushort port = 0;

			string[] serverAddress = this.GetServerAddress();

			if (serverAddress != null)
			{
				for (int i = 0; i < serverAddress.Length; i++)
				{
					if (serverAddress[i] != null)
					{
						ushort curPort;
						int portPos = serverAddress[i].LastIndexOf(':');

						// A colon at index 0 or no colon at all means the entry has no port part.
						if ((portPos <= 0) || !ushort.TryParse(serverAddress[i].Substring(portPos + 1), out curPort))
						{
							curPort = Constants.DefaultPlatformPort;
						}

						// The first entry sets the expected port, and each later entry must match
						// it.
						if (i == 0)
						{
							port = curPort;
						}
						else if (port != curPort)
						{
							return 0;
						}
					}
				}
			}

			return port;
		}

		/// <summary>
		/// Rewrites the port of every configured address and stores the list through
		/// SetServerAddress. 0 and 65535 are rejected before anything is written, and the method
		/// then returns false.
		/// </summary>
		public bool SetServerPort(ushort port)
		{
			if ((port == 0) || (port == 65535))
			{
				return false;
			}

			string[] oldAddressValue = this.GetServerAddress();
			List<string> newAddressValue = new List<string>();

			if (oldAddressValue != null)
			{
				for (int i = 0; i < oldAddressValue.Length; i++)
				{
					if (oldAddressValue[i] != null)
					{
						ushort curPort;
						string newValue = oldAddressValue[i];
						int portPos = newValue.LastIndexOf(':');

						if ((portPos > 0) && ushort.TryParse(newValue.Substring(portPos + 1), out curPort))
						{
							newValue = newValue.Substring(0, portPos + 1) + port;
						}
						else
						{
							newValue += ":" + port;
						}

						newAddressValue.Add(newValue);
					}
				}
			}

			// With no usable entries, falls back to the wildcard host, so the stored list is never
			// empty.
			if (newAddressValue.Count == 0)
			{
				newAddressValue.Add("*:" + port);
			}

			return this.SetServerAddress(newAddressValue.ToArray());
		}

		/// <summary>
		/// Returns the product GUID, with ":" and the instance name appended when an instance name
		/// is set. For example, instance "Prod" gives the GUID followed by ":Prod".
		/// </summary>
		public string GetProductSetupId()
		{
			return this.GetServerInstanceName().Length > 0
				? Constants.PerspectiveProductGuid + ':' + this.GetServerInstanceName()
				: Constants.PerspectiveProductGuid;
		}

		/// <summary>
		/// Always returns at least one entry. When nothing usable is stored, the result is a single
		/// wildcard address "*:" plus the default port.
		/// </summary>
		public string[] GetServerAddress()
		{
			string[] serverAddress;

			if (this.IsAppSettingsInRegistry)
			{
				object val = WindowsUtility.GetRegistryValue(this.AppSettings, Constants.RegKeyServerAddress, null);

				// A multi-string value is used as is. A plain string becomes a one-element array
				// and is not split on ';', unlike the XML branch.
				if (val is string[])
				{
					serverAddress = (string[])val;
				}
				else if (val is string)
				{
					serverAddress = new string[] { (string)val };
				}
				else
				{
					// With no address value at all, the address is built from the separate port
					// value. That value must parse to a nonzero ushort, otherwise
					// DefaultPlatformPort is used.
					val = WindowsUtility.GetRegistryValue(this.AppSettings, Constants.RegKeyPort, Constants.DefaultPlatformPort.ToString());
					ushort port;

					if (val != null && ushort.TryParse(val.ToString(), out port) && (0 < port))
					{
						serverAddress = new string[] { "*:" + port };
					}
					else
					{
						serverAddress = new string[] { "*:" + Constants.DefaultPlatformPort };
					}
				}
			}
			else
			{
				System.Xml.XmlDocument doc = WindowsUtility.LoadXml(this.AppSettings);
				string val = (doc != null) ? WindowsUtility.GetValue(doc.DocumentElement, Constants.RegKeyServerAddress) : null;

				if ((val == null) || (val.Length == 0))
				{
					serverAddress = new string[] { "*:" + Constants.DefaultPlatformPort };
				}
				else
				{
					// In XML the list is one ';'-separated string, and empty pieces are dropped. A
					// value of only separators, such as ";;", yields the default.
					string[] s = val.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);

					if (0 < s.Length)
					{
						serverAddress = s;
					}
					else
					{
						serverAddress = new string[] { "*:" + Constants.DefaultPlatformPort };
					}
				}
			}
			return serverAddress;
		}

		/// <summary>
		/// A null or empty array deletes the entry, so GetServerAddress then falls back to its
		/// defaults. The registry stores a multi-string, while XML stores the entries joined with
		/// ';'.
		/// </summary>
		public bool SetServerAddress(string[] value)
		{
			if (this.IsAppSettingsInRegistry)
			{
				if ((value == null) || (value.Length == 0))
				{
					return WindowsUtility.DeleteRegistryValue(this.AppSettings, Constants.RegKeyServerAddress);
				}
				else
				{
					return WindowsUtility.SetRegistryValue(this.AppSettings, Constants.RegKeyServerAddress, value, Microsoft.Win32.RegistryValueKind.MultiString);
				}
			}
			else
			{
				if ((value == null) || (value.Length == 0))
				{
					return WindowsUtility.RemoveXml(AppSettings, Constants.RegKeyServerAddress);
				}
				else
				{
					return WindowsUtility.UpdateXmlValue(this.AppSettings, Constants.RegKeyServerAddress, string.Join(";", value));
				}
			}
		}

		/// <summary>
		/// False when the value is missing, unreadable or not a boolean string. bool.TryParse
		/// accepts "True" or "false" in any letter case.
		/// </summary>
		public bool GetIsSecured()
		{
			string value;

			if (this.IsAppSettingsInRegistry)
			{
				value = WindowsUtility.GetRegistryValue(this.AppSettings, Constants.RegKeySecured, "") as string;
			}
			else
			{
				System.Xml.XmlDocument doc = WindowsUtility.LoadXml(this.AppSettings);
				value = (doc == null) ? "" : WindowsUtility.GetValue(doc.DocumentElement, Constants.RegKeySecured);
			}

			bool result;
			if (value != null && bool.TryParse(value, out result))
			{
				return result;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// False is stored by removing the entry, which GetIsSecured reads back as false.
		/// </summary>
		public bool SetIsSecured(bool value)
		{
			if (this.IsAppSettingsInRegistry)
			{
				if (!value)
				{
					return WindowsUtility.DeleteRegistryValue(this.AppSettings, Constants.RegKeySecured);
				}
				else
				{
					return WindowsUtility.SetRegistryValue(this.AppSettings, Constants.RegKeySecured, value.ToString(), Microsoft.Win32.RegistryValueKind.String);
				}
			}
			else
			{
				if (!value)
				{
					return WindowsUtility.RemoveXml(this.AppSettings, Constants.RegKeySecured);
				}
				else
				{
					return WindowsUtility.UpdateXmlValue(this.AppSettings, Constants.RegKeySecured, value.ToString());
				}
			}
		}

		/// <summary>
		/// A stored value that is missing, non-numeric or zero yields DefaultPlatformHttpsPort.
		/// </summary>
		public ushort GetServerHttpsPort()
		{
			string value;

			if (this.IsAppSettingsInRegistry)
			{
				value = WindowsUtility.GetRegistryValue(this.AppSettings, Constants.RegKeyHttpsPort, Constants.DefaultPlatformHttpsPort) as string;
			}
			else
			{
				System.Xml.XmlDocument doc = WindowsUtility.LoadXml(this.AppSettings);
				value = (doc == null) ? "" : WindowsUtility.GetValue(doc.DocumentElement, Constants.RegKeyHttpsPort);
			}

			ushort result;
			if (value != null && ushort.TryParse(value, out result) && (result != 0))
			{
				return result;
			}
			else
			{
				return Constants.DefaultPlatformHttpsPort;
			}
		}

		/// <summary>
		/// Zero removes the entry, so the getter returns the default port.
		/// </summary>
		public bool SetServerHttpsPort(ushort value)
		{
			if (this.IsAppSettingsInRegistry)
			{
				if (value == 0)
				{
					return WindowsUtility.DeleteRegistryValue(this.AppSettings, Constants.RegKeyHttpsPort);
				}
				else
				{
					return WindowsUtility.SetRegistryValue(this.AppSettings, Constants.RegKeyHttpsPort, value.ToString(), Microsoft.Win32.RegistryValueKind.String);
				}
			}
			else
			{
				if (value == 0)
				{
					return WindowsUtility.RemoveXml(this.AppSettings, Constants.RegKeyHttpsPort);
				}
				else
				{
					return WindowsUtility.UpdateXmlValue(this.AppSettings, Constants.RegKeyHttpsPort, value.ToString());
				}
			}
		}

		/// <summary>
		/// Parses the stored tunnel endpoints into a deduplicated IPEndPoint list. Each entry must
		/// be "address:port" with a port from 1 to 65534. IPv6 literals may be bracketed, and "*"
		/// expands to both the IPv4 and IPv6 any-addresses. Hostnames and entries with a bad port
		/// are dropped without error.
		/// </summary>
		public IPEndPoint[] GetTunnelServerAddress()
		{
			string[] value = null;

			if (this.IsAppSettingsInRegistry)
			{
				object val = WindowsUtility.GetRegistryValue(this.AppSettings, Constants.RegKeyTunnelServerAddress, null);

				if (val is string[])
				{
					value = (string[])val;
				}
				else if (val is string)
				{
					// Unlike GetServerAddress, a single registry string is split on ';' here, the
					// same way as the XML text.
					value = ((string)val).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
				}
			}
			else
			{
				System.Xml.XmlDocument doc = WindowsUtility.LoadXml(this.AppSettings);
				string val = (doc != null) ? WindowsUtility.GetValue(doc.DocumentElement, Constants.RegKeyTunnelServerAddress) : null;

				if (val != null)
				{
					value = val.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
				}
			}

			List<IPEndPoint> result = new List<IPEndPoint>();

			IPEndPoint curAddr;
			IPAddress ipAddr;
			string strIpAddr, strPort;
			int portPos;
			ushort port;

			if (value != null)
			{
				for (int i = 0; i < value.Length; i++)
				{
					strIpAddr = value[i];
					// The last colon separates the port, so "[fe80::1]:9000" splits into
					// "[fe80::1]" and "9000". The brackets are then stripped before parsing.
					portPos = strIpAddr.LastIndexOf(':');

					if ((portPos >= 0) && ushort.TryParse(strIpAddr.Substring(portPos + 1).Trim(), out port) && (0 != port) && (65535 != port))
					{
						strIpAddr = strIpAddr.Substring(0, portPos).Trim();
						if ((0 < strIpAddr.Length) && ('[' == strIpAddr[0]) && (']' == strIpAddr[strIpAddr.Length - 1]))
						{
							strIpAddr = strIpAddr.Substring(1, strIpAddr.Length - 2);
						}

						if (IPAddress.TryParse(strIpAddr, out ipAddr))
						{
							// List.Contains relies on IPEndPoint value equality, so repeated
							// entries are kept only once.
							if (!result.Contains(curAddr = new IPEndPoint(ipAddr, port)))
							{
								result.Add(curAddr);
							}
						}
						else if ("*" == strIpAddr)
						{
							if (!result.Contains(curAddr = new IPEndPoint(IPAddress.Any, port)))
							{
								result.Add(curAddr);
							}

							if (!result.Contains(curAddr = new IPEndPoint(IPAddress.IPv6Any, port)))
							{
								result.Add(curAddr);
							}
						}
					}
				}
			}

			if (1 == result.Count)
			{
				port = (ushort)result[0].Port;

				// if only the IPv4 any address is specified, add the IPv6 any endpoint as well...
				if (result.Contains(new IPEndPoint(IPAddress.Any, port)) && !result.Contains(new IPEndPoint(IPAddress.IPv6Any, port)))
				{
					result.Add(new IPEndPoint(IPAddress.IPv6Any, port));
				}

				// if only the IPv6 any address is specified, add the IPv4 any endpoint as well...
				if (!result.Contains(new IPEndPoint(IPAddress.Any, port)) && result.Contains(new IPEndPoint(IPAddress.IPv6Any, port)))
				{
					result.Add(new IPEndPoint(IPAddress.Any, port));
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Stores endpoints as "addr:port" strings, with IPv6 addresses in brackets so the getter's
		/// last-colon split still works. Every endpoint must use the same port, from 1 to 65534. A
		/// mismatch or an out-of-range port returns false before anything is written. Null items
		/// and duplicate strings are skipped, and an empty result deletes the entry.
		/// </summary>
		public bool SetTunnelServerAddress(IPEndPoint[] value)
		{
			List<string> newValue = new List<string>();
			int port = 0;

			if (value != null)
			{
				for (int i = 0; i < value.Length; i++)
				{
					IPEndPoint addr = value[i];
					if (addr != null)
					{
						// port stays 0 until the first non-null endpoint, so the match check
						// starts with the second endpoint.
						if ((addr.Port == 0) || (addr.Port == 65535) || ((port != 0) && (port != addr.Port)))
						{
							return false;
						}

						port = addr.Port;

						string strAddr = string.Format(System.Net.Sockets.AddressFamily.InterNetworkV6 == addr.Address.AddressFamily ? "[{0}]:{1}" : "{0}:{1}", addr.Address, addr.Port);

						if (newValue.IndexOf(strAddr) < 0)
						{
							newValue.Add(strAddr);
						}
					}
				}
			}

			if (this.IsAppSettingsInRegistry)
			{
				if (newValue.Count == 0)
				{
					return WindowsUtility.DeleteRegistryValue(AppSettings, Constants.RegKeyTunnelServerAddress);
				}
				else
				{
					return WindowsUtility.SetRegistryValue(AppSettings, Constants.RegKeyTunnelServerAddress, newValue.ToArray(), Microsoft.Win32.RegistryValueKind.MultiString);
				}
			}
			else
			{
				if (newValue.Count == 0)
				{
					return WindowsUtility.RemoveXml(AppSettings, Constants.RegKeyTunnelServerAddress);
				}
				else
				{
					return WindowsUtility.UpdateXmlValue(AppSettings, Constants.RegKeyTunnelServerAddress, string.Join(";", newValue.ToArray()));
				}
			}
		}

		/// <summary>
		/// Accepts only a stored value that case-insensitively matches an enum name. Numeric text
		/// such as "2" fails the Array.Exists check and yields None, even though Enum.Parse alone
		/// would accept it.
		/// </summary>
		public ServerConfiguration.EncryptionMode GetTunnelEncryptionMode()
		{
			string mode;

			if (this.IsAppSettingsInRegistry)
			{
				mode = WindowsUtility.GetRegistryValue(AppSettings, Constants.RegKeyTunnelEncryptionMode, "") as string;
			}
			else
			{
				System.Xml.XmlDocument doc = WindowsUtility.LoadXml(AppSettings);
				mode = (doc == null) ? "" : WindowsUtility.GetValue(doc.DocumentElement, Constants.RegKeyTunnelEncryptionMode);
			}

			if ((mode != null) && (mode.Length > 0) && Array.Exists(Enum.GetNames(typeof(ServerConfiguration.EncryptionMode)), delegate(string _value) { return 0 == string.Compare(_value, mode, true); }))
			{
				return (ServerConfiguration.EncryptionMode)Enum.Parse(typeof(ServerConfiguration.EncryptionMode), mode, true);
			}
			else
			{
				return ServerConfiguration.EncryptionMode.None;
			}
		}

		/// <summary>
		/// Undefined enum values are coerced to None, and None is stored as a missing entry.
		/// </summary>
		public bool SetTunnelEncryptionMode(ServerConfiguration.EncryptionMode value)
		{
			if (!Enum.IsDefined(typeof(ServerConfiguration.EncryptionMode), value))
			{
				value = ServerConfiguration.EncryptionMode.None;
			}

			if (this.IsAppSettingsInRegistry)
			{
				if (value == ServerConfiguration.EncryptionMode.None)
				{
					return WindowsUtility.DeleteRegistryValue(this.AppSettings, Constants.RegKeyTunnelEncryptionMode);
				}
				else
				{
					return WindowsUtility.SetRegistryValue(this.AppSettings, Constants.RegKeyTunnelEncryptionMode, value.ToString(), Microsoft.Win32.RegistryValueKind.String);
				}
			}
			else
			{
				if (value == ServerConfiguration.EncryptionMode.None)
				{
					return WindowsUtility.RemoveXml(this.AppSettings, Constants.RegKeyTunnelEncryptionMode);
				}
				else
				{
					return WindowsUtility.UpdateXmlValue(this.AppSettings, Constants.RegKeyTunnelEncryptionMode, value.ToString());
				}
			}
		}

		/// <summary>
		/// Same name-only, case-insensitive parsing as GetTunnelEncryptionMode, applied to the
		/// agent setting.
		/// </summary>
		public ServerConfiguration.EncryptionMode GetAgentEncryptionMode()
		{
			string mode;

			if (this.IsAppSettingsInRegistry)
			{
				mode = WindowsUtility.GetRegistryValue(AppSettings, Constants.RegKeyAgentEncryptionMode, "") as string;
			}
			else
			{
				System.Xml.XmlDocument doc = WindowsUtility.LoadXml(AppSettings);
				mode = (doc == null) ? "" : WindowsUtility.GetValue(doc.DocumentElement, Constants.RegKeyAgentEncryptionMode);
			}

			if ((mode != null) && (mode.Length > 0) && Array.Exists(Enum.GetNames(typeof(ServerConfiguration.EncryptionMode)), delegate(string _value) { return 0 == string.Compare(_value, mode, true); }))
			{
				return (ServerConfiguration.EncryptionMode)Enum.Parse(typeof(ServerConfiguration.EncryptionMode), mode, true);
			}
			else
			{
				return ServerConfiguration.EncryptionMode.None;
			}
		}

		/// <summary>
		/// Same storage rules as SetTunnelEncryptionMode: undefined values become None, and None
		/// removes the entry.
		/// </summary>
		public bool SetAgentEncryptionMode(ServerConfiguration.EncryptionMode value)
		{
			if (!Enum.IsDefined(typeof(ServerConfiguration.EncryptionMode), value))
			{
				value = ServerConfiguration.EncryptionMode.None;
			}

			if (this.IsAppSettingsInRegistry)
			{
				if (value == ServerConfiguration.EncryptionMode.None)
				{
					return WindowsUtility.DeleteRegistryValue(this.AppSettings, Constants.RegKeyAgentEncryptionMode);
				}
				else
				{
					return WindowsUtility.SetRegistryValue(this.AppSettings, Constants.RegKeyAgentEncryptionMode, value.ToString(), Microsoft.Win32.RegistryValueKind.String);
				}
			}
			else
			{
				if (value == ServerConfiguration.EncryptionMode.None)
				{
					return WindowsUtility.RemoveXml(this.AppSettings, Constants.RegKeyAgentEncryptionMode);
				}
				else
				{
					return WindowsUtility.UpdateXmlValue(this.AppSettings, Constants.RegKeyAgentEncryptionMode, value.ToString());
				}
			}
		}

		/// <summary>
		/// In the registry branch, a stored value that is not a string comes back as null because
		/// of the "as string" cast.
		/// </summary>
		public string GetLicense()
		{
			if (this.IsAppSettingsInRegistry)
			{
				return WindowsUtility.GetRegistryValue(AppSettings, Constants.RegKeyLicense, "") as string;
			}
			else
			{
				System.Xml.XmlDocument doc = WindowsUtility.LoadXml(AppSettings);
				return (doc != null) ? WindowsUtility.GetValue(doc.DocumentElement, Constants.RegKeyLicense) : "";
			}
		}

		/// <summary>
		/// Null or empty removes the license entry.
		/// </summary>
		public bool SetLicense(string value)
		{
			if (this.IsAppSettingsInRegistry)
			{
				if ((value == null) || (value.Length == 0))
				{
					return WindowsUtility.DeleteRegistryValue(this.AppSettings, Constants.RegKeyLicense);
				}
				else
				{
					return WindowsUtility.SetRegistryValue(this.AppSettings, Constants.RegKeyLicense, value, Microsoft.Win32.RegistryValueKind.String);
				}
			}
			else
			{
				if ((value == null) || (value.Length == 0))
				{
					return WindowsUtility.RemoveXml(AppSettings, Constants.RegKeyLicense);
				}
				else
				{
					return WindowsUtility.UpdateXmlValue(this.AppSettings, Constants.RegKeyLicense, value);
				}
			}
		}

		/// <summary>
		/// Tries a case-insensitive enum-name match first, then an integer cast, which is not
		/// checked against the defined values. For example, "mssqlce" gives MSSqlCe and "3" gives
		/// (DbProvider)3. A missing or unrecognised value gives MSSqlCe.
		/// </summary>
		public ServerConfiguration.DbProvider GetDbProvider()
		{
			string value;

			if (this.IsAppSettingsInRegistry)
			{
				value = WindowsUtility.GetRegistryValue(AppSettings, Constants.RegKeyDbProvider, "") as string;
			}
			else
			{
				System.Xml.XmlDocument doc = WindowsUtility.LoadXml(AppSettings);
				value = (doc != null) ? WindowsUtility.GetValue(doc.DocumentElement, Constants.RegKeyDbProvider) : "";
			}

			if ((value != null) && (value.Length > 0))
			{
				string[] names = Enum.GetNames(typeof(ServerConfiguration.DbProvider));
				int i = 0;
				while ((i < names.Length) && (0 != string.Compare(names[i], value, true)))
				{
					i++;
				}

				if (i < names.Length)
				{
					return (ServerConfiguration.DbProvider)Enum.Parse(typeof(ServerConfiguration.DbProvider), value, true);
				}
				else if (int.TryParse(value, out i))
				{
					return (ServerConfiguration.DbProvider)i;
				}
			}

			return ServerConfiguration.DbProvider.MSSqlCe;
		}

		/// <summary>
		/// The provider decides the key: MSSqlCe reads the data-path key and every other provider
		/// reads the DB-store key. The result depends on the stored provider, not on a
		/// caller-supplied one.
		/// </summary>
		public string GetDataStore()
		{
			switch (this.GetDbProvider())
			{
				case ServerConfiguration.DbProvider.MSSqlCe:
					{
						if (this.IsAppSettingsInRegistry)
						{
							return WindowsUtility.GetRegistryValue(AppSettings, Constants.RegKeyDataPath, "") as string;
						}
						else
						{
							System.Xml.XmlDocument doc = WindowsUtility.LoadXml(AppSettings);
							return (doc != null) ? WindowsUtility.GetValue(doc.DocumentElement, Constants.RegKeyDataPath) : "";
						}
					}
				default:
					{
						if (this.IsAppSettingsInRegistry)
						{
							return WindowsUtility.GetRegistryValue(AppSettings, Constants.RegKeyDbStore, "") as string;
						}
						else
						{
							System.Xml.XmlDocument doc = WindowsUtility.LoadXml(AppSettings);
							return (doc != null) ? WindowsUtility.GetValue(doc.DocumentElement, Constants.RegKeyDbStore) : "";
						}
					}
			}
		}

		/// <summary>
		/// Writes the store value under the provider-specific key, then records the provider. An
		/// empty value only removes that key and returns, leaving the stored provider as it was. A
		/// failed value write returns false before the provider is touched.
		/// </summary>
		public bool SetDataStore(ServerConfiguration.DbProvider provider, string value)
		{
			string keyName = (ServerConfiguration.DbProvider.MSSqlCe == provider) ? Constants.RegKeyDataPath : Constants.RegKeyDbStore;

			if (this.IsAppSettingsInRegistry)
			{
				if ((value == null) || (value.Length == 0))
				{
					return WindowsUtility.DeleteRegistryValue(AppSettings, keyName);
				}
				else if (!WindowsUtility.SetRegistryValue(this.AppSettings, keyName, value, Microsoft.Win32.RegistryValueKind.String))
				{
					return false;
				}
			}
			else
			{
				if ((value == null) || (value.Length == 0))
				{
					return WindowsUtility.RemoveXml(AppSettings, keyName);
				}
				else
				{
					if (!WindowsUtility.UpdateXmlValue(AppSettings, keyName, value))
					{
						return false;
					}
				}
			}

			// Runs only after the value write succeeded, so GetDataStore reads the key that
			// matches the provider just stored.
			if (this.IsAppSettingsInRegistry)
			{
				return WindowsUtility.SetRegistryValue(this.AppSettings, Constants.RegKeyDbProvider, provider.ToString(), Microsoft.Win32.RegistryValueKind.String);
			}
			else
			{
				return WindowsUtility.UpdateXmlValue(AppSettings, Constants.RegKeyDbProvider, provider.ToString());
			}
		}

		/// <summary>
		/// The XML branch maps a null lookup to "". The registry branch can still return null for a
		/// value that is not a string.
		/// </summary>
		public string GetServerInstanceName()
		{
			if (this.IsAppSettingsInRegistry)
			{
				return WindowsUtility.GetRegistryValue(this.AppSettings, Constants.RegKeyServerInstanceName, "") as string;
			}
			else
			{
				System.Xml.XmlDocument doc = WindowsUtility.LoadXml(AppSettings);
				return ((doc != null) ? WindowsUtility.GetValue(doc.DocumentElement, Constants.RegKeyServerInstanceName) : null) ?? "";
			}
		}

		public bool SetServerInstanceName(string value)
		{
			if (this.IsAppSettingsInRegistry)
			{
				if ((value == null) || (value.Length == 0))
				{
					return WindowsUtility.DeleteRegistryValue(this.AppSettings, Constants.RegKeyServerInstanceName);
				}
				else
				{
					return WindowsUtility.SetRegistryValue(this.AppSettings, Constants.RegKeyServerInstanceName, value, Microsoft.Win32.RegistryValueKind.String);
				}
			}
			else
			{
				if ((value == null) || (value.Length == 0))
				{
					return WindowsUtility.RemoveXml(AppSettings, Constants.RegKeyServerInstanceName);
				}
				else
				{
					return WindowsUtility.UpdateXmlValue(this.AppSettings, Constants.RegKeyServerInstanceName, value);
				}
			}
		}

		/// <summary>
		/// In the registry the version lives in the "BinManager" subkey under AppSettings, as
		/// "moduleVersion"; in XML it is the "DisplayVersion" entry.
		/// </summary>
		public string GetDislayVersion()
		{
			if (this.IsAppSettingsInRegistry)
			{
				return WindowsUtility.GetRegistryValue(this.AppSettings + System.IO.Path.DirectorySeparatorChar + "BinManager", "moduleVersion", "") as string;
			}
			else
			{
				System.Xml.XmlDocument doc = WindowsUtility.LoadXml(AppSettings);
				return (doc != null) ? WindowsUtility.GetValue(doc.DocumentElement, "DisplayVersion") : "";
			}
		}

		/// <summary>
		/// Unlike the other setters, an empty value throws ArgumentException instead of deleting
		/// the entry, so the version can be changed but not cleared.
		/// </summary>
		public bool SetDislayVersion(string value)
		{
			if ((value == null) || (value.Length == 0))
			{
				throw new ArgumentException();
			}
			else if (this.IsAppSettingsInRegistry)
			{
				return WindowsUtility.SetRegistryValue(this.AppSettings + System.IO.Path.DirectorySeparatorChar + "BinManager", "moduleVersion", value, Microsoft.Win32.RegistryValueKind.String);
			}
			else
			{
				return WindowsUtility.UpdateXmlValue(AppSettings, "DisplayVersion", value);
			}
		}

		/// <summary>
		/// Reads "InstallLocation" directly under AppSettings, whichever store is in use.
		/// </summary>
		public string GetInstallLocation()
		{
			if (this.IsAppSettingsInRegistry)
			{
				return WindowsUtility.GetRegistryValue(this.AppSettings, "InstallLocation", "") as string;
			}
			else
			{
				System.Xml.XmlDocument doc = WindowsUtility.LoadXml(AppSettings);
				return (doc != null) ? WindowsUtility.GetValue(doc.DocumentElement, "InstallLocation") : "";
			}
		}

		/// <summary>
		/// Null or empty removes the "InstallLocation" entry.
		/// </summary>
		public bool SetInstallLocation(string value)
		{
			if (this.IsAppSettingsInRegistry)
			{
				if ((value == null) || (value.Length == 0))
				{
					return WindowsUtility.DeleteRegistryValue(this.AppSettings, "InstallLocation");
				}
				else
				{
					return WindowsUtility.SetRegistryValue(this.AppSettings, "InstallLocation", value, Microsoft.Win32.RegistryValueKind.String);
				}
			}
			else
			{
				if ((value == null) || (value.Length == 0))
				{
					return WindowsUtility.RemoveXml(AppSettings, "InstallLocation");
				}
				else
				{
					return WindowsUtility.UpdateXmlValue(this.AppSettings, "InstallLocation", value);
				}
			}
		}

		#endregion // Properties

		/// <summary>
		/// Grants the built-in Users group full control over the given registry path.
		/// ContainerInherit and ObjectInherit carry the rule down to subkeys and values. Does
		/// nothing when GetRegistryRoot cannot resolve a root hive.
		/// </summary>
		public static void SetupSecurity(string _regRoot)
		{
			string subKeyName;
			Microsoft.Win32.RegistryKey reg = WindowsUtility.GetRegistryRoot(_regRoot, out subKeyName);

			if (reg != null)
			{
				const System.Security.AccessControl.RegistryRights fullControl = System.Security.AccessControl.RegistryRights.FullControl;
				const System.Security.AccessControl.InheritanceFlags inheritFlags = System.Security.AccessControl.InheritanceFlags.ObjectInherit | System.Security.AccessControl.InheritanceFlags.ContainerInherit;
				const System.Security.AccessControl.PropagationFlags propagateFlags = System.Security.AccessControl.PropagationFlags.None;
				const System.Security.AccessControl.AccessControlType allowAccess = System.Security.AccessControl.AccessControlType.Allow;

				System.Security.AccessControl.RegistryAccessRule rule = new System.Security.AccessControl.RegistryAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null), fullControl, inheritFlags, propagateFlags, allowAccess);

				Win32Security.AddRegistryAce(reg, subKeyName, rule);

				// Only in a 64-bit process (IntPtr.Size 8) under HKLM\SOFTWARE is CopyRegistryTree
				// called. It receives the 32-bit view path and the native path, for example
				// "SOFTWARE\Wow6432Node\Foo" and "SOFTWARE\Foo", and runs after the access rule
				// has been added.
				if ((System.IntPtr.Size == 8) && (reg == Microsoft.Win32.Registry.LocalMachine) && subKeyName.StartsWith(@"SOFTWARE\", StringComparison.InvariantCultureIgnoreCase))
				{
					Win32Security.CopyRegistryTree(reg, @"SOFTWARE\Wow6432Node\" + subKeyName.Substring("SOFTWARE\\".Length), reg, subKeyName, false);
				}
			}
		}

		/// <summary>
		/// A missing or empty value means true, a boolean string gives its value, and anything else
		/// gives false.
		/// </summary>
		public bool GetAutoPatch()
		{
			string value;

			if (this.IsAppSettingsInRegistry)
			{
				value = WindowsUtility.GetRegistryValue(AppSettings, Constants.RegAutoPatch, "") as string;
			}
			else
			{
				System.Xml.XmlDocument doc = WindowsUtility.LoadXml(AppSettings);
				value = (doc == null) ? "" : WindowsUtility.GetValue(doc.DocumentElement, Constants.RegAutoPatch);
			}

			bool result;
			if ((value == null) || (0 == value.Length))
			{
				return true;
			}
			else if (value != null && bool.TryParse(value, out result))
			{
				return result;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The registry branch always writes an explicit "True" or "False". The XML branch removes
		/// the entry for true, which GetAutoPatch reads back as true, and writes "False" otherwise.
		/// </summary>
		public bool SetAutoPatch(bool value)
		{
			if (this.IsAppSettingsInRegistry)
			{
				return WindowsUtility.SetRegistryValue(AppSettings, Constants.RegAutoPatch, value.ToString(), Microsoft.Win32.RegistryValueKind.String);
			}
			else
			{
				if (value)
				{
					return WindowsUtility.RemoveXml(AppSettings, Constants.RegAutoPatch);
				}
				else
				{
					return WindowsUtility.UpdateXmlValue(this.AppSettings, Constants.RegAutoPatch, value.ToString());
				}
			}
		}
	}
}

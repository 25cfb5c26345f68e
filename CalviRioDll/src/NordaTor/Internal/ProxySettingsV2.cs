using System;
using System.Collections;
using System.Net;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace NordaTor.Internal
{
	[Serializable]
	public class ProxySettingsV2
	{
		// automatically detect settings
		bool _autoDetectSettings;
		// use the proxy defined in IE
		bool _useSystemDefault;
		// optional configuration script
		Uri _scriptLocation;
		// proxy to use and auth information
		WebProxy _webProxy;

		// true if the 'Automatically detect settings' box is checked
		public bool AutoDetectSettings
		{
			get { return _autoDetectSettings; }
			set { _autoDetectSettings = value; }
		}

		// true if the "use system proxy server" box is checked
		public bool UseSystemDefault
		{
			get { return _useSystemDefault; }
			set { _useSystemDefault = value; }
		}

		// string with URI of configuration script
		public Uri ScriptLocation
		{
			get { return _scriptLocation; }
			set { _scriptLocation = value; }
		}

		public WebProxy WebProxy
		{
			get { return _webProxy; }
			set { _webProxy = value; }
		}

		// Return true if all the "no proxy configuration" bits are set
		public bool DisableDefaultProxy
		{
			// True only when no detection, system default, script or explicit proxy is set; Set
			// uses this to disable the default proxy section.
			get { return (!_autoDetectSettings && !UseSystemDefault && ScriptLocation == null && WebProxy == null); }
		}

		// Return true if we are configured to use a specific proxy, used by ProxyUtility.TestWebProxyCurrentSettings to determine
		// whether the request is sent through that proxy.
		public bool UseSpecificWebProxy
		{
			get { return WebProxy != null; }
		}

		//
		// Description:
		//     Gets a user friendly description of the proxy settings.
		public string Description
		{
			get
			{
				string s = string.Empty;

				// Detect, Configuration, System, UseProxy, Disable
				if (_autoDetectSettings)
					s = "Auto-detect";
				else if (_scriptLocation != null)
					s = "Use configuration script";
				else if (_useSystemDefault)
					s = "Use IE settings";
				else if (_webProxy != null)
					s = "Use proxy server";
				else
					s = "Disabled";
				return s;
			}
		}

		// Deserializes the specified base64-encoded string
		public static ProxySettingsV2 DeserializeBase64 (string value)
		{
			ProxySettingsV2 proxySettingsV2 = null;

			// Get the length of the serialized data
			int pos = value.IndexOf (':');
			int len = Convert.ToInt32 (value.Substring (0, pos));

			// If there are any serialized settings, do further processing
			if (len > 0)
			{
 	 			// Pull out the serialized settings, convert from base-64
 				byte[] array = Convert.FromBase64String (value.Substring (pos + 1));

 				// Only the first len bytes are read, so any padding past the serialized data is
 				// ignored.
 				MemoryStream stream = new MemoryStream (array, 0, len);
 				BinaryFormatter binaryFormatter = new BinaryFormatter ();
				// The binder limits which types the stream may create to the proxy settings graph.
				binaryFormatter.Binder = new ProxySettingsBinder ();
				
 				proxySettingsV2 = binaryFormatter.Deserialize (stream) as ProxySettingsV2;
			}

			return proxySettingsV2;
		}

		//
		// Serializes object to a string by first serializing the object to a byte stream,
		// chasing the data with a BASE64-encoded string
		//
		public string SerializeBase64 ()
		{
			byte[] buffer;
			using (MemoryStream memoryStream = new MemoryStream ())
			{
				// prepare to serialize structure
				BinaryFormatter binaryFormatter = new BinaryFormatter ();

				binaryFormatter.Serialize (memoryStream, this);

				// GetBuffer returns the whole internal buffer, which can be longer than the data.
				// The prefix records that full length, so padding bytes are encoded too.
				buffer = memoryStream.GetBuffer ();
			}

			return buffer.Length.ToString () + ':' + Convert.ToBase64String (buffer, 0, buffer.Length, Base64FormattingOptions.None);
		}

		// Only lets the types that make up the proxy settings be deserialized
		sealed class ProxySettingsBinder : SerializationBinder
		{
			static readonly Type[] AllowedTypes = new Type[]
			{
				typeof(ProxySettingsV2),
				typeof(WebProxy),
				typeof(Uri),
				typeof(ArrayList),
				typeof(object[]),
				typeof(string[]),
			};

			/// <summary>
			/// Matches by full type name only and ignores the assembly name; any other type aborts
			/// deserialization.
			/// </summary>
			public override Type BindToType (string assemblyName, string typeName)
			{
				foreach (Type allowedType in AllowedTypes)
				{
					if (string.Equals (allowedType.FullName, typeName, StringComparison.Ordinal))
						return allowedType;
				}

				throw new SerializationException ("Unexpected type in proxy settings: " + typeName);
			}
		}
	}
}

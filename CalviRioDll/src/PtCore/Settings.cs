/*
 * Holds one set of connection settings (user, password, host, port and two flags) and moves them
 * between the registry and a string-keyed Hashtable. The registry form stores every value as a
 * string and the password in encrypted form. The table form keeps the password as plain text and
 * also carries the version. Loading from either source overwrites only the fields whose values it
 * finds and can parse, and every exception is swallowed, so a failed load leaves a mix of old and
 * new values.
 */
using System;
using System.Collections;
using Microsoft.Win32;

using PtUtility;
using RegistryUtility = CalviRio.WindowsUtility;

namespace PtCore
{
   public sealed class Settings
   {
      #region Constructors: Default
      public Settings() { }
      #endregion

      #region Properties: Public

      public string Username
      {
         get { return _username; }
         set { _username = value; }
      }

      public string Password
      {
         get { return _password; }
         set { _password = value; }
      }

      public string Host
      {
         get { return _host; }
         set { _host = value; }
      }

      public ushort Port
      {
         get { return _port; }
         set { _port = value; }
      }
      
      /// <summary>
      /// Combines host and port, for example host "srv1" and port 8080 give "srv1:8080"; an empty
      /// host still yields ":8080".
      /// </summary>
      public string PlatformName
      {
         get { return _host + ":" + _port.ToString(); }
      }

      public bool Secured
      {
         get { return _secured; }
         set { _secured = value; }
      }

      public bool SaveSettings
      {
         get { return _saveSettings; }
         set { _saveSettings = value; }
      }

      public string CurrentVersion
      {
         get { return _version; }
         set { _version = value; }
      }
      #endregion

      #region Variables: Private
      private string _username = string.Empty;
      private string _password = string.Empty;
      private string _host = string.Empty;
      /// <summary>
      /// Used until a load finds a parsable port, and kept when the stored port is missing or
      /// invalid.
      /// </summary>
      private ushort _port = CalviRio.Constants.DefaultPlatformPort;    // default port
      private bool _secured = false;  // default to not using security
      private bool _saveSettings = false;
      private string _version = string.Empty;
      #endregion

      #region Methods: Public

      /// <summary>
      /// Reads each value under the given full registry path, which must start with a hive name.
      /// Fields are assigned one at a time, so if a read or the decryption throws, the fields set
      /// before it hold their new values and the rest keep their old ones.
      /// </summary>
      public void LoadFromRegistry(string rootKeyPath)
      {
         try
         {
            _username = GetRegValueAsString(rootKeyPath, Constants.RegKeyUserName);      // user name

            string encryptPass = GetRegValueAsString(rootKeyPath, Constants.RegKeyPassword);
            // A missing password value arrives here as an empty string, so the decryption is given
            // "" rather than null.
            _password = CryptoFunc.Decrypt(encryptPass, Constants.PKey);      // password

            _host = GetRegValueAsString(rootKeyPath, Constants.RegKeyHost);                     // host

            string port = GetRegValueAsString(rootKeyPath, Constants.RegKeyPort);                       // port
            string secured = GetRegValueAsString(rootKeyPath, Constants.RegKeySecured);              // secured
            string saveSettings = GetRegValueAsString(rootKeyPath, Constants.RegKeySaveSettings);    // save settings

            ushort tempPort = 0;
            // TryParse fails on an empty or out-of-range text such as "70000", which is above the
            // ushort maximum of 65535, so the current port is kept.
            if (ushort.TryParse(port, out tempPort))
            {
               _port = tempPort;
            }

            bool tempSecure = false;
            // bool.TryParse ignores case, so it accepts the "True" or "False" that SaveToRegistry
            // writes.
            if (bool.TryParse(secured, out tempSecure))
            {
               _secured = tempSecure;
            }

            bool tempSave = false;
            if (bool.TryParse(saveSettings, out tempSave))
            {
               _saveSettings = tempSave;
            }
         }
         catch
         {
         }
      }

      /// <summary>
      /// Writes every value as a string, which the parsing in LoadFromRegistry expects.
      /// CurrentVersion is not written. A failure stops the remaining writes without reporting it.
      /// </summary>
      public void SaveToRegistry(string rootKeyPath)
      {
         try
         {
            RegistryUtility.SetRegistryValue(rootKeyPath, Constants.RegKeyUserName, _username, RegistryValueKind.String);
            string encryptPass = CryptoFunc.Encrypt(_password, Constants.PKey);
            RegistryUtility.SetRegistryValue(rootKeyPath, Constants.RegKeyPassword, encryptPass, RegistryValueKind.String);
            RegistryUtility.SetRegistryValue(rootKeyPath, Constants.RegKeyHost, _host, RegistryValueKind.String);
            RegistryUtility.SetRegistryValue(rootKeyPath, Constants.RegKeyPort, _port.ToString(), RegistryValueKind.String);
            RegistryUtility.SetRegistryValue(rootKeyPath, Constants.RegKeySecured, _secured.ToString(), RegistryValueKind.String);
            RegistryUtility.SetRegistryValue(rootKeyPath, Constants.RegKeySaveSettings, _saveSettings.ToString(), RegistryValueKind.String);
         }
         catch
         {
         }
      }
      #endregion

      #region Methods: Public

      /// <summary>
      /// The value names double as table keys, so LoadKeyValues can read back a table built here.
      /// The password goes in unencrypted.
      /// </summary>
      public Hashtable CreateKeyValues()
      {
         Hashtable table = new Hashtable();

         table.Add(Constants.RegKeyUserName, _username);
         table.Add(Constants.RegKeyPassword, _password);
         table.Add(Constants.RegKeyHost, _host);
         table.Add(Constants.RegKeyPort, _port.ToString());
         table.Add(Constants.RegKeySecured, _secured.ToString());
         table.Add(Constants.RegKeySaveSettings, _saveSettings.ToString());
         table.Add(Constants.RegKeyCurrentVersion, _version.ToString());

         return table;
      }

      /// <summary>
      /// A null value becomes an empty string, which clears the text fields. The cast throws on a
      /// value that is not a string, and the loop variable's cast throws on a key that is not a
      /// string. Either one ends the loop early, and because Hashtable order is undefined, which
      /// keys were already applied is unpredictable.
      /// </summary>
      public void LoadKeyValues(Hashtable table)
      {
         try
         {
            foreach (string key in table.Keys)
            {
               string keyValue = "";
               if (table[key] != null)
               {
                  keyValue = (string)table[key];
               }

               if (key.Equals(Constants.RegKeyUserName))      // user name
               {
                  _username = keyValue;
               }

               if (key.Equals(Constants.RegKeyPassword))      // password
               {
                  _password = keyValue;
               }

               if (key.Equals(Constants.RegKeyHost))        // host
               {
                  _host = keyValue;
               }

               if (key.Equals(Constants.RegKeyPort))      // port
               {
                  ushort port = 0;
                  if (ushort.TryParse(keyValue, out port))
                  {
                     _port = port;
                  }
               }

               if (key.Equals(Constants.RegKeySecured))     // secured
               {
                  bool secured = false;
                  if (bool.TryParse(keyValue, out secured))
                  {
                     _secured = secured;
                  }
               }

               if (key.Equals(Constants.RegKeySaveSettings))     // save settings
               {
                  bool savedSettings = false;
                  if (bool.TryParse(keyValue, out savedSettings))
                  {
                     _saveSettings = savedSettings;
                  }
               }

               if (key.Equals(Constants.RegKeyCurrentVersion))
               {
                  _version = keyValue;
               }
            }
         }
         catch
         {
         }
      }

      #endregion

      /// <summary>
      /// Registry.GetValue returns null when the key or the value name is missing, and this maps
      /// that to "". The string cast throws on other value kinds such as a DWORD, and that
      /// exception ends the caller's load.
      /// </summary>
      private string GetRegValueAsString(string key, string valueName)
      {
         string val = "";
         object obj = Microsoft.Win32.Registry.GetValue(key, valueName, null);

         if (obj != null)
         {
            val = (string)obj;
         }

         return val;
      }
   }
}

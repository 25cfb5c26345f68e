using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace CalviRio
{
    /// <summary>
    /// Helpers for the settings stores (registry keys and XML files), debug output, the event log,
    /// respawning the launcher and restarting services.
    /// </summary>
    public static class WindowsUtility
    {
        #region DllImport
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void OutputDebugString(string _string);
        #endregion

        #region Registry
        /// <summary>
        /// A full key path starts with a hive name, e.g. "HKEY_LOCAL_MACHINE\SOFTWARE\..."; anything
        /// else is a file path.
        /// </summary>
        public static bool IsRegistryPath(string _path)
        {
            string subKeyName;
            return GetRegistryRoot(_path, out subKeyName) != null;
        }

        /// <summary>
        /// Returns the hive of a full key path and the path below it, or null when the path is not
        /// in the registry.
        /// </summary>
        public static RegistryKey GetRegistryRoot(string _path, out string _subKeyName)
        {
            _subKeyName = null;
            if (_path == null)
                return null;

            int pos = _path.IndexOfAny(new char[] { '\\', '/' });
            string hive = (pos < 0) ? _path : _path.Substring(0, pos);
            _subKeyName = (pos < 0) ? "" : _path.Substring(pos + 1);

            switch (hive.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE": return Registry.LocalMachine;
                case "HKEY_CURRENT_USER": return Registry.CurrentUser;
                case "HKEY_CLASSES_ROOT": return Registry.ClassesRoot;
                case "HKEY_USERS": return Registry.Users;
                case "HKEY_CURRENT_CONFIG": return Registry.CurrentConfig;
            }
            _subKeyName = null;
            return null;
        }

        /// <summary>
        /// A string, a string[] for a multi-string, or _default when the key or value is missing.
        /// Value names match without regard to case, as on Windows.
        /// </summary>
        public static object GetRegistryValue(string _path, string _name, object _default)
        {
            try
            {
                using (RegistryKey key = OpenKey(_path, false))
                {
                    string name = (key == null) ? null : FindValueName(key, _name);
                    if (name != null)
                        return key.GetValue(name, _default);
                }
            }
            catch (Exception error)
            {
                OutputDebugString(ToString(error));
            }
            return _default;
        }

        public static bool SetRegistryValue(string _path, string _name, object _value, RegistryValueKind _kind)
        {
            try
            {
                string subKeyName;
                RegistryKey root = GetRegistryRoot(_path, out subKeyName);
                if (root == null)
                    return false;

                using (RegistryKey key = root.CreateSubKey(subKeyName))
                {
                    // An existing value is written under its own spelling, so no twin appears.
                    key.SetValue(FindValueName(key, _name) ?? _name, _value, _kind);
                }
                return true;
            }
            catch (Exception error)
            {
                OutputDebugString(ToString(error));
            }
            return false;
        }

        /// <summary>
        /// A value that is already gone counts as deleted.
        /// </summary>
        public static bool DeleteRegistryValue(string _path, string _name)
        {
            try
            {
                using (RegistryKey key = OpenKey(_path, true))
                {
                    string name = (key == null) ? null : FindValueName(key, _name);
                    if (name != null)
                        key.DeleteValue(name, false);
                }
                return true;
            }
            catch (Exception error)
            {
                OutputDebugString(ToString(error));
            }
            return false;
        }

        /// <summary>
        /// The key's name/value pairs; empty when the key is missing.
        /// </summary>
        public static KeyValuePair<string, object>[] GetRegistryValues(string _path)
        {
            List<KeyValuePair<string, object>> pairs = new List<KeyValuePair<string, object>>();
            try
            {
                using (RegistryKey key = OpenKey(_path, false))
                {
                    if (key != null)
                    {
                        foreach (string name in key.GetValueNames())
                            pairs.Add(new KeyValuePair<string, object>(name, key.GetValue(name)));
                    }
                }
            }
            catch (Exception error)
            {
                OutputDebugString(ToString(error));
            }
            return pairs.ToArray();
        }

        private static RegistryKey OpenKey(string _path, bool _writable)
        {
            string subKeyName;
            RegistryKey root = GetRegistryRoot(_path, out subKeyName);
            return (root == null) ? null : root.OpenSubKey(subKeyName, _writable);
        }

        private static string FindValueName(RegistryKey _key, string _name)
        {
            foreach (string name in _key.GetValueNames())
            {
                if (string.Compare(name, _name, true) == 0)
                    return name;
            }
            return null;
        }
        #endregion

        #region Xml
        /// <summary>
        /// Null when the file is missing or unreadable.
        /// </summary>
        public static XmlDocument LoadXml(string _path)
        {
            try
            {
                if (_path != null && File.Exists(_path))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(_path);
                    return doc;
                }
            }
            catch (Exception error)
            {
                OutputDebugString(ToString(error));
            }
            return null;
        }

        public static XmlNode GetNode(XmlNode _node, string _name)
        {
            return (_node == null) ? null : _node[_name];
        }

        public static string GetValue(XmlNode _node, string _name)
        {
            XmlNode node = GetNode(_node, _name);
            return (node == null) ? null : node.InnerText;
        }

        /// <summary>
        /// Sets the root's child element _key, adding it, and the file with an AppSettings root,
        /// when absent.
        /// </summary>
        public static bool UpdateXmlValue(string _path, string _key, string _value)
        {
            try
            {
                XmlDocument doc = LoadXml(_path);
                if (doc == null)
                {
                    doc = new XmlDocument();
                    doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
                    doc.AppendChild(doc.CreateElement(Constants.RegKeyAppSettings));
                }
                XmlNode node = GetNode(doc.DocumentElement, _key);
                if (node == null)
                    node = doc.DocumentElement.AppendChild(doc.CreateElement(_key));
                node.InnerText = _value;
                doc.Save(_path);
                return true;
            }
            catch (Exception error)
            {
                OutputDebugString(ToString(error));
            }
            return false;
        }

        public static bool RemoveXml(string _path, string _key)
        {
            try
            {
                XmlDocument doc = LoadXml(_path);
                XmlNode node = (doc == null) ? null : GetNode(doc.DocumentElement, _key);
                if (node != null)
                {
                    doc.DocumentElement.RemoveChild(node);
                    doc.Save(_path);
                }
                return true;
            }
            catch (Exception error)
            {
                OutputDebugString(ToString(error));
            }
            return false;
        }
        #endregion

        #region Diagnostics
        /// <summary>
        /// The message, the Data["Message"] a caller set, the type and stack, then each inner
        /// exception the same way.
        /// </summary>
        public static string ToString(Exception _error)
        {
            StringBuilder sb = new StringBuilder();
            for (Exception e = _error; e != null; e = e.InnerException)
            {
                if (e.Data["Message"] != null)
                    sb.AppendLine(e.Data["Message"].ToString());
                sb.AppendLine(e.GetType().FullName + ": " + e.Message);
                sb.AppendLine(e.StackTrace);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A failure to log is not thrown.
        /// </summary>
        public static void WriteToEventLog(string _source, string _message, EventLogEntryType _type, int _id)
        {
            try
            {
                if (!EventLog.SourceExists(_source))
                    EventLog.CreateEventSource(_source, "Application");
                EventLog.WriteEntry(_source, _message, _type, _id);
            }
            catch (Exception error)
            {
                OutputDebugString(ToString(error));
            }
        }
        #endregion

        #region Process
        /// <summary>
        /// Starts the launcher again with its own arguments, less those in _remove, plus those in
        /// _add; either may be null.
        /// </summary>
        public static void ReSpawnProcess(string[] _add, string[] _remove)
        {
            string launcher = Assembly.GetEntryAssembly().Location;
            Process.Start(launcher, GetReSpawnArguments(Environment.GetCommandLineArgs(), launcher, _add, _remove));
        }

        internal static string GetReSpawnArguments(string[] _commandLine, string _launcher, string[] _add, string[] _remove)
        {
            // Under mono-service the command line starts with the host and its options; the
            // launcher's own words follow the launcher's path.
            int first = 1;
            for (int i = 0; i < _commandLine.Length; i++)
            {
                if (string.Compare(Path.GetFileName(_commandLine[i]), Path.GetFileName(_launcher), true) == 0)
                {
                    first = i + 1;
                    break;
                }
            }

            List<string> args = new List<string>();
            for (int i = first; i < _commandLine.Length; i++)
            {
                if (!Array.Exists(_remove ?? new string[0], delegate(string r) { return CalviRioShell.ContainsArg(new string[] { _commandLine[i] }, r); }))
                    args.Add(_commandLine[i]);
            }
            if (_add != null)
                args.AddRange(_add);
            return args.Count == 0 ? "" : "\"" + string.Join("\" \"", args.ToArray()) + "\"";
        }

        /// <summary>
        /// Stops the service, then starts it again, waiting up to _timeout for each. A failure is
        /// sent to the debug output, not thrown.
        /// </summary>
        public static void RestartService(string _name, TimeSpan _timeout)
        {
            try
            {
                using (ServiceController sc = new ServiceController(_name))
                {
                    if (sc.Status != ServiceControllerStatus.Stopped)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, _timeout);
                    }
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, _timeout);
                }
            }
            catch (Exception error)
            {
                error.Data["Message"] = "Unable to restart the service '" + _name + "'.";
                OutputDebugString(ToString(error));
            }
        }
        #endregion
    }
}

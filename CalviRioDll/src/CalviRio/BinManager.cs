/*
 * Maps product modules and dotted "major.minor.build" versions to per-version binary folders
 * recorded in the registry. Most string overloads parse the version with ParseVersion and then
 * call a uint overload. Each module resolves to a registry key: a root chosen by module group,
 * with "\BinManager" appended. Under that key, "ModuleVersion" holds the current version, and each
 * "ModuleBinFolder.M.m.b" value holds a folder name relative to the executing assembly's
 * directory. GetBinFolder returns a folder only if it exists and holds the module's binary, while
 * SetBinFolder stores the relative name and removes other version entries pointing at that folder.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Net.NetworkInformation;


namespace CalviRio
{
    public static class BinManager
    {
        public static bool IsValidVersion(string version)
        {
            uint majorV, minorV, build;
            return ParseVersion(version, out majorV, out minorV, out build);
        }

        public static bool VersionExists(ProductModule module, string version)
        {
            uint majorV, minorV, build;
            if (!ParseVersion(version, out majorV, out minorV, out build))
            {
                return false;
            }
            string folder = GetBinFolder(module, majorV, minorV, build);
            // On top of GetBinFolder's check for the module binary, the folder must also contain
            // at least one *.dll file.
            return folder != null && Directory.Exists(folder) && Directory.GetFiles(folder, "*.dll").Length > 0;
        }

        public static bool ParseVersion(string _version, out uint _majorV, out uint _minorV, out uint _build)
        {
            _majorV = 0;
            _minorV = 0;
            _build = 0;
            string[] parts = _version == null ? null : _version.Split('.');
            if (parts == null || parts.Length < 3
                || !uint.TryParse(parts[0], out _majorV)
                || !uint.TryParse(parts[1], out _minorV)
                || !uint.TryParse(parts[2], out _build))
            {
                return false;
            }
            return true;
        }

        public static string GetCurrentVersion(ProductModule _module)
        {
            string db = getRegistryDbPath(_module);
            // Yields null for a module with no registry path, or when the value is not a string.
            return db == null ? null : WindowsUtility.GetRegistryValue(db, "ModuleVersion", null) as string;
        }

        public static bool GetCurrentVersion(ProductModule _module, out uint _majorV, out uint _minorV, out uint _build)
        {
            string db = getRegistryDbPath(_module);
            string str = db == null ? null : WindowsUtility.GetRegistryValue(db, "ModuleVersion", null) as string;
            // A null string makes ParseVersion return false with all three outputs zero.
            return ParseVersion(str, out _majorV, out _minorV, out _build);
        }

        public static bool SetCurrentVersion(ProductModule _module, string version)
        {
            uint majorV, minorV, build;
            if (!ParseVersion(version, out majorV, out minorV, out build))
            {
                return false;
            }
            return SetCurrentVersion(_module, majorV, minorV, build);
        }

        public static bool SetCurrentVersion(ProductModule _module, uint _majorV, uint _minorV, uint _build)
        {
            string db = getRegistryDbPath(_module);
            // Stored as "M.m.b", so a version with a fourth part loses it when it goes through the
            // string overload.
            return db != null && WindowsUtility.SetRegistryValue(db, "ModuleVersion", _majorV + "." + _minorV + "." + _build, RegistryValueKind.String);
        }

        public static string GetBinFolder(ProductModule _module, uint _majorV, uint _minorV, uint _build)
        {
            string db = getRegistryDbPath(_module);
            string foldername = WindowsUtility.GetRegistryValue(db, String.Format("ModuleBinFolder.{0}.{1}.{2}", _majorV, _minorV, _build), null) as string;
            if (foldername != null)
            {
                foldername = foldername.Trim();
                // An empty trimmed name stays empty and then fails the Directory.Exists check
                // below. A non-empty name is made absolute: for example, "Server" becomes
                // "<assembly directory>\Server".
                if (foldername.Length > 0)
                {
                    foldername = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + foldername;
                }
            }
            // The module's binary name is used as a file search pattern, so a folder without it
            // counts as missing even if it exists.
            if (foldername != null && Directory.Exists(foldername) && Directory.GetFiles(foldername, SolviVel.GetModuleBinaryName(_module)).Length > 0)
            {
                return foldername;
            }
            return null;
        }

        public static string GetBinFolder(ProductModule _module, string version)
        {
            uint majorV, minorV, build;
            if (!ParseVersion(version, out majorV, out minorV, out build))
            {
                return null;
            }
            return GetBinFolder(_module, majorV, minorV, build);
        }

        public static string GetBinFolder(ProductModule _module)
        {
            uint majorV, minorV, build;
            // The parse result is ignored, so a missing or invalid current version looks up the
            // folder for 0.0.0, or for whatever parts were parsed.
            GetCurrentVersion(_module, out majorV, out minorV, out build);
            return GetBinFolder(_module, majorV, minorV, build);
        }

        public static string CreateBinFolder(ProductModule module, string version)
        {
            uint majorV, minorV, build;
            if (!ParseVersion(version, out majorV, out minorV, out build))
            {
                return null;
            }
            return CreateBinFolder(module, majorV, minorV, build);
        }

        public static string CreateBinFolder(ProductModule _module, uint _majorV, uint _minorV, uint _build)
        {
            // A value that is not a named enum member formats as digits, so TryParse succeeds and
            // null is returned. Zero is mapped to "0" so that it is rejected in the same way.
            string moduleName = _module == 0 ? "0" : _module.ToString();
            int moduleID;
            if (int.TryParse(moduleName, out moduleID))
            {
                return null;
            }
            string foldername = GetBinFolder(_module, _majorV, _minorV, _build);
            // A registered folder is absolute because GetBinFolder prefixes the assembly
            // directory. Otherwise the default folder name for the module's group is returned as a
            // path, without being checked or created here.
            if (foldername != null && foldername.Length > 0 
                && Path.IsPathRooted(foldername)
            )
            {
                return foldername;
            }
            foldername = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + getFolderName(_module);
            return foldername;
        }

        public static bool SetBinFolder(ProductModule _module, string _folder, string _version)
        {
            uint majorV, minorV, build;
            if (!ParseVersion(_version, out majorV, out minorV, out build))
            {
                return false;
            }
            return SetBinFolder(_module, _folder, majorV, minorV, build);
        }

        public static bool SetBinFolder(ProductModule _module, string _folder, uint _majorV, uint _minorV, uint _build)
        {
            string basefolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar;
            // The folder must lie directly or deeply under the assembly directory, including the
            // trailing separator; anything else, or null, throws.
            if (_folder == null || !_folder.StartsWith(basefolder))
            {
                throw new ArgumentException();
            }
            // Only the relative part is stored: "<assembly directory>\Agent" is saved as "Agent".
            string foldername = _folder.Substring(basefolder.Length);
            string db = getRegistryDbPath(_module);
            var pairs = WindowsUtility.GetRegistryValues(db);
            // Deletes every ModuleBinFolder entry, for any version, whose value matches this
            // folder ignoring case, so one folder is recorded against only the version written
            // next. The method then returns true without checking the write's result.
            for (int i = 0; i < pairs.Length; ++i)
            {
                if (pairs[i].Key.StartsWith("ModuleBinFolder.", StringComparison.InvariantCultureIgnoreCase) 
                    && String.Compare(foldername, pairs[i].Value as string, true) == 0)
                {
                    WindowsUtility.DeleteRegistryValue(db, pairs[i].Key);
                }
            }
            WindowsUtility.SetRegistryValue(db, String.Format("ModuleBinFolder.{0}.{1}.{2}", _majorV, _minorV, _build), foldername, RegistryValueKind.String);
            return true;
        }

        private static string getFolderName(ProductModule _module)
        {
            // Service and Config modules of the same group share one folder name; any other module
            // uses its enum name.
            switch(_module)
            {
                case ProductModule.PlatformService:
                case ProductModule.PlatformConfig:
                    return "Server";
                case ProductModule.AgentService:
                case ProductModule.AgentConfig:
                    return "Agent";
                case ProductModule.Viewer:
                    return "Studio";
                default:
                    return _module.ToString();
            }
        }

        private static string getRegistryDbPath(ProductModule _module)
        {
            // Same rejection of undefined enum values as in CreateBinFolder, giving null.
            string moduleName = _module == 0 ? "0" : _module.ToString();
            int moduleID;
            if (int.TryParse(moduleName, out moduleID))
            {
                return null;
            }
            string result= "";
            switch (_module)
            {
                case ProductModule.PlatformService:
                case ProductModule.PlatformConfig:
                    result = Constants.RegistryRootPlatform;
                    break;
                case ProductModule.AgentService:
                case ProductModule.AgentConfig:
                    result = Constants.RegistryRootAgent;
                    break;
                case ProductModule.Viewer:
                    result = Constants.RegistryRootLocalMachineViewer;
                    break;
                default:
                    // Named modules outside the three groups get an empty string rather than null,
                    // so callers' null checks do not catch them.
                    return "";
            }
            return result + "\\BinManager";
        }
    }
}

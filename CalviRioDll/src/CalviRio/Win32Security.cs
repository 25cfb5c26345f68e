/*
 * Wraps kernel32 and advapi32 calls and the .NET access-control APIs for four jobs: reading
 * processor and memory facts, waiting on and closing handles, enabling a named privilege in the
 * current process token, and editing or copying protected file-system and registry objects.
 * SetWindowsPrivilege ties the privilege structs, the name constants and the token calls together,
 * and EnableDebugPrivilege and EnableBackupPrivilege are fixed-name shortcuts to it. The Ace
 * methods each read an object's ACL, add one rule and write it back, reporting failure as false.
 * CopyRegistryTree walks a key recursively and uses Contains to decide which destination values to
 * keep.
 */
#pragma warning disable 1591

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace CalviRio
{
	public static class Win32Security
	{
		#region Sdk
		/// <summary>
		/// Sequential layout keeps the field order of the native 64-bit locally unique identifier
		/// that LookupPrivilegeValue fills in: unsigned low half first, then signed high half.
		/// </summary>
		[StructLayoutAttribute(LayoutKind.Sequential)]
		public struct LUID
		{
			public UInt32 LowPart;
			public Int32 HighPart;
		}

		[StructLayoutAttribute(LayoutKind.Sequential)]
		public struct LUID_AND_ATTRIBUTES
		{
			public LUID Luid;
			public UInt32 Attributes;
		}

		/// <summary>
		/// Holds a single LUID_AND_ATTRIBUTES rather than an array, so it can describe only one
		/// privilege; SetWindowsPrivilege sets PrivilegeCount to 1 to match.
		/// </summary>
		[StructLayoutAttribute(LayoutKind.Sequential)]
		public struct TOKEN_PRIVILEGES
		{
			public UInt32 PrivilegeCount;
			public LUID_AND_ATTRIBUTES Privilege;
		}

		/// <summary>
		/// Backed by ushort so wProcessorArchitecture casts straight into it; a value not listed
		/// still casts and gives an unnamed enum value.
		/// </summary>
		public enum ProcessorArchitecture : ushort
		{
		 INTEL		= 0,
		 MIPS		= 1,
		 ALPHA		= 2,
		 PPC		= 3,
		 SHX        = 4,
		 ARM        = 5,
		 IA64       = 6,
		 ALPHA64    = 7,
		 MSIL	    = 8,
		 AMD64      = 9,
		 IA32_ON_WIN64 = 10,
		}

		/// <summary>
		/// Compare the result of WaitForSingleObject or WaitForMultipleObjects with WAIT_TIMEOUT to
		/// tell an elapsed wait from a signalled handle.
		/// </summary>
		internal static uint WAIT_TIMEOUT = 0x00000102;
		internal static uint SE_PRIVILEGE_ENABLED = 0x00000002;
		internal static uint SE_PRIVILEGE_REMOVED = 0x00000004;
		internal static uint TOKEN_QUERY = 0x00000008;
		internal static uint TOKEN_ADJUST_PRIVILEGES = 0x00000020;

		/// <summary>
		/// Names accepted as _privilege by SetWindowsPrivilege, which resolves them to a LUID
		/// through LookupPrivilegeValue.
		/// </summary>
		internal static string SE_CREATE_TOKEN_NAME = "SeCreateTokenPrivilege";
		internal static string SE_ASSIGNPRIMARYTOKEN_NAME = "SeAssignPrimaryTokenPrivilege";
		internal static string SE_LOCK_MEMORY_NAME = "SeLockMemoryPrivilege";
		internal static string SE_INCREASE_QUOTA_NAME = "SeIncreaseQuotaPrivilege";
		internal static string SE_UNSOLICITED_INPUT_NAME = "SeUnsolicitedInputPrivilege";
		internal static string SE_MACHINE_ACCOUNT_NAME = "SeMachineAccountPrivilege";
		internal static string SE_TCB_NAME = "SeTcbPrivilege";
		internal static string SE_SECURITY_NAME = "SeSecurityPrivilege";
		internal static string SE_TAKE_OWNERSHIP_NAME = "SeTakeOwnershipPrivilege";
		internal static string SE_LOAD_DRIVER_NAME = "SeLoadDriverPrivilege";
		internal static string SE_SYSTEM_PROFILE_NAME = "SeSystemProfilePrivilege";
		internal static string SE_SYSTEMTIME_NAME = "SeSystemtimePrivilege";
		internal static string SE_PROF_SINGLE_PROCESS_NAME = "SeProfileSingleProcessPrivilege";
		internal static string SE_INC_BASE_PRIORITY_NAME = "SeIncreaseBasePriorityPrivilege";
		internal static string SE_CREATE_PAGEFILE_NAME = "SeCreatePagefilePrivilege";
		internal static string SE_CREATE_PERMANENT_NAME = "SeCreatePermanentPrivilege";
		internal static string SE_BACKUP_NAME = "SeBackupPrivilege";
		internal static string SE_RESTORE_NAME = "SeRestorePrivilege";
		internal static string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
		internal static string SE_DEBUG_NAME = "SeDebugPrivilege";
		internal static string SE_AUDIT_NAME = "SeAuditPrivilege";
		internal static string SE_SYSTEM_ENVIRONMENT_NAME = "SeSystemEnvironmentPrivilege";
		internal static string SE_CHANGE_NOTIFY_NAME = "SeChangeNotifyPrivilege";
		internal static string SE_REMOTE_SHUTDOWN_NAME = "SeRemoteShutdownPrivilege";
		internal static string SE_UNDOCK_NAME = "SeUndockPrivilege";
		internal static string SE_SYNC_AGENT_NAME = "SeSyncAgentPrivilege";
		internal static string SE_ENABLE_DELEGATION_NAME = "SeEnableDelegationPrivilege";
		internal static string SE_MANAGE_VOLUME_NAME = "SeManageVolumePrivilege";
		internal static string SE_IMPERSONATE_NAME = "SeImpersonatePrivilege";
		internal static string SE_CREATE_GLOBAL_NAME = "SeCreateGlobalPrivilege";

		#region Windows SystemInfo
		/// <summary>
		/// Mirrors the native SYSTEM_INFO field by field; the IntPtr fields make the struct size
		/// follow the process bitness, so the layout matches in 32- and 64-bit processes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct WindowsSystemInfo
		{
			public ushort wProcessorArchitecture;
			public ushort wReserved;
			public uint dwPageSize;
			public IntPtr lpMinimumApplicationAddress;
			public IntPtr lpMaximumApplicationAddress;
			public IntPtr dwActiveProcessorMask;
			public uint dwNumberOfProcessors;
			public uint dwProcessorType;
			public uint dwAllocationGranularity;
			public ushort wProcessorLevel;
			public ushort wProcessorRevision;
		}

		[DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		internal static extern void GetSystemInfo([In, Out] ref WindowsSystemInfo _windowsSystemInfo);

		public struct SystemInfo
		{
			public ProcessorArchitecture ProcessorArchitecture;
			public uint PageSize;
			public uint NumberOfProcessors;
			public uint AllocationGranularity;
		}

		/// <summary>
		/// The ref argument selects the native overload; the native call returns nothing, so there
		/// is no error to check, and only four of its fields are copied into the managed result.
		/// </summary>
		public static SystemInfo GetSystemInfo()
		{
			WindowsSystemInfo windowsSystemInfo = new WindowsSystemInfo();

			SystemInfo systemInfo = new SystemInfo();

			GetSystemInfo (ref windowsSystemInfo);

			systemInfo.ProcessorArchitecture = (ProcessorArchitecture)windowsSystemInfo.wProcessorArchitecture;
			systemInfo.PageSize = windowsSystemInfo.dwPageSize;
			systemInfo.NumberOfProcessors = windowsSystemInfo.dwNumberOfProcessors;
			systemInfo.AllocationGranularity = windowsSystemInfo.dwAllocationGranularity;

			return systemInfo;
		}
		#endregion

		#region Wait
		[DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern uint WaitForSingleObject ([In] IntPtr _handle, [In] int _milliSeconds);

		/// <summary>
		/// _nCount gives how many entries of _handle the call reads, and a nonzero _bWaitAll waits
		/// for all of them rather than any one.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern uint WaitForMultipleObjects ([In] uint _nCount, [In] IntPtr[] _handle, [In] uint _bWaitAll, [In] int _milliSeconds);

		[DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		internal static extern bool CloseHandle([In] IntPtr _handle);
		#endregion

		#region Privilege
		[DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode, ExactSpelling=true)]
		internal static extern IntPtr GetCurrentProcess ();

		[DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Unicode, ExactSpelling=true)]
		internal static extern bool OpenProcessToken ([In] IntPtr _processToken, [In] TokenAccessLevels _desiredAccess, [In, Out] ref IntPtr _tokenHandle);

		[DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		internal static extern bool LookupPrivilegeValue ([In] string _systemName, [In] string _name, [In, Out] ref LUID _tokenHandle);

		[DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Unicode, ExactSpelling=true)]
		internal static extern bool AdjustTokenPrivileges ([In] IntPtr _tokenHandle, [In] bool _disableAllPrivileges, [In] ref TOKEN_PRIVILEGES _newState, [In] uint _bufferSize, [In, Out] ref TOKEN_PRIVILEGES _prevState, [In, Out] ref uint _returnLength);

		/// <summary>
		/// Opens the current process token for query and adjust, resolves the name to a LUID on the
		/// local system (null system name), builds a one-entry privilege list with the given
		/// attributes and applies it. Returns true when AdjustTokenPrivileges reports success; for
		/// example EnableDebugPrivilege passes SE_DEBUG_NAME with SE_PRIVILEGE_ENABLED.
		/// </summary>
		public static bool SetWindowsPrivilege (string _privilege, uint _attributes)
		{
			TOKEN_PRIVILEGES tokenPrivileges = new TOKEN_PRIVILEGES ();

			TOKEN_PRIVILEGES prevState = new TOKEN_PRIVILEGES ();

			IntPtr processToken = IntPtr.Zero;
			// The struct size is passed as the length of the prevState buffer; prevStateSize is
			// the return length the API writes back through its ref parameter.
			uint tokenPrivilegesSize = (uint)Marshal.SizeOf (typeof(TOKEN_PRIVILEGES));
			uint prevStateSize = tokenPrivilegesSize;

			try
			{
				// The && means the lookup runs only after the token opened; a failed lookup skips
				// the adjust and ends with false.
				if (OpenProcessToken (GetCurrentProcess(), TokenAccessLevels.Query | TokenAccessLevels.AdjustPrivileges, ref processToken) &&
					LookupPrivilegeValue (null, _privilege, ref tokenPrivileges.Privilege.Luid))
				{
					tokenPrivileges.PrivilegeCount = 1;
					tokenPrivileges.Privilege.Attributes = _attributes;

					// prevState receives the attributes the privilege had before the change.
					prevState.PrivilegeCount = 1;
					prevState.Privilege.Luid = tokenPrivileges.Privilege.Luid;

					if (AdjustTokenPrivileges (processToken, false, ref tokenPrivileges, tokenPrivilegesSize, ref prevState, ref prevStateSize))
					{
						return true;
					}
				}
			}
			finally
			{
				// Runs on the early return true as well, so the token handle is closed on every
				// path.
				CloseHandle (processToken);
			}

			return false;
		}

		public static bool EnableDebugPrivilege ()
		{
			return SetWindowsPrivilege (SE_DEBUG_NAME, SE_PRIVILEGE_ENABLED);
		}

		public static bool EnableBackupPrivilege ()
		{
			return SetWindowsPrivilege (SE_BACKUP_NAME, SE_PRIVILEGE_ENABLED);
		}
		#endregion

		#region Permissions
		/// <summary>
		/// A missing or empty path returns false without touching the ACL; any exception while
		/// reading, merging or writing the security descriptor also yields false.
		/// </summary>
		public static bool AddFileAce (string _file, FileSystemAccessRule _ace)
		{
			if (_file == null || _file.Length == 0 || !File.Exists (_file))
				return false;
		
			try
			{
				FileSecurity security = File.GetAccessControl (_file);

				security.AddAccessRule (_ace);

				File.SetAccessControl (_file, security);

				return true;
			}
			catch
			{}

			return false;
		}

		/// <summary>
		/// Same read, add, write sequence as AddFileAce, using DirectorySecurity for folders.
		/// </summary>
		public static bool AddFolderAce (string _folder, FileSystemAccessRule _ace)
		{
			if (_folder == null || _folder.Length == 0 || !Directory.Exists (_folder))
				return false;
		
			try
			{
				DirectorySecurity security = Directory.GetAccessControl (_folder);

				security.AddAccessRule (_ace);

				Directory.SetAccessControl (_folder, security);

				return true;
			}
			catch
			{}

			return false;
		}

		/// <summary>
		/// The subkey is opened writable so the ACL can be written; a missing subkey gives null and
		/// false, and any exception, including a null _regKey, is caught and also yields false.
		/// </summary>
		public static bool AddRegistryAce (RegistryKey _regKey, string _subKey, RegistryAccessRule _ace)
		{
			RegistryKey subKey = null;

			try
			{
				subKey = _regKey.OpenSubKey (_subKey, true);

				if (subKey != null)
				{
					RegistrySecurity security = subKey.GetAccessControl ();

					security.AddAccessRule (_ace);

					subKey.SetAccessControl (security);

					return true;
				}
			}
			catch{}
			finally
			{
				if (subKey != null)
					subKey.Close ();
			}

			return false;
		}
		#endregion

		#region Registry
		/// <summary>
		/// Compares case-insensitively, so "Path" and "PATH" count as the same value name; a null
		/// list finds nothing.
		/// </summary>
		static private bool Contains (string[] _list, string _find)
		{
			if (_list != null)
			{
				for (int i = 0; i < _list.Length; ++i)
				{
					if (string.Compare (_list[i], _find, true) == 0)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Recursively copies values and subkeys. With _override false, values already present at
		/// the destination keep their data. Returns false only when the arguments are empty or the
		/// source cannot be opened.
		/// </summary>
		public static bool CopyRegistryTree (RegistryKey _srcRegKey, string _srcSubKey, RegistryKey _destRegKey, string _destSubKey, bool _override)
		{
			RegistryKey srcSubKey = null;
			RegistryKey destSubKey = null;
			
			// Checks come before any key is opened, so invalid input returns false with nothing to
			// close.
			if (_srcRegKey == null || _srcSubKey == null || _srcSubKey.Length == 0 ||
				_destRegKey == null || _destSubKey == null || _destSubKey.Length == 0)
				return false;

			// The source is opened without write access, since it is only read from.
			srcSubKey = _srcRegKey.OpenSubKey (_srcSubKey, RegistryKeyPermissionCheck.Default);

			if (srcSubKey == null)
				return false;

			try
			{
				// Returning true here leaves the destination untouched while still reporting
				// success to the caller.
				if (srcSubKey.Name.IndexOf(@"\Wow6432Node\Wow6432Node\Wow6432Node", StringComparison.OrdinalIgnoreCase) > 0)
					return true; // Do not create recursive keys (this is a api bug that registry does not accept the 3th level of Wow6432 keys)

				// CreateSubKey opens the key if it already exists, so repeated copies merge into
				// the same destination.
				destSubKey = _destRegKey.CreateSubKey (_destSubKey, RegistryKeyPermissionCheck.Default);

				if (destSubKey != null)
				{
					// The ACL read from the source key is applied to the destination key before
					// values are copied.
					destSubKey.SetAccessControl (srcSubKey.GetAccessControl ());

					// The destination names are read once before the loop. Example: source has
					// "Mode" and "Path", destination has "path"; with _override false only "Mode"
					// is written, because Contains matches "path".
					string[] srcValueNames = srcSubKey.GetValueNames ();
					string[] destValueNames = destSubKey.GetValueNames ();

					for (int x = 0; x < srcValueNames.Length; ++x)
					{
						if (_override || !Contains (destValueNames, srcValueNames[x]))
							destSubKey.SetValue (srcValueNames[x], srcSubKey.GetValue (srcValueNames[x], null, RegistryValueOptions.DoNotExpandEnvironmentNames), srcSubKey.GetValueKind (srcValueNames[x]));
					}

					string[] srcSubKeys = srcSubKey.GetSubKeyNames ();

					for (int x = 0; x < srcSubKeys.Length; ++x)
					{
						// Subkeys that cannot be copied are skipped
						try 
						{
							// Each child keeps its own name at the destination, so the tree shape
							// is reproduced; the child's boolean result is not used.
							CopyRegistryTree (srcSubKey, srcSubKeys[x], destSubKey, srcSubKeys[x], _override);
						}
						catch {}
					}
				}
			}
			finally
			{
				// destSubKey is null when CreateSubKey returned null or was never reached;
				// srcSubKey is non-null by this point.
				if (destSubKey != null)
					destSubKey.Close ();

				srcSubKey.Close ();
			}

			// Also reached when CreateSubKey returned null, so true can mean nothing was copied.
			return true;
		}
		#endregion
		#endregion
	}
}

/*
 * Wraps the Setupapi SetupIterateCabinetW call to either list or extract the files in a Microsoft
 * cabinet. The three public entry points all funnel into processCabFile, which builds an
 * MSCabCbContext holding the operation, target folder and chosen-file pairs. That context is
 * passed to native code as a GCHandle pointer, and MSCabFileCallback receives it on each
 * notification. The handle is freed once iteration returns, and the MSCabFileInfo records gathered
 * in the context become the output array.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Security.Principal;

namespace NordaTor
{
	#region "Microsoft Cabinet File Format Helper Library"

	/// <summary>
	/// One cabinet entry as collected during enumeration, pairing its path inside the cabinet with
	/// its uncompressed size.
	/// </summary>
	public sealed class MSCabFileInfo
	{
		// Fields
		public string PathName;
		public uint Size;

		// Methods
		public MSCabFileInfo(string _pathName, uint _size)
		{
			PathName=_pathName;
			Size=_size;
		}
	}

	public sealed partial class MSCab
	{
		// Nested Types
		internal delegate uint CabFileCallback(IntPtr _context, uint _notification, IntPtr _param1, IntPtr _param2);

		/// <summary>
		/// Per-call state shared between processCabFile and the native callback through a GCHandle,
		/// so every iteration gets its own context and result list.
		/// </summary>
		private sealed class MSCabCbContext
		{
			// Methods
			public MSCabCbContext( MSCabOp _op, string _targetFolder, KeyValuePair<string, string>[] _files )
			{
				Op=_op;
				TargetFolder=_targetFolder;
				Files=_files;
				FileInfo=new List<MSCabFileInfo>();
				if ( ( Files!=null )&&
						( Files.Length>0 ) )
				{
					// Sorts the pairs by Key ignoring case, the same comparison BinarySearch uses;
					// if the two orderings differed, lookups could miss keys that are present.
					Array.Sort<KeyValuePair<string, string>>( Files, delegate(KeyValuePair<string, string> _l, KeyValuePair<string, string> _r)
					{
						return string.Compare( _l.Key, _r.Key, true );
					} );
				}
			}

			// Fields
			public List<MSCabFileInfo> FileInfo;

			public MSCabOp Op;
			public string TargetFolder;
			public KeyValuePair<string, string>[] Files;
		}

		private enum MSCabOp
		{
			EnumFile,
			Extract
		}

		/// <summary>
		/// The Pack=1 and Pack=8 structs declare the same fields and differ only in alignment
		/// padding. FullTargetName is an inline buffer of 260 UTF-16 characters.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, Pack=1 )]
		internal struct FILE_IN_CABINET_INFO_PACK1
		{
      public unsafe char* NameInCabinet;
			public uint FileSize;
			public uint Win32Error;
			public short DosDate;
			public short DosTime;
			public short DosAttribs;
			public unsafe fixed char FullTargetName[260];
		}

		[StructLayout( LayoutKind.Sequential, Pack=8 )]
		internal struct FILE_IN_CABINET_INFO_PACK8
		{
      public unsafe char* NameInCabinet;
			public uint FileSize;
			public uint Win32Error;
			public short DosDate;
			public short DosTime;
			public short DosAttribs;
			public unsafe fixed char FullTargetName[260];
		}

		// Constants
		private const int FILEOP_COPY = 0;

		private const int FILEOP_RENAME = 1;

		private const int FILEOP_DELETE = 2;

		private const int FILEOP_BACKUP = 3;

		/// <summary>
		/// These are callback return codes, not operation codes, so FILEOP_ABORT sharing 0 with
		/// FILEOP_COPY, and FILEOP_DOIT sharing 1 with FILEOP_RETRY, causes no clash.
		/// </summary>
		private const int FILEOP_ABORT = 0;

		private const int FILEOP_DOIT = 1;

		private const int FILEOP_SKIP = 2;

		private const int FILEOP_RETRY = 1;

		private const int FILEOP_NEWPATH = 4;

		private const int SPFILENOTIFY_STARTQUEUE = 1;

		private const int SPFILENOTIFY_ENDQUEUE = 2;

		private const int SPFILENOTIFY_STARTSUBQUEUE = 3;

		private const int SPFILENOTIFY_ENDSUBQUEUE = 4;

		private const int SPFILENOTIFY_STARTDELETE = 5;

		private const int SPFILENOTIFY_ENDDELETE = 6;

		private const int SPFILENOTIFY_DELETEERROR = 7;

		private const int SPFILENOTIFY_STARTRENAME = 8;

		private const int SPFILENOTIFY_ENDRENAME = 9;

		private const int SPFILENOTIFY_RENAMEERROR = 10;

		private const int SPFILENOTIFY_STARTCOPY = 0xb;

		private const int SPFILENOTIFY_ENDCOPY = 0xc;

		private const int SPFILENOTIFY_COPYERROR = 13;

		private const int SPFILENOTIFY_NEEDMEDIA = 14;

		private const int SPFILENOTIFY_QUEUESCAN = 15;

		/// <summary>
		/// Of these notification codes, CABINETINFO, FILEINCABINET, NEEDNEWCABINET and
		/// FILEEXTRACTED are the ones raised while iterating a cabinet.
		/// </summary>
		private const int SPFILENOTIFY_CABINETINFO = 0x10;

		private const int SPFILENOTIFY_FILEINCABINET = 0x11;

		private const int SPFILENOTIFY_NEEDNEWCABINET = 0x12;

		private const int SPFILENOTIFY_FILEEXTRACTED = 0x13;

		private const int SPFILENOTIFY_FILEOPDELAYED = 20;

		private const int SPFILENOTIFY_STARTBACKUP = 0x15;

		private const int SPFILENOTIFY_BACKUPERROR = 0x16;

		private const int SPFILENOTIFY_ENDBACKUP = 0x17;

		private const int SPFILENOTIFY_QUEUESCAN_EX = 0x18;

		private const int SPFILENOTIFY_STARTREGISTRATION = 0x19;

		private const int SPFILENOTIFY_ENDREGISTRATION = 0x20;


		/// <summary>
		/// Runs synchronously, invoking the callback once per notification with the context
		/// pointer. It returns nonzero on success.
		/// </summary>
		[DllImport( "Setupapi.dll", CharSet=CharSet.Unicode )]
    internal static extern uint SetupIterateCabinetW([In] string _cabFile, [In] uint _dwReserved, [In] CabFileCallback _callback, [In] IntPtr _callbackContext);

		// Methods
		public static bool ExtractCabFile( string _cabFile, string _toFolder )
		{
			// The out array is required by processCabFile's signature but is not needed when
			// extracting.
			MSCabFileInfo[] fileInfo;
			return processCabFile( _cabFile, _toFolder, MSCabOp.Extract, null, out fileInfo );
		}

		public static bool ExtractCabFile( string _cabFile, KeyValuePair<string, string>[] _chosenFiles )
		{
			MSCabFileInfo[] fileInfo;
			// No target folder is passed here; the chosen pairs are stored in the context instead.
			return processCabFile( _cabFile, null, MSCabOp.Extract, _chosenFiles, out fileInfo );
		}

		public static MSCabFileInfo[] EnumCabContent( string _cabFile )
		{
			MSCabFileInfo[] fileInfo;
			// The success flag is ignored, so a failed iteration returns whatever records were
			// gathered, possibly an empty array, rather than null.
			MSCab.processCabFile( _cabFile, null, MSCabOp.EnumFile, null, out fileInfo );
			return fileInfo;
		}

		private static bool processCabFile( string _cabFile, string _toFolder, MSCabOp _op, KeyValuePair<string, string>[] _chosenFiles, out MSCabFileInfo[] _fileInfo )
		{
			CabFileCallback callback=MSCabFileCallback;
			GCHandle callbackContext=default(GCHandle);
			MSCabCbContext ctx=new MSCabCbContext( _op, _toFolder, _chosenFiles );
			_fileInfo=null;
			// The handle roots the context while native code holds only its IntPtr value.
			callbackContext=GCHandle.Alloc( ctx );
			bool result;
			try
			{
				// The delegate stays referenced through this call because it is passed as an
				// argument for the call's whole duration.
				result= (SetupIterateCabinetW( _cabFile, 0, callback, (IntPtr)callbackContext )!=0);
			}
			finally
			{
				// Freeing in finally releases the handle even if the P/Invoke throws.
				if ( callbackContext.IsAllocated )
				{
					callbackContext.Free();
				}
			}
			// Filled from the context even when result is false, so the caller may receive a
			// partial list.
			_fileInfo=ctx.FileInfo.ToArray();
			return result;
		}

		private static int BinarySearch( KeyValuePair<string, string>[] _list, string _key )
		{
			int low=0;
			int high=_list.Length-1;
			int mid=0;
			while ( low<=high )
			{
				// Addition binds tighter than >>, so this computes (low+high)>>1.
				mid=low+high>>1;
				int cmp=string.Compare( _list[ mid ].Key, _key, true );
				if ( cmp==0 )
				{
					return mid;
				}
				if ( cmp>0 )
				{
					high=mid-1;
					continue;
				}
				
				low=mid+1;
			}
			// Returns the bitwise complement of the insertion point. For keys ["a","c"] and search
			// "b", low becomes 1 and ~1 = -2.
			return ~low;
		}
	}
	#endregion
}

using System;
using System.Xml.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Security;
using System.Windows.Forms;

namespace NordaTor.Internal
{
	/// <summary>
	/// Intended for use in a using block; Dispose puts back the cursor that was current when the
	/// object was created.
	/// </summary>
	public class PtWaitCursor : IDisposable
	{
		private Cursor _cursor = null;

		/// <summary>
		/// Shows the wait cursor until this object is disposed
		/// </summary>
		public PtWaitCursor()
		{
			_cursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
		}

		/// <summary>
		/// Restore the current Cursor to its status when we constructed this object
		/// </summary>
		public void Dispose()
		{
			Cursor.Current = _cursor;
		}
	}
}

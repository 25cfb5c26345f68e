/*
 * Shows a server selection dialog and, only when the user confirms with OK, prints the chosen
 * server, its authentication type and each returned database's name, table count and two flags.
 */
using System;
using System.Windows.Forms;
using DbAdmin;
using PtCoreServer.Store.SqlServer;

namespace DbAdminExample
{
  /// <summary>
  /// Asks for a server with SqlServerSelectDialog and prints its databases.
  /// </summary>
  internal static class Program
  {
    /// <summary>
    /// Windows Forms dialogs need a single-threaded apartment thread.
    /// </summary>
    [STAThread]
    private static void Main()
    {
      Application.EnableVisualStyles();
      using (SqlServerSelectDialog dialog = new SqlServerSelectDialog())
      {
        if (dialog.ShowDialog() != DialogResult.OK)
        {
          // Any result other than OK ends here, so no connection info is read.
          Console.WriteLine("Cancelled.");
          return;
        }

        string server, login, password;
        SqlServerAuthType authType;
        DatabaseInfoCollection databases;
        // Read inside the using block, before the dialog is disposed.
        dialog.GetConnectionInfo(out server, out authType, out login, out password, out databases);
        Console.WriteLine("Server: {0}", server);
        Console.WriteLine("Authentication: {0}", authType);
        foreach (DatabaseInfo db in databases)
        {
          Console.WriteLine("  {0}: {1} tables, system={2}, product tables={3}",
            db.Name, db.TableCount, db.IsSystemObject, db.ContainsPerspectiveTables);
        }
      }
    }
  }
}

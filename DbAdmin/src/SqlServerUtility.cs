using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;
using PtCoreServer.Store.SqlServer;
using DbProvider = CalviRio.ServerConfiguration.DbProvider;
using System.Windows.Forms;

namespace DbAdmin
{
  /// <summary>
  /// This utility class contains methods that can be used for SQL Server management
  /// </summary>
  public class SqlServerUtility
  {
    #region Public static methods
    /// <summary>
    /// Validate SQL Server instance by attempting to connect to the server. If successful, fills the passed-in
    /// collection with database names.
    /// </summary>
    /// <param name="serverName">SQL Server instance name</param>
    /// <param name="authType">Authentication type; Server or Windows</param>
    /// <param name="login">Login</param>
    /// <param name="password">Password</param>
    /// <param name="databaseInfoList">List of database information objects. This method creates a new list before adding to it.</param>
    /// <param name="errorMessage">If error occurred (including validation failure), this will contain the error messages</param>
    /// <returns>True if validation succeeded; false if any error occured.</returns>
    public static bool ValidateSqlServer(string serverName, SqlServerAuthType authType, string login,
      string password, out string errorMessage, out DatabaseInfoCollection databaseInfoList)
    {
      // Both out parameters are assigned before the try, so callers get an empty message and an
      // empty list even when the connection fails.
      errorMessage = string.Empty;

      // Clear the storage list
      databaseInfoList = new DatabaseInfoCollection();

      // Assume failure
      bool retVal = false;
      Server server = null;

      // Any exception is caught below, so this method never throws; failure only shows as false
      // plus errorMessage.
      try
      {
        // Create the server
        server = new Server(serverName);

        // Set the connection settings. We're getting everything up front, thus NonPooledConnection = true
        server.ConnectionContext.NonPooledConnection = true;
        if (authType == SqlServerAuthType.Windows)
        {
          server.ConnectionContext.LoginSecure = true;
        }
        else
        {
          server.ConnectionContext.LoginSecure = false;
          server.ConnectionContext.Login = login;
          server.ConnectionContext.Password = password;
        }

        // Connect
        server.ConnectionContext.Connect();

        // If we got here, the connection is successful; now determine if valid PerspectivePoint databases are present and get their
        // names for the selection list
        foreach (Database db in server.Databases)
        {
          // A database that throws ExecutionFailureException while its tables are read is left out
          // of the list, and the loop goes on with the next one.
          try
          {
            // Check for PerspectivePoint-specific tables
            bool containsPerspectiveTables = false;
            // An empty database gets false without five separate table lookups.
            if (db.Tables.Count > 0)
            {
              containsPerspectiveTables =
                  db.Tables.Contains("DbConfig") &&
                  db.Tables.Contains("Site") &&
                  db.Tables.Contains("Agent") &&
                  db.Tables.Contains("Device") &&
                  db.Tables.Contains("Policy");
            }

            // Only databases whose tables could be read reach this line, so the list can hold
            // fewer entries than the server has databases.
            databaseInfoList.Add(new DatabaseInfo(db.Name, db.Tables.Count, db.IsSystemObject, containsPerspectiveTables));
          }
          catch (ExecutionFailureException)
          {
            // Database is not available
          }
        } // foreach

        // Close the connection
        server.ConnectionContext.Disconnect();

        // If we got here, connection validation was a success
        retVal = true;
      }
      catch (ConnectionFailureException ex)
      {
        // For a failed connection the SQL Server reason is in the inner exception, so it is
        // preferred over the wrapper's message.
        if (ex.InnerException != null)
        {
          errorMessage = ex.InnerException.Message; // when connection fails, the innerexception has the real error from SQL server
        }
        else
        {
          errorMessage = ex.Message;
        }
      }
      catch (Exception ex)
      {
        // Only one level of inner exception is read; a deeper cause is not reported.
        if (ex.InnerException != null)
        {
          errorMessage = ex.InnerException.Message;
        }
        else
        {
          errorMessage = ex.Message;
        }
      }
      finally
      {
        // The non-pooled connection is closed on every path.
        if (server != null)
        {
          server.ConnectionContext.Disconnect();
        }
      }

      // Return results
      return retVal;
    }
    #endregion
  }
}

// Stand-in for SMO over MariaDB: the connection settings of a Server, reached through MySqlConnector.
using System;
using MySqlConnector;

namespace Microsoft.SqlServer.Management.Common
{
  /// <summary>
  /// Connection settings and the open connection of a <c>Server</c>.
  /// </summary>
  public class ServerConnection
  {
    #region Private fields
    private const string LocalSocket = "/run/mysqld/mysqld.sock";
    private readonly string mServerName;
    private MySqlConnection mConnection;
    #endregion

    #region Public properties
    /// <summary>True to open a connection outside the pool.</summary>
    public bool NonPooledConnection { get; set; }

    /// <summary>True for Windows authentication: the OS user's own identity over the local socket.</summary>
    public bool LoginSecure { get; set; }

    /// <summary>Login for SQL Server authentication.</summary>
    public string Login { get; set; }

    /// <summary>Password for SQL Server authentication.</summary>
    public string Password { get; set; }
    #endregion

    internal ServerConnection(string serverName)
    {
      mServerName = serverName;
      LoginSecure = true;
    }

    /// <summary>The open connection, for the Smo stand-in's own queries.</summary>
    internal MySqlConnection Connection
    {
      get { return mConnection; }
    }

    #region Public methods
    /// <summary>
    /// Opens the connection; throws ConnectionFailureException with the server's error inside.
    /// </summary>
    public void Connect()
    {
      MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder();
      if (LoginSecure)
      {
        // unix_socket login: MariaDB accepts the OS user connected to the local socket.
        csb.Server = LocalSocket;
        csb.ConnectionProtocol = MySqlConnectionProtocol.UnixSocket;
        csb.UserID = Environment.UserName;
      }
      else
      {
        // "host,port" gives a port; a "\instance" part is dropped.
        string host = mServerName.Trim();
        int comma = host.IndexOf(',');
        if (comma >= 0)
        {
          csb.Port = uint.Parse(host.Substring(comma + 1).Trim());
          host = host.Substring(0, comma);
        }
        int slash = host.IndexOf('\\');
        if (slash >= 0)
        {
          host = host.Substring(0, slash);
        }
        csb.Server = host;
        csb.UserID = Login;
        csb.Password = Password;
      }
      csb.Pooling = !NonPooledConnection;

      MySqlConnection connection = new MySqlConnection(csb.ConnectionString);
      try
      {
        connection.Open();
      }
      catch (MySqlException ex)
      {
        connection.Dispose();
        throw new ConnectionFailureException(string.Format("Failed to connect to server {0}.", mServerName), ex);
      }
      mConnection = connection;
    }

    /// <summary>
    /// Closes the connection.
    /// </summary>
    public void Disconnect()
    {
      if (mConnection != null)
      {
        mConnection.Dispose();
        mConnection = null;
      }
    }
    #endregion
  }

  /// <summary>
  /// Thrown when a connection cannot be opened; InnerException holds the server's own error.
  /// </summary>
  public class ConnectionFailureException : Exception
  {
    public ConnectionFailureException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}

// Stand-in for SMO over MariaDB: a server, its databases and their tables, read from information_schema.
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Management.Common;
using MySqlConnector;

namespace Microsoft.SqlServer.Management.Smo
{
  /// <summary>
  /// A database server.
  /// </summary>
  public class Server
  {
    private readonly ServerConnection mConnectionContext;

    /// <summary>
    /// Server name: the host, with an optional ",port" or "\instance" part.
    /// </summary>
    public Server(string name)
    {
      mConnectionContext = new ServerConnection(name);
    }

    /// <summary>Connection settings; Connect() before reading Databases.</summary>
    public ServerConnection ConnectionContext
    {
      get { return mConnectionContext; }
    }

    /// <summary>The server's databases, read on each call.</summary>
    public IEnumerable<Database> Databases
    {
      get
      {
        List<Database> databases = new List<Database>();
        foreach (string name in Query(mConnectionContext, "SELECT schema_name FROM information_schema.schemata ORDER BY schema_name", null))
        {
          databases.Add(new Database(mConnectionContext, name));
        }
        return databases;
      }
    }

    /// <summary>
    /// Runs a query with an optional @db parameter and returns its first column.
    /// </summary>
    internal static List<string> Query(ServerConnection context, string sql, string db)
    {
      List<string> values = new List<string>();
      using (MySqlCommand command = new MySqlCommand(sql, context.Connection))
      {
        if (db != null)
        {
          command.Parameters.AddWithValue("@db", db);
        }
        using (MySqlDataReader reader = command.ExecuteReader())
        {
          while (reader.Read())
          {
            values.Add(reader.GetString(0));
          }
        }
      }
      return values;
    }
  }

  /// <summary>
  /// A database on the server.
  /// </summary>
  public class Database
  {
    private static readonly string[] SystemDatabases = { "information_schema", "mysql", "performance_schema", "sys" };
    private readonly ServerConnection mConnectionContext;
    private TableCollection mTables;

    internal Database(ServerConnection connectionContext, string name)
    {
      mConnectionContext = connectionContext;
      Name = name;
    }

    /// <summary>Database name.</summary>
    public string Name { get; private set; }

    /// <summary>True for the server's own databases.</summary>
    public bool IsSystemObject
    {
      get { return Array.IndexOf(SystemDatabases, Name) >= 0; }
    }

    /// <summary>The database's tables (views left out), read once; throws ExecutionFailureException.</summary>
    public TableCollection Tables
    {
      get
      {
        if (mTables == null)
        {
          try
          {
            mTables = new TableCollection(Server.Query(mConnectionContext,
              "SELECT table_name FROM information_schema.tables WHERE table_schema = @db AND table_type <> 'VIEW'", Name));
          }
          catch (MySqlException ex)
          {
            throw new ExecutionFailureException(string.Format("Failed to read the tables of database {0}.", Name), ex);
          }
        }
        return mTables;
      }
    }
  }

  /// <summary>
  /// The table names of a database; names compare without regard to case.
  /// </summary>
  public class TableCollection
  {
    private readonly List<string> mNames;

    internal TableCollection(List<string> names)
    {
      mNames = names;
    }

    /// <summary>Number of tables.</summary>
    public int Count
    {
      get { return mNames.Count; }
    }

    /// <summary>True if a table of that name exists.</summary>
    public bool Contains(string name)
    {
      return mNames.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
    }
  }

  /// <summary>
  /// Thrown when a query on the server fails.
  /// </summary>
  public class ExecutionFailureException : Exception
  {
    public ExecutionFailureException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}

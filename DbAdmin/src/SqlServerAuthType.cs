namespace PtCoreServer.Store.SqlServer
{
  /// <summary>
  /// Authentication used to connect to SQL Server
  /// </summary>
  public enum SqlServerAuthType
  {
    /// <summary>
    /// The current Windows user's own identity
    /// </summary>
    Windows,

    /// <summary>
    /// A SQL Server login and password
    /// </summary>
    Sql
  }
}

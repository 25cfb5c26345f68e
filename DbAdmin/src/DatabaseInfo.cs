using Microsoft.SqlServer.Management.Smo;

namespace DbAdmin
{
  /// <summary>
  /// This class represents a single database's information
  /// </summary>
  public class DatabaseInfo
  {
    #region Public instance fields
    /// <summary>
    /// Indicates the database name
    /// </summary>
    public string Name;

    /// <summary>
    /// Indicates the number of tables in the database
    /// </summary>
    public int TableCount;

    /// <summary>
    /// Indicates whether the database contains only system objects
    /// </summary>
    public bool IsSystemObject;

    /// <summary>
    /// Indicates whether the database contains a PerspectivePoint-specific core DB tables such as "Site"
    /// </summary>
    public bool ContainsPerspectiveTables;

    #endregion

    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="name">Database name</param>
    /// <param name="tableCount">Count of tables in database</param>
    /// <param name="isSystemObject">True if the database only contains system objects</param>
    /// <param name="containsPerspectiveTables">True if the database contains PerspectivePoint tables (Site, Agent, Device, etc)</param>
    public DatabaseInfo(string name, int tableCount, bool isSystemObject, bool containsPerspectiveTables)
    {
      // Fields are copied as given with no checks, so Name can be null if the caller passes null.
      Name = name;
      TableCount = tableCount;
      // The value comes from the database's own IsSystemObject flag, so it marks system databases
      // and does not count their objects.
      IsSystemObject = isSystemObject;
      // True only when all five core tables exist; a database holding some of them still gets
      // false.
      ContainsPerspectiveTables = containsPerspectiveTables;
    }
  }
}

using System;
using System.Collections.Generic;

namespace DbAdmin
{
  /// <summary>
  /// This class represents a collection of information database object
  /// </summary>
  public class DatabaseInfoCollection : List<DatabaseInfo>
  {
    #region Public methods
    /// <summary>
    /// Get the DatabaseInfo object for the specified name. This method returns null if 
    /// there's no DatabaseInfo that matches the specified name or the collection is empty.
    /// </summary>
    /// <param name="name">Database name</param>
    /// <returns>DatabaseInfo matching the specified name</returns>
    public DatabaseInfo GetForName(string name)
    {
      foreach (DatabaseInfo info in this)
      {
        // The comparison is ordinal and case-sensitive, so "Master" does not match "master"; an
        // entry with a null Name would throw here.
        if (info.Name.Equals(name))
        {
          // When names repeat, the first match in list order is returned.
          return info;
        }
      }

      return null;
    }
    #endregion
  } // class
}

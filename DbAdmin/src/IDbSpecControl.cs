using System;
using DbProvider = CalviRio.ServerConfiguration.DbProvider;

namespace DbAdmin
{
  /// <summary>
  /// Defines the valid values for the context in which the DbAdmin control appears in the application
  /// </summary>
  public enum AdminContext
  {
    /// <summary>
    /// Unknown by default
    /// </summary>
    Unknown, 

    /// <summary>
    /// Database administration that operates on the migration source in migration
    /// </summary>
    MigrationSource, 

    /// <summary>
    /// Database administration that operates on the migration target in migration
    /// </summary>
    MigrationTarget,

    /// <summary>
    /// Select is the same as MigrationSource, but it is used in DatabaseSelectionDlg
    /// </summary>
    Select, 
    
    /// <summary>
    /// Create is the same as MigrationTarget, but it is used in DatabaseSelectionDlg
    /// </summary>
    Create
    }

  /// <summary>
  /// This interface MUST be implemented by all target type-specific DB admin controls
  /// </summary>
  internal interface IDbSpecControl
  {
    #region Public methods
    /// <summary>
    /// Loads the control state from the serialized state passed in
    /// </summary>
    /// <param name="data">Serialized control state</param>
    void LoadFromString(string data);

    /// <summary>
    /// Enable or disable control state change
    /// </summary>
    /// <param name="readOnly">If true, sets the control in read-only state</param>
    void SetReadOnly(bool readOnly);

    /// <summary>
    /// Validates the control as a creation target. No assumptions about database/tables existence is made.
    /// </summary>
    /// <returns>True if validation succeeds; false otherwise</returns>
    bool ValidateAsCreationTarget();

    /// <summary>
    /// Validates the control as a target on which database administration operates. 
    /// All necessary state information MUST be provided before calling this method. 
    /// If ValidateAsCreationTarget is true, this MUST be true; if ValidateAsCreationTarget is false, 
    /// this can be false MOST of the time, but expected to be true some of the times
    /// </summary>
    /// <returns>True if validation succeeds; false otherwise</returns>
    bool ValidateAsExistingTarget();

    /// <summary>
    /// Determines whether the target has changed from the state represented by the provided data. 
    /// This MUST be called after ValidateAsCreationTarget/ValidateAsExistingTarget call.
    /// </summary>
    /// <returns>True if the target has changed; false otherwise</returns>
    bool ValidateTargetHasChanged(string data);

    /// <summary>
    /// Gets the database provider
    /// </summary>
    /// <returns>Currently selected database provider</returns>
    DbProvider GetDbProvider();

    /// <summary>
    /// Gets a friendly connection information string that does NOT contain authentication information
    /// </summary>
    /// <returns>Connection information string; this is only used for informational display purpose</returns>
    string GetConnectionInfo();

    /// <summary>
    /// Modify control behavior given admin context. Not all 
    /// controls support this operation and a NotSupportedException could be thrown by certain controls.
    /// </summary>
    /// <param name="adminContext">Admin context in which the control appears</param>
    void SetAdminContext(AdminContext adminContext);
    #endregion
  }
}

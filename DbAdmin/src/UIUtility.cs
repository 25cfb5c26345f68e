using System.Windows.Forms;

using DbProvider = CalviRio.ServerConfiguration.DbProvider;
using System.Collections.Generic;
namespace DbAdmin
{
  public class UIUtility
  {
    /// <summary>
    /// Prepare a provided combo box to function as DB provider type selection. 
    /// These UI elements are used by DataPresenter and DbAdmin. 
    /// </summary>
    public static void PrepDbProviderComboBox(ComboBox comboBox)
    {
      // Items are KeyValuePair values, so Key and Value name the provider and its label.
      comboBox.ValueMember = "Key";
      comboBox.DisplayMember = "Value";

      // Other code reads each item back as KeyValuePair<DbProvider, string>, so every item added
      // must have that type or the casts will fail.
      comboBox.Items.Add(new KeyValuePair<DbProvider, string>(DbProvider.MSSqlCe, "SQL Server Compact Edition"));
      comboBox.Items.Add(new KeyValuePair<DbProvider, string>(DbProvider.MSSqlServer, "SQL Server Standard/Enterprise")); 
    }
    /// <summary>
    /// Affects the specified combo box selection to the matching dbProvider
    /// </summary>
    public static void SetDbProviderComboBoxSelection(ComboBox comboBox, DbProvider dbProvider)
    {
      int indx = 0;
      // Each item is unboxed as KeyValuePair<DbProvider, string>; an item of any other type makes
      // this throw InvalidCastException.
      foreach (KeyValuePair<DbProvider, string> pair in comboBox.Items )
      {
        if (pair.Key == dbProvider)
        {
          // The position found is the item's index, since indx counts every item visited in order.
          comboBox.SelectedIndex = indx;
          break;
        }

        // If no item matches, the current selection is left as it was.
        indx++;
      }
    }
    /// <summary>
    /// Gets the DbProvider selection in provided combo box, used 
    /// by DataPresenter and DbAdmin libraries.
    /// </summary>
    public static DbProvider GetDbProviderComboBoxSelection(ComboBox comboBox)
    {
      // With nothing selected, MSSqlCe is returned, so the result is never empty.
      DbProvider dbProvider = DbProvider.MSSqlCe;
      if (comboBox.SelectedItem != null)
      {
        dbProvider = ((KeyValuePair<DbProvider, string>)comboBox.SelectedItem).Key;
      }

      return dbProvider; 
    }

  }
}

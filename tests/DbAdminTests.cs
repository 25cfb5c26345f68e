/*
 * DbAdminFixture is built once for the class through IClassFixture and disposed after its last
 * test. It gives the tests a database with all five product tables, one with only some of them,
 * and a login granted both. The tests check the listing from SqlServerUtility.ValidateSqlServer
 * under both authentication types, the select dialog's required-field errors, the provider combo
 * box and GetForName. The dialog is never shown, so its handlers and fields are reached by
 * reflection.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using DbAdmin;
using MySqlConnector;
using PtCoreServer.Store.SqlServer;
using Xunit;
using DbProvider = CalviRio.ServerConfiguration.DbProvider;

namespace CalviRio.Tests
{
  /// <summary>
  /// Makes, as root over the local socket, a database holding the five product tables, one without
  /// them and a password login that may read both; drops them afterwards. MariaDB must be running.
  /// </summary>
  public class DbAdminFixture : IDisposable
  {
    public const string ProductDb = "dbadmin_test_product";
    public const string OtherDb = "dbadmin_test_other";
    public const string Login = "dbadmin_test";
    public const string Password = "Dbadmin-test-1";

    public DbAdminFixture()
    {
      // Dropping first clears what an interrupted run left, so the CREATE statements do not fail
      // on existing names.
      Drop();
      Execute("CREATE DATABASE " + ProductDb);
      foreach (string table in new[] { "DbConfig", "Site", "Agent", "Device", "Policy" })
      {
        // All five tables are what makes the product database count 5 and report
        // ContainsPerspectiveTables.
        Execute("CREATE TABLE " + ProductDb + "." + table + " (Id INT)");
      }
      // Some product tables but not all five.
      Execute("CREATE DATABASE " + OtherDb);
      // Site is one product table and Notes is not one, so the count is 2 and the product check
      // fails.
      Execute("CREATE TABLE " + OtherDb + ".Site (Id INT)");
      Execute("CREATE TABLE " + OtherDb + ".Notes (Id INT)");
      // The password goes in as a command parameter; the names are constants.
      Execute("CREATE USER '" + Login + "'@'%' IDENTIFIED BY @password", Password);
      Execute("GRANT ALL ON " + ProductDb + ".* TO '" + Login + "'@'%'");
      Execute("GRANT ALL ON " + OtherDb + ".* TO '" + Login + "'@'%'");
    }

    public void Dispose()
    {
      Drop();
    }

    private static void Drop()
    {
      Execute("DROP DATABASE IF EXISTS " + ProductDb);
      Execute("DROP DATABASE IF EXISTS " + OtherDb);
      // IF EXISTS lets Drop run when nothing was created.
      Execute("DROP USER IF EXISTS '" + Login + "'@'%'");
    }

    private static void Execute(string sql, string password = null)
    {
      // Root connects over the Unix socket without a password; every statement opens its own
      // connection.
      using (MySqlConnection connection = new MySqlConnection("Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root"))
      using (MySqlCommand command = new MySqlCommand(sql, connection))
      {
        if (password != null)
        {
          command.Parameters.AddWithValue("@password", password);
        }
        connection.Open();
        command.ExecuteNonQuery();
      }
    }
  }

  public class DbAdminTests : IClassFixture<DbAdminFixture>
  {
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    [Fact]
    public void ValidateSqlServer_WindowsAuthentication_ListsAllDatabases()
    {
      string error;
      DatabaseInfoCollection list;
      // error is passed as the assertion message, so a failure shows the server's reason.
      Assert.True(SqlServerUtility.ValidateSqlServer("localhost", SqlServerAuthType.Windows, null, null, out error, out list), error);

      DatabaseInfo product = list.GetForName(DbAdminFixture.ProductDb);
      Assert.Equal(5, product.TableCount);
      Assert.False(product.IsSystemObject);
      Assert.True(product.ContainsPerspectiveTables);
      DatabaseInfo other = list.GetForName(DbAdminFixture.OtherDb);
      Assert.Equal(2, other.TableCount);
      Assert.False(other.ContainsPerspectiveTables);
      // mysql is listed and marked as a system database even though it holds none of the product
      // tables.
      Assert.True(list.GetForName("mysql").IsSystemObject);
      Assert.False(list.GetForName("mysql").ContainsPerspectiveTables);
    }

    [Fact]
    public void ValidateSqlServer_SqlAuthentication_ListsGrantedDatabasesOrGivesServerError()
    {
      string error;
      DatabaseInfoCollection list;
      Assert.True(SqlServerUtility.ValidateSqlServer("127.0.0.1", SqlServerAuthType.Sql, DbAdminFixture.Login, DbAdminFixture.Password, out error, out list), error);
      Assert.Equal(string.Empty, error);
      Assert.True(list.GetForName(DbAdminFixture.ProductDb).ContainsPerspectiveTables);
      Assert.Equal(2, list.GetForName(DbAdminFixture.OtherDb).TableCount);
      // The login was granted nothing else but information_schema, which every user sees.
      Assert.Null(list.GetForName("mysql"));
      Assert.True(list.GetForName("information_schema").IsSystemObject);

      // With a wrong password the call returns false, error holds the server's message and the
      // list is empty rather than null.
      Assert.False(SqlServerUtility.ValidateSqlServer("localhost", SqlServerAuthType.Sql, DbAdminFixture.Login, "wrong", out error, out list));
      Assert.StartsWith("Access denied for user '" + DbAdminFixture.Login + "'", error);
      Assert.Empty(list);
    }

    [Fact]
    public void SelectDialog_OK_MarksMissingRequiredFields()
    {
      using (SqlServerSelectDialog dialog = new SqlServerSelectDialog())
      {
        // The Load handler runs first, as it would when the dialog opens.
        Invoke(dialog, "SqlServerSelectDialog_Load");
        ErrorProvider errors = Field<ErrorProvider>(dialog, "mErrorProvider");
        TextBox server = Field<TextBox>(dialog, "mServerTextBox");
        TextBox login = Field<TextBox>(dialog, "mLoginTextBox");
        TextBox password = Field<TextBox>(dialog, "mPasswordTextBox");

        // Whitespace alone counts as missing.
        server.Text = "  ";
        Invoke(dialog, "mOKButton_Click");
        Assert.Equal("Required.", errors.GetError(server));

        server.Text = "localhost";
        // Index 1 is SQL Server authentication, which enables the login box.
        Field<ComboBox>(dialog, "mAuthTypeComboBox").SelectedIndex = 1;
        Assert.True(login.Enabled);
        Invoke(dialog, "mOKButton_Click");
        // ErrorProvider gives an empty string for a control with no error, so the server's mark
        // was cleared once it was filled.
        Assert.Equal(string.Empty, errors.GetError(server));
        Assert.Equal("Required if SQL Server Authentication is selected.", errors.GetError(login));

        login.Text = "user";
        Invoke(dialog, "mOKButton_Click");
        Assert.Equal(string.Empty, errors.GetError(login));
        Assert.Equal("Required if SQL Server Authentication is selected.", errors.GetError(password));
      }
    }

    [Fact]
    public void ProviderComboBox_SelectionRoundTrips()
    {
      using (ComboBox comboBox = new ComboBox())
      {
        UIUtility.PrepDbProviderComboBox(comboBox);
        // After preparation the selection is MSSqlCe, and MSSqlServer sits at index 1.
        Assert.Equal(DbProvider.MSSqlCe, UIUtility.GetDbProviderComboBoxSelection(comboBox));
        UIUtility.SetDbProviderComboBoxSelection(comboBox, DbProvider.MSSqlServer);
        Assert.Equal(1, comboBox.SelectedIndex);
        Assert.Equal(DbProvider.MSSqlServer, UIUtility.GetDbProviderComboBoxSelection(comboBox));
        UIUtility.SetDbProviderComboBoxSelection(comboBox, DbProvider.MSSqlCe);
        Assert.Equal(DbProvider.MSSqlCe, UIUtility.GetDbProviderComboBoxSelection(comboBox));
      }
    }

    [Fact]
    public void GetForName_MatchesExactNameOnly()
    {
      DatabaseInfoCollection list = new DatabaseInfoCollection();
      list.Add(new DatabaseInfo("Sales", 1, false, false));
      list.Add(new DatabaseInfo("master", 2, true, false));
      Assert.Same(list[1], list.GetForName("master"));
      // The match is case-sensitive.
      Assert.Null(list.GetForName("Master"));
      Assert.Null(list.GetForName("missing"));
    }

    private static T Field<T>(object target, string name)
    {
      return (T)target.GetType().GetField(name, Private).GetValue(target);
    }

    private static void Invoke(object target, string handler)
    {
      // Handlers receive the dialog as sender and EventArgs.Empty.
      target.GetType().GetMethod(handler, Private).Invoke(target, new object[] { target, EventArgs.Empty });
    }
  }
}

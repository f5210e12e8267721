/*
 * Tests of DatabaseBoundaryFactory. They check which connection class CreateConnection picks from
 * the configuration keys, and how CreateExtendedConnection combines a main connection with the
 * store named in a second configuration. They also check how the registry configuration maps the
 * DATABASE section to a base key and the other sections to its subkeys. Classes are told apart by
 * type name only.
 */
using System;
using Microsoft.Win32;
using Selroto.Pilot.Database;
using Xunit;

namespace Selroto.Tests.PilotDatabase
{
  public class FactoryTests
  {
    /// <summary>
    /// The tests here only check which class is built from this connect string.
    /// </summary>
    private const string OData = "Data Source=http://127.0.0.1:9/odata;User ID=tester";

    [Fact]
    public void CreateConnection_PicksTheBackEndFromTheConfiguration()
    {
      using (var db = new PilotDb(false))
      {
        // With no connect key in the DATABASE section, no connection is created.
        Assert.Null(DatabaseBoundaryFactory.CreateConnection(new TestConfiguration()));
        using (var pg = DatabaseBoundaryFactory.CreateConnection(db.Config))
        {
          Assert.Equal("PostgresqlConnection", pg.GetType().Name);
        }
        var odata = DatabaseBoundaryFactory.CreateConnection(new TestConfiguration { { "odata_connect", OData } });
        Assert.Equal("ODataConnection", odata.GetType().Name);
        // Both keys together give VerifyingConnection, which VerifyingTests shows comparing the
        // results of two back ends.
        var both = DatabaseBoundaryFactory.CreateConnection(new TestConfiguration { { "postgresql_connect", db.ConnectString }, { "odata_connect", OData } });
        Assert.Equal("VerifyingConnection", both.GetType().Name);
        both.Dispose();
      }
    }

    [Fact]
    public void CreateExtendedConnection_ReturnsMainWithoutExtraStoreAndTheExtraStoreWithoutMain()
    {
      using (var db = new PilotDb(false))
      {
        var factory = new DatabaseBoundaryFactory();
        using (var main = db.Connect())
        {
          // When the second configuration names no store, the main connection itself is returned,
          // unwrapped.
          Assert.Same(main, factory.CreateExtendedConnection(main, new TestConfiguration()));
        }
        Assert.Null(factory.CreateExtendedConnection(null, new TestConfiguration()));
        // With no main connection and a configured store, the result is a plain connection to that
        // store.
        using (var ext = factory.CreateExtendedConnection(null, db.Config))
        {
          Assert.Equal("PostgresqlConnection", ext.GetType().Name);
        }
      }
    }

    [Fact]
    public void RegistryConfiguration_ReadsDatabaseFromTheBaseKeyAndOtherSectionsFromSubkeys()
    {
      // A random subkey name keeps test runs apart. Writing under LocalMachine needs administrator
      // rights.
      var name = @"SOFTWARE\SelrotoTest" + Guid.NewGuid().ToString("N");
      using (var key = Registry.LocalMachine.CreateSubKey(name))
      {
        key.SetValue("postgresql_connect", "Host=127.0.0.1");
        // This is stored as a number, and it reads back as null below, so only string values are
        // returned.
        key.SetValue("number", 5);
        using (var sub = key.CreateSubKey("UI"))
        {
          sub.SetValue("theme", "dark");
        }
      }
      try
      {
        // The path is passed with a leading backslash. The call further down, without one and with
        // a suffix naming no key, reads null.
        var config = new DatabaseBoundaryFactory().CreateLocalMachineRegistryConfiguration(@"\" + name);
        Assert.Equal("Host=127.0.0.1", config.GetString("DATABASE", "postgresql_connect"));
        Assert.Equal("dark", config.GetString("UI", "theme"));
        Assert.Null(config.GetString("DATABASE", "number"));
        Assert.Null(config.GetString("MISSING", "theme"));
        Assert.Null(new DatabaseBoundaryFactory().CreateLocalMachineRegistryConfiguration(name + "x").GetString("DATABASE", "a"));
      }
      finally
      {
        // Runs even when an assertion fails, so the key tree never outlives the test.
        Registry.LocalMachine.DeleteSubKeyTree(name);
      }
    }
  }
}

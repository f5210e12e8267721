// Stand-in for the GH provider's connect string builder (Selroto.GH.SQL.GhsqlConnectionStringBuilder):
// Host, Port (5432 when not given), Database, UserName and Password.
using System;
using System.Data.Common;
using System.Globalization;

namespace Selroto.GH.SQL
{
  public class GhsqlConnectionStringBuilder : DbConnectionStringBuilder
  {
    public GhsqlConnectionStringBuilder(string connectionString)
    {
      ConnectionString = connectionString;
    }

    public string Host
    {
      get { return Get("Host"); }
    }

    public int Port
    {
      get { return string.IsNullOrEmpty(Get("Port")) ? 5432 : int.Parse(Get("Port"), CultureInfo.InvariantCulture); }
    }

    public string Database
    {
      get { return Get("Database"); }
    }

    public string UserName
    {
      get { return Get("UserName"); }
    }

    internal string Password
    {
      get { return Get("Password"); }
    }

    private string Get(string key)
    {
      object value;
      return TryGetValue(key, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
    }
  }
}

// Stand-in for ODP.NET (continued): the Oracle SQL of the Pilot database's .ora queries that
// PostgreSQL says otherwise. SYSDATE is LOCALTIMESTAMP, and "RETURNING x INTO :p" returns x as a
// column named p, from which the output parameter p is filled.
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed partial class OracleCommand
    {
        private static readonly Regex SysDate = new Regex(@"\bsysdate\b", RegexOptions.IgnoreCase);
        private static readonly Regex ReturningInto = new Regex(@"\breturning\s+(\w+)\s+into\s+:(\w+)", RegexOptions.IgnoreCase);

        private static string ToPostgresDialect(string text)
        {
            return ReturningInto.Replace(SysDate.Replace(text, "localtimestamp"), "returning $1 as \"$2\"");
        }
    }
}

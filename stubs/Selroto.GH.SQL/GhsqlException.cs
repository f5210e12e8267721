// Stand-in for the GH provider's error types (Selroto.GH.SQL.GhsqlException, GhsqlError): an error
// of the store, with the text that was sent, the 1-based position in it (empty when the server
// names none) and where in the server it was raised.
using System.Collections;
using System.Data.Common;

namespace Selroto.GH.SQL
{
  public class GhsqlException : DbException
  {
    public GhsqlException(string message, GhsqlError error) : base(message)
    {
      Errors = new ArrayList();
      if (error != null)
      {
        Errors.Add(error);
      }
    }

    public IList Errors { get; private set; }
  }

  public class GhsqlError
  {
    public string Severity { get; set; }
    public string Code { get; set; }
    public string Message { get; set; }
    public string Position { get; set; }
    public string ErrorSql { get; set; }
    public string File { get; set; }
    public string Line { get; set; }
    public string Routine { get; set; }
  }
}

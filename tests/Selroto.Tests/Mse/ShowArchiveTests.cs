/*
 * Checks that a SubStream over four bytes starting at offset 2 seeks relative to its own end and
 * stops reading at that end.
 */
using System.IO;
using Selroto.Mse.Show.Archive;
using Xunit;

namespace Selroto.Tests.Mse
{
  public class ShowArchiveTests
  {
    [Fact]
    public void ASubStreamSeeksBackFromItsEnd()
    {
      var sub = new SubStream(new MemoryStream(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 }), 2, 4);
      // Length 4 minus 1 gives position 3, which is source byte 2+3=5.
      Assert.Equal(3, sub.Seek(-1, SeekOrigin.End));
      Assert.Equal(5, sub.ReadByte());
      Assert.Equal(-1, sub.ReadByte());
    }
  }
}

/*
 * Wraps connections to two identically seeded databases in the VerifyingConnection that
 * CreateExtendedConnection returns. It then changes the second database with Exec, so that reads
 * whose two results differ throw VerifyingException.
 */
using System;
using Xunit;

namespace Selroto.Tests.PilotDatabase
{
  public class VerifyingTests
  {
    [Fact]
    public void VerifyingConnection_PassesEqualResultsAndThrowsOnADifference()
    {
      using (var main = new PilotDb())
      using (var other = new PilotDb())
      {
        var factory = new Selroto.Pilot.Database.DatabaseBoundaryFactory();
        using (var c = factory.CreateExtendedConnection(main.Connect(), other.Config))
        {
          Assert.Equal("VerifyingConnection", c.GetType().Name);
          Assert.Equal(3, c.GetConcepts(true, false).Count);
          Assert.Equal("Default", c.GetVariantDetails(100, 1, 1).Identity.Text);
          // The results are discarded, so these calls pass as long as both back ends build equal
          // XML.
          c.GetMasterTemplate(100);
          c.GetDataElementXml(1);
          // A write goes to both and reads back equal.
          c.AddCategory("Calm", -1);
          // The added category was written to both databases; otherwise this read would differ.
          Assert.Equal(2, c.GetCategoryList().Count);
          other.Exec("update konsept set navn = 'Nyheter' where kid = 1");
          var e = Assert.ThrowsAny<Exception>(() => c.GetConcepts(true, false));
          Assert.Equal("VerifyingException", e.GetType().Name);
          // stop_points shows up in GetVariantDetails' result, so the difference is caught there.
          other.Exec("update variant set stop_points = 9");
          Assert.Equal("VerifyingException", Assert.ThrowsAny<Exception>(() => c.GetVariantDetails(100, 1, 1)).GetType().Name);
        }
      }
    }
  }
}

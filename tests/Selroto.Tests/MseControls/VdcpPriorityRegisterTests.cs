/*
 * Tests the VDCP target-candidate priority register. A flags value splits into single endorsements
 * ordered by significance, and each single endorsement holds its own priority. A combination takes
 * the priority of its most significant endorsement. Merge keeps the higher value for each flag,
 * and reset clears only the flags it is given.
 */
using System.Linq;
using Selroto.Mse.Controls.Wpf.Vdcp;
using Xunit;
using E = Selroto.Mse.Controls.Wpf.Vdcp.VdcpTargetCandidateEndorsement;

namespace Selroto.Tests.MseControls
{
  public class VdcpPriorityRegisterTests
  {
    [Fact]
    public void TheHighestEndorsementOfACombinationGivesItsPriority()
    {
      // The split lists Prime before OpenInForeground, whatever the order of the flags in the
      // value.
      Assert.Equal(new[] { E.Prime, E.OpenInForeground },
        VdcpTargetCandidatePriorityRegister.GetSingleEndorsements(E.OpenInForeground | E.Prime).ToArray());

      var register = new VdcpTargetCandidatePriorityRegister();
      register.SetSinglePriority(E.OpenInForeground, 3);
      register.SetSinglePriority(E.Prime, 1);
      // Prime is more significant, so its 1 wins over OpenInForeground's larger 3.
      Assert.Equal(1, register.GetMostSignificantPriority(E.OpenInForeground | E.Prime));
      // Gives 3, the priority set for OpenInForeground.
      Assert.Equal(3, register.GetMostSignificantPriority(E.OpenInForeground | E.OpenInBackground));
      // None holds no endorsement and gives 0.
      Assert.Equal(0, register.GetMostSignificantPriority(E.None));
    }

    [Fact]
    public void MergeKeepsTheHigherPriorityAndResetClearsOnlyTheGivenFlags()
    {
      var register = new VdcpTargetCandidatePriorityRegister();
      register.SetSinglePriority(E.Historical, 4);
      register.SetSinglePriority(E.Prime, 2);
      var other = new VdcpTargetCandidatePriorityRegister();
      other.SetSinglePriority(E.Historical, 1);
      other.SetSinglePriority(E.Prime, 7);
      // Per flag, the higher value stays: Historical max(4, 1) = 4 and Prime max(2, 7) = 7.
      register.Merge(other);
      Assert.Equal(4, register.GetSinglePriority(E.Historical));
      Assert.Equal(7, register.GetSinglePriority(E.Prime));

      // OpenInBackground was never set, and Historical, outside the mask, keeps 4.
      register.ResetPriorities(E.Prime | E.OpenInBackground);
      Assert.Equal(0, register.GetSinglePriority(E.Prime));
      Assert.Equal(4, register.GetSinglePriority(E.Historical));
    }
  }
}

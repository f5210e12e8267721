/*
 * Sorts VDCP target candidates so that those whose endorsement has the higher top set bit come
 * first. Ties go to the higher priority each candidate reports for its own endorsement. The
 * non-generic Compare checks both arguments' types, then defers to the generic one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Selroto.Mse.Controls.Wpf.Vdcp
{
    internal class VdcpTargetCandidateEndorsementComparer : IComparer<VdcpTargetCandidate>, IComparer
    {
        public int Compare(VdcpTargetCandidate x, VdcpTargetCandidate y)
        {
            // Only the highest set bit of each endorsement counts here, so endorsements sharing it
            // fall to the priority tie-break.
            var xValue = ExtractSignificantValue(x.Endorsement);
            var yValue = ExtractSignificantValue(y.Endorsement);
            var result = yValue.CompareTo(xValue);  // Higher values first.
            if (result != 0)
                return result;  // MSE don't have to look for the priority.
            // This is a tie. Heuristic: The one with the highest priority wins.
            return y.Priority.GetMostSignificantPriority(y.Endorsement).CompareTo(
                x.Priority.GetMostSignificantPriority(x.Endorsement));
        }

        int IComparer.Compare(object x, object y)
        {
            if (!(x is VdcpTargetCandidate))
                throw new ArgumentException("This IComparer instance can only compare VdcpTargetCandidates.", "x");
            if (!(y is VdcpTargetCandidate))
                throw new ArgumentException("This IComparer instance can only compare VdcpTargetCandidates.", "y");

            return Compare((VdcpTargetCandidate)x, (VdcpTargetCandidate)y);
        }

        private double ExtractSignificantValue(VdcpTargetCandidateEndorsement endorsement)
        {
            // Floor of log base 2 gives the highest set bit's position: 12 and 8 both yield 3 and
            // tie, while 16 yields 4 and sorts first.
            return Math.Floor(Math.Log((int) endorsement, 2));
        }
    }
}

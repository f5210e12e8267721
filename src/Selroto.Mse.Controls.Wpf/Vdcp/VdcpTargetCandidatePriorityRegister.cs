/*
 * Holds an integer priority for each declared member of the flags enum
 * VdcpTargetCandidateEndorsement, all starting at 0. A combined value is split into its set
 * members, highest numeric value first, and that order decides which priority counts as most
 * significant. Registers can be merged per member by taking the larger priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selroto.Mse.Controls.Wpf.Vdcp
{
	internal class VdcpTargetCandidatePriorityRegister
	{
		public static readonly IEnumerable<VdcpTargetCandidateEndorsement> AllSingleEndorsementValues =
			Enum.GetValues(typeof (VdcpTargetCandidateEndorsement)).Cast<VdcpTargetCandidateEndorsement>();
		/// <summary>
		/// Descending order makes GetSingleEndorsements yield the highest-valued set member first.
		/// </summary>
		private static readonly List<VdcpTargetCandidateEndorsement> AllSingleEndorsementValuesSortedDescending =
			AllSingleEndorsementValues.OrderByDescending(endorsement => endorsement).ToList();
		private readonly Dictionary<VdcpTargetCandidateEndorsement, int> dictionary;

		public VdcpTargetCandidatePriorityRegister()
		{
			this.dictionary = new Dictionary<VdcpTargetCandidateEndorsement, int>();
			foreach (VdcpTargetCandidateEndorsement single in AllSingleEndorsementValues)
				this.dictionary[single] = 0;
		}

		public static IEnumerable<VdcpTargetCandidateEndorsement> GetSingleEndorsements(
			VdcpTargetCandidateEndorsement combinedEndorsement)
		{
			// A member whose value is 0 is never yielded, because its bitwise and with anything is
			// 0.
			foreach (VdcpTargetCandidateEndorsement single in AllSingleEndorsementValuesSortedDescending)
				if ((combinedEndorsement & single) != 0)
					yield return single;
		}

		public int GetSinglePriority(VdcpTargetCandidateEndorsement singleEndorsement)
		{
			// Only declared members are keys, so a combined value that matches no single member
			// throws KeyNotFoundException.
			return this.dictionary[singleEndorsement];
		}

		public void SetSinglePriority(VdcpTargetCandidateEndorsement singleEndorsement, int value)
		{
			this.dictionary[singleEndorsement] = value;
		}

		/// <summary>
		/// Example: for a combined value holding members worth 4 and 1, the enumeration yields 4
		/// first, so the priority stored for 4 is returned and the priority for 1 is ignored.
		/// </summary>
		public int GetMostSignificantPriority(VdcpTargetCandidateEndorsement combinedEndorsement)
		{
			foreach (VdcpTargetCandidateEndorsement single in GetSingleEndorsements(combinedEndorsement))
				return GetSinglePriority(single);
			// Reached when no member is set, such as for a combined value of 0.
			return 0;
		}

		public void ResetPriorities()
		{
			ResetPriorities(AllSingleEndorsementValues);
		}

		public void ResetPriorities(VdcpTargetCandidateEndorsement combinedEndorsement)
		{
			ResetPriorities(GetSingleEndorsements(combinedEndorsement));
		}

		/// <summary>
		/// Each member ends with the larger of the two priorities; other is left unchanged.
		/// </summary>
		public void Merge(VdcpTargetCandidatePriorityRegister other)
		{
			foreach (VdcpTargetCandidateEndorsement single in AllSingleEndorsementValues)
				this.dictionary[single] = Math.Max(this.dictionary[single], other.dictionary[single]);
		}

		private void ResetPriorities(IEnumerable<VdcpTargetCandidateEndorsement> endorsements)
		{
			foreach (VdcpTargetCandidateEndorsement endorsement in endorsements)
				SetSinglePriority(endorsement, 0);
		}
	}
}

/*
 * Pairs a resolved entity with endorsement flags and a priority register holding one priority per
 * flag. Whenever a flag is added, the candidate takes its priority from the counter for that flag
 * in the nextPriorities register and advances that counter, so candidates given the same register
 * are ranked in the order they were endorsed. Removing a flag resets its priority, and Merge
 * combines two candidates.
 */
using System;
using System.ComponentModel;
using Selroto.Mse.Directory;

namespace Selroto.Mse.Controls.Wpf.Vdcp
{
	public sealed class VdcpTargetCandidate : INotifyPropertyChanged
	{
		private readonly VdcpTargetCandidatePriorityRegister nextPriorities;
		private readonly ResolvedCompositeEntity entity;
		private readonly VdcpTargetCandidatePriorityRegister priority;

		private VdcpTargetCandidateEndorsement endorsement;
		private VdcpTargetKinds selectedAs;

		internal VdcpTargetCandidate(
			VdcpTargetCandidatePriorityRegister nextPriorities,
			ResolvedCompositeEntity entity)
			: this(nextPriorities, entity, VdcpTargetCandidateEndorsement.None)
		{ }

		internal VdcpTargetCandidate(
			VdcpTargetCandidatePriorityRegister nextPriorities,
			ResolvedCompositeEntity entity,
			VdcpTargetCandidateEndorsement endorsement)
		{
			if (nextPriorities == null)
			{
				throw new ArgumentNullException("nextPriorities");
			}
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			this.nextPriorities = nextPriorities;
			this.entity = entity;
			this.endorsement = endorsement;

			this.priority = new VdcpTargetCandidatePriorityRegister();

			// Each single flag in the starting endorsement draws a priority the same way a flag
			// added later through Endorsement does.
			foreach (var singleEndorsement in VdcpTargetCandidatePriorityRegister.GetSingleEndorsements(this.endorsement))
			{
				int nextPriority = this.GetNextPriority(singleEndorsement);
				this.priority.SetSinglePriority(singleEndorsement, nextPriority);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ResolvedCompositeEntity Entity
		{
			get { return this.entity; }
		}

		public VdcpTargetCandidateEndorsement Endorsement
		{
			get { return this.endorsement; }
			set
			{
				if (this.endorsement == value)
				{
					return;
				}

				var previousValue = this.endorsement;

				// Example: going from A|B to B|C removes A and adds C, while B keeps the priority
				// it already had.
				var removedEndorsements = previousValue & ~value;
				var addedEndorsements = value & ~previousValue;

				this.Priority.ResetPriorities(removedEndorsements);

				foreach (var addedSingleEndorsement in VdcpTargetCandidatePriorityRegister.GetSingleEndorsements(addedEndorsements))
				{
					int nextPriority = this.GetNextPriority(addedSingleEndorsement);
					this.Priority.SetSinglePriority(addedSingleEndorsement, nextPriority);
				}

				// Priorities are already updated at this point, so the internal setter only stores
				// the value and raises the change event.
				this.SetEndorsementInternal(value);
			}
		}

		internal VdcpTargetKinds SelectedAs
		{
			get { return this.selectedAs; }
			set
			{
				if (this.selectedAs == value)
				{
					return;
				}

				this.selectedAs = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs("SelectedAs"));
			}
		}

		internal VdcpTargetCandidatePriorityRegister Priority
		{
			get
			{
				return this.priority;
			}
		}

		internal void Merge(VdcpTargetCandidate other)
		{
			this.Priority.Merge(other.Priority);
			// Merge skips the public setter, so no new priorities are drawn; the other candidate's
			// priorities come in through Priority.Merge instead.
			this.SetEndorsementInternal(this.Endorsement | other.Endorsement);
			this.SelectedAs = this.SelectedAs | other.SelectedAs;
		}

		/// <summary>
		/// Returns the counter's current value and stores it plus one, so a counter at 3 gives 3
		/// and leaves 4 for the next endorsement.
		/// </summary>
		private int GetNextPriority(VdcpTargetCandidateEndorsement singleEndorsement)
		{
			int current = this.nextPriorities.GetSinglePriority(singleEndorsement);
			this.nextPriorities.SetSinglePriority(singleEndorsement, current + 1);
			return current;
		}

		private void SetEndorsementInternal(VdcpTargetCandidateEndorsement value)
		{
			this.endorsement = value;
			this.OnPropertyChanged(new PropertyChangedEventArgs("Endorsement"));
		}

		private void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, e);
			}
		}
	}
}

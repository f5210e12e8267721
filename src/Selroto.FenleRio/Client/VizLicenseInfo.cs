/*
 * Holds a license state and the days left. The int constructor derives the state from the day
 * count, while the other constructor takes the state directly with zero days. ToString shows the
 * day count only for a Valid state.
 */
using System;

namespace Selroto.FenleRio.Client
{
	public class VizLicenseInfo
	{
		VizLicenseState state;
		int days;

		public VizLicenseInfo(int days)
		{
			DaysRemaining = days;
		}

		public VizLicenseInfo(VizLicenseState vizLicenseState)
		{
			days = 0;
			state = vizLicenseState;
		}

		public VizLicenseState State
		{
			get { return state; }
		}

		public int DaysRemaining
		{
			get { return days; }
			set
			{
				// -1 means Permanent, 0 Expired, any positive value Valid and any other negative
				// Unknown. Days are clamped at zero, so -1 stores 0.
				if (value == -1)
				{
					state = VizLicenseState.Permanent;
				}
				else if (value == 0)
				{
					state = VizLicenseState.Expired;
				}
				else if (value > 0)
				{
					state = VizLicenseState.Valid;
				}
				else
				{
					state = VizLicenseState.Unknown;
				}
				days = Math.Max(0, value);
			}
		}

		public override string ToString()
		{
			if (state == VizLicenseState.Valid)
			{
				return days + " days remaining.";
			}
			return state.ToString();
		}
	}
}

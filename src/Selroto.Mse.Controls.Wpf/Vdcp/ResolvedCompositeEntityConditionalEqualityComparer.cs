using System.Collections.Generic;
using Selroto.Mse.Directory;

namespace Selroto.Mse.Controls.Wpf.Vdcp
{
	/// <summary>
	/// Compares two <see cref="ResolvedCompositeEntity"/> instances by what is known of them so far:
	/// by the path of their directory items once both are resolved, otherwise by their pivot
	/// information. The result can change while the entities resolve, so the hash code does not
	/// separate them.
	/// </summary>
	public sealed class ResolvedCompositeEntityConditionalEqualityComparer : IEqualityComparer<ResolvedCompositeEntity>
	{
		public bool Equals(ResolvedCompositeEntity x, ResolvedCompositeEntity y)
		{
			if (ReferenceEquals(x, y)) { return true; }
			if (x == null || y == null) { return false; }

			if (x.DirectoryItem != null && y.DirectoryItem != null)
			{
				return x.DirectoryItem.RefPath == y.DirectoryItem.RefPath;
			}

			var px = x.PivotInformation;
			var py = y.PivotInformation;
			if (px == null || py == null || px.PivotKind != py.PivotKind) { return false; }

			switch (px.PivotKind)
			{
				case CompositeEntityPivotInformationKind.CollectionPath:
					return px.CollectionPath == py.CollectionPath;
				case CompositeEntityPivotInformationKind.CollectionTypeAndName:
					return px.CollectionType == py.CollectionType && px.CollectionName == py.CollectionName;
				default:
					return false;
			}
		}

		public int GetHashCode(ResolvedCompositeEntity obj)
		{
			return 0;
		}
	}
}

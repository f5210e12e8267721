/*
 * Carries the conflicting page name for a rename, plus an AllowOverwrite flag that receivers can
 * set.
 */
using System;

namespace Selroto.Mse.Show
{
	public class ConflictingPageRenameEventArgs : EventArgs
	{
		public ConflictingPageRenameEventArgs(string conflictingName)
		{
			ConflictingName = conflictingName;
		}
		
		public string ConflictingName { get; private set; }
		public bool AllowOverwrite { get; set; }
	}
}

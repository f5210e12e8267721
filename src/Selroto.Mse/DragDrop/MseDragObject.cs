/*
 * Extends the shared drag object with a list of path entries. The parameterless constructor uses
 * an MSE host source of "localhost" and a Move operation. Readiness, entry count and the Any/All
 * checks combine the base entries with Paths, and Paths are written to and read back from "path"
 * XML elements.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml;
using Selroto.Utilities.DragDrop;

namespace Selroto.Mse.DragDrop
{
	public class MseDragObject : DragObject
	{
		public MseDragObject()
			: this(new MseDragSource("localhost"), DragDropOperation.Move)
		{ }
		public MseDragObject(string host, DragDropOperation operation)
			: this(new MseDragSource(host), operation)
		{ }

		public MseDragObject(MseDragSource source, DragDropOperation operation)
			: base(source, operation)
		{
			Paths = new Collection<DragEntry>();
		}

		public bool HasPaths
		{
			get
			{
				// Unlike IsReady, this also needs at least one path: an empty list gives false
				// here, while the Paths check in IsReady passes for it.
				return Paths != null && Paths.Count > 0 && Paths.All(e => e.IsReady && !String.IsNullOrEmpty(e.Data));
			}
		}
	
		public Collection<DragEntry> Paths { get; set; }

		public override bool IsReady
		{
			get
			{
				return Paths.All(k => k.IsReady && !String.IsNullOrEmpty(k.Data)) &&
				       base.IsReady;
			}
		}

		public override int NumberOfEntries
		{
			// Takes the larger of the two counts, not their sum, so 2 base entries and 3 paths
			// report 3.
			get { return Math.Max(base.NumberOfEntries, Paths.Count); }
		}

		public override bool Any(Func<object, bool> predicate)
		{
			if (base.Any(predicate))
			{
				return true;
			}

			// Paths are only checked when no base entry matched.
			foreach (DragEntry entry in Paths)
			{
				if (predicate(entry))
				{
					return true;
				}
			}

			return false;
		}

		public override bool All(Func<object, bool> predicate)
		{
			if (!base.All(predicate))
			{
				return false;
			}

			foreach (DragEntry entry in Paths)
			{
				if (!predicate(entry))
				{
					return false;
				}
			}

			return true;
		}

		protected override void SerialiseEntriesToXml(StringBuilder sb)
		{
			foreach (var output in Paths)
			{
				sb.Append(output.ToXml("path"));
			}
		}

		protected override bool ParseXmlData(XmlNode xn)
		{
			// Claims only "path" nodes, the same name SerialiseEntriesToXml writes, so saved paths
			// parse back into Paths; returning false reports the node as not handled here.
			if (xn.Name == "path")
			{
				DragEntry dragEntry = DragEntry.DragEntryFromXml(xn);
				Paths.Add(dragEntry);
				return true;
			}

			return false;
		}
	}
}

/*
 * Holds a read-only record of one binding failure's trace details: call stack, time, logical
 * operation stack, process and thread IDs, and a numeric timestamp. Outside this assembly it can
 * only be read, because the constructor is internal and every setter is private.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Selroto.Utilities.Wpf.WpfBindingExceptions
{
	/// <summary>
	/// Type patterned from the System.Xml.XmlException. 
	/// See that type for a more complete documentation.
	/// </summary>
	[Serializable]
	public sealed class BindingExceptionInformation
	{
		/// <summary>
		/// The arguments are stored unchanged, with no null or range checks.
		/// </summary>
		internal BindingExceptionInformation(String callstack, DateTime datetime, String logicalOperationStack, Int32 processId,
			Int32 threadId, Int64 timestamp)
		{
			this.Callstack = callstack;
			this.DateTime = datetime;
			this.LogicalOperationStack = logicalOperationStack;
			this.ProcessId = processId;
			this.ThreadId = threadId;
			this.Timestamp = timestamp;
		}

		public String Callstack { get; private set; }

		public DateTime DateTime { get; private set; }

		public String LogicalOperationStack { get; private set; }

		public Int32 ProcessId { get; private set; }

		public Int32 ThreadId { get; private set; }

		public Int64 Timestamp { get; private set; }
	}
}

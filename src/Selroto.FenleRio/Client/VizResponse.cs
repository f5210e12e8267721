/*
 * Mutable response carrying its request, a typed payload and failure details. A new instance
 * starts as not failed with an empty message, so only errors need to set Failed and ErrorMessage.
 */
using System;
using Selroto.FenleRio.Interfaces;

namespace Selroto.FenleRio.Client
{
	public class VizResponse<T> : IVizResponse
	{
		public VizResponse()
		{
			Failed = false;
			ErrorMessage = String.Empty;
		}

		#region Implementation of IVizResponse

		public long Id { get; set; }
		public IVizRequest Request { get; set; }
		public T PayLoad { get; set; }
		public bool Failed { get; set; }
		public string ErrorMessage { get; set; }

		#endregion
	}
}

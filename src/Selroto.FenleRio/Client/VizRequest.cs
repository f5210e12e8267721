/*
 * Mutable request record pairing an id and request text with the reply's QueryType.
 */
using Selroto.FenleRio.Interfaces;

namespace Selroto.FenleRio.Client
{
	public class VizRequest : IVizRequest
	{
		public long Id { get; set; }
		public QueryType ResponseType { get; set; }
		public string Request { get; set; }
	}
}

/*
 * Keyed collection that keys each item by its own Type, so one QueryType maps to one item and
 * adding a duplicate throws.
 */
using System.Collections.ObjectModel;
using Selroto.FenleRio.Interfaces;

namespace Selroto.FenleRio.Client
{
	public class ParserMap<T> : KeyedCollection<QueryType, T> where T : IHaveQueryType
	{
		protected override QueryType GetKeyForItem(T item)
		{
			return item.Type;
		}
	}
}

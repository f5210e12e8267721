/*
 * Flattens an object graph into an ordered sequence of StatePart entries, each a path string
 * paired with a value, so that two objects can be compared entry by entry. Nested elements are
 * handled by recursing with a longer path. Dictionary keys and member names are sorted, so the
 * output does not depend on enumeration order. The method is a lazy iterator, so an unsupported
 * type throws only when enumeration reaches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
	static class ObjectState
	{
		internal static IEnumerable<StatePart> GetStateParts(object obj, string what)
		{
			// Treats an empty string like null, so both produce the same single entry.
			if (obj as string == string.Empty)
				obj = null;

			if (obj == null)
				yield return new StatePart(what, null);
			else
			{
				// Lists are checked before IComparable. For example, new[]{1,2} under "x" yields
				// x.Count=2, x[0].GetType()=System.Int32, x[0]=1, then the same pair of entries
				// for x[1].
				var list = obj as System.Collections.IList;
				if (list != null)
				{
					yield return new StatePart(what + ".Count", list.Count);
					foreach (var part in Enumerable.Range(0, list.Count).SelectMany(i => GetStateParts(list[i], what + "[" + i + "]")))
						yield return part;
				}
				else
				{
					var type = obj.GetType();
					yield return new StatePart(what + ".GetType()", type.ToString());
					// Strings and primitives end here as leaf values. Structs that are not
					// comparable go on to recurse over their public fields, sorted by name.
					var comparable = obj as IComparable;
					if (comparable != null)
						yield return new StatePart(what, comparable);
					else if (type.IsValueType)
						foreach (var field in type.GetFields().OrderBy(f => f.Name))
							foreach (var part in GetStateParts(field.GetValue(obj), what + "." + field.Name))
								yield return part;
					else if (obj is IBlob)
					{
						var bytes = ((IBlob)obj).Bytes;
						// The byte array is itself an IList, so it expands into a count plus one
						// entry per byte.
						foreach (var part in ObjectState.GetStateParts(bytes, what + ".Bytes"))
							yield return part;
					}
					else
					{
						var dict = obj as System.Collections.IDictionary;
						if (dict != null)
						{
							yield return new StatePart(what + ".Count", dict.Count);
							// Keys must be strings, or the Cast throws. They are sorted before
							// output so that insertion order does not affect the result.
							var keys = dict.Keys.Cast<string>().ToList();
							keys.Sort();
							foreach (var key in keys)
							{
								foreach (var part in GetStateParts(key, what + "[" + key + "].Key"))
									yield return part;

								var value = dict[key];
								foreach (var part in GetStateParts(value, what + "[" + key + "].Value"))
									yield return part;
							}
						}
						else
						{
							// Anonymous types are detected by their generated type name and walked
							// by their properties in name order. Any other reference type is
							// rejected.
							if (type.Name.Contains("AnonymousType"))
								foreach (var prop in type.GetProperties().OrderBy(p => p.Name))
									foreach (var part in GetStateParts(prop.GetValue(obj, null), what + "." + prop.Name))
										yield return part;
							else
								throw new ArgumentException("Unexpected object type.", "obj");
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Compares strings ordinally without regard to case, so culture settings never change the
	/// order.
	/// </summary>
	class CaseInsensitiveComparer : IComparer<string>
	{
		public int Compare(string x, string y)
		{
			return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
		}
	}
}

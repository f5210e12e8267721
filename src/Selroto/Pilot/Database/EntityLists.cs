/*
 * Turns the typed entity list interfaces into plain arrays in a fixed order. Every list method
 * first copies the list through ToArray, which reads it via a runtime-bound Count and indexer. It
 * then casts the elements to their entity type and sorts them by one key, with further keys
 * breaking ties. ToDictionary uses the same copy step but builds a map instead of sorting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
	static class EntityLists
	{
		/// <summary>
		/// Returns the sorted DataElement array typed as object, ordered by DataNumber only.
		/// </summary>
		public static object Sort(this IDataElementList list)
		{
			// OrderBy is a stable sort, so elements with equal DataNumber keep their order from
			// the list.
			return ToArray(list)
				.Cast<DataElement>()
				.OrderBy(el => el.DataNumber)
				.ToArray();
		}

		internal static Playlist[] Sort(this IPlaylistList list)
		{
			return ToArray(list)
				.Cast<Playlist>()
				.OrderBy(el => el.Identifier)
				.ThenBy(el => el.Description)
				.ToArray();
		}

		internal static TemplateInfo[] Sort(this ITemplateInfoList list)
		{
			return ToArray(list)
				.Cast<TemplateInfo>()
				.OrderBy(el => el.Identity.Text)
				.ThenBy(el => el.Identity.Identifier)
				.ToArray();
		}

		internal static IdentifiedText[] Sort(this IIdentifiedTextList list)
		{
			return ToArray(list)
				.Cast<IdentifiedText>()
				.OrderBy(el => el.Text)
				.ThenBy(el => el.Identifier)
				.ToArray();
		}

		/// <summary>
		/// Categories are ordered by the text of their identity, then by its identifier when the
		/// texts are equal.
		/// </summary>
		internal static Category[] Sort(this ICategoryList list)
		{
			return ToArray(list)
				.Cast<Category>()
				.OrderBy(el => el.CategoryIdentity.Text)
				.ThenBy(el => el.CategoryIdentity.Identifier)
				.ToArray();
		}

		/// <summary>
		/// Unlike the other overloads, this builds new TemplateLayer objects rather than returning
		/// the originals. Each copy keeps the Name and gets a new string list holding the
		/// alternative values in sorted order, so the input layers are not changed.
		/// </summary>
		internal static TemplateLayer[] Sort(this ITemplateLayerList list)
		{
			var res = new List<TemplateLayer>();

			foreach (var tl in ToArray(list)
				.Cast<TemplateLayer>()
				.OrderBy(el => el.Name))
			{
				// ListTypes.Create supplies a runtime-built class that implements IStringList,
				// since the interface has no concrete class of its own here.
				var av = ListTypes.Create<IStringList>();
				foreach (string alt in ToArray(tl.AlternativeValues).OrderBy(s => s))
					av.Add(alt);

				res.Add(new TemplateLayer { Name = tl.Name, AlternativeValues = av });
			}

			return res.ToArray();
		}

		internal static StringPair[] Sort(this IStringPairList list)
		{
			return ToArray(list)
				.Cast<StringPair>()
				.OrderBy(el => el.First)
				.ThenBy(el => el.Second)
				.ToArray();
		}

		internal static SearchProvider[] Sort(this ISearchProviderList list)
		{
			return ToArray(list)
				.Cast<SearchProvider>()
				.OrderBy(el => el.Id)
				.ThenBy(el => el.Name)
				.ToArray();
		}

		internal static GeneratedTemplate[] Sort(this IGeneratedTemplateList list)
		{
			return ToArray(list)
				.Cast<GeneratedTemplate>()
				.OrderBy(el => el.TemplateName)
				.ThenBy(el => el.Id)
				.ToArray();
		}

		internal static Concept[] Sort(this IConceptList list)
		{
			return ToArray(list)
				.Cast<Concept>()
				.OrderBy(el => el.Name)
				.ThenBy(el => el.Id)
				.ToArray();
		}

		internal static UpdateAction[] Sort(this IUpdateActionList list)
		{
			return ToArray(list)
				.Cast<UpdateAction>()
				.OrderBy(el => el.Command)
				.ToArray();
		}

		internal static ControlSceneInfo[] Sort(this IControlSceneInfoList list)
		{
			return ToArray(list)
				.Cast<ControlSceneInfo>()
				.OrderBy(el => el.Id)
				.ToArray();
		}

		internal static OutputChannel[] Sort(this IOutputChannelList list)
		{
			return ToArray(list)
				.Cast<OutputChannel>()
				.OrderBy(el => el.Name)
				.ThenBy(el => el.Id)
				.ToArray();
		}

		internal static VariantInfo[] Sort(this IVariantInfoList list)
		{
			return ToArray(list)
				.Cast<VariantInfo>()
				.OrderBy(el => el.Identity.Identifier)
				.ToArray();
		}

		internal static ScriptUnit[] Sort(this IScriptUnitList list)
		{
			return ToArray(list)
				.Cast<ScriptUnit>()
				.OrderBy(el => el.Name)
				.ToArray();
		}

		internal static HostAuthentication[] Sort(this IHostAuthenticationList list)
		{
			return ToArray(list)
				.Cast<HostAuthentication>()
				.OrderBy(el => el.Uri)
				.ThenBy(el => el.UserName)
				.ToArray();
		}

		/// <summary>
		/// Sorts by InvariantCultureIgnoreCase, so "b" and "B" count as equal and keep their input
		/// order, while the IStringList overload below uses the default comparer. The result is a
		/// List, not an array. A null element would throw at q.ToString().
		/// </summary>
		internal static IList<string> Sort(this IEnumerable<string> list)
		{
			return list.OrderBy(q => q.ToString(), StringComparer.InvariantCultureIgnoreCase).ToList();
		}

		internal static string[] Sort(this IStringList list)
		{
			return ToArray(list)
				.Cast<string>()
				.OrderBy(el => el)
				.ToArray();
		}

		internal static ConceptVariantSceneInfo[] Sort(this IConceptVariantSceneInfoList list)
		{
			return ToArray(list)
				.Cast<ConceptVariantSceneInfo>()
				.OrderBy(el => el.ConceptValue)
				.ThenBy(el => el.VariantValue)
				.ThenBy(el => el.LayerName)
				.ThenBy(el => el.LayerValue)
				.ToArray();
		}

		internal static ConfigParameter[] Sort(this IConfigParameterList list)
		{
			return ToArray(list)
				.Cast<ConfigParameter>()
				.OrderBy(el => el.Name)
				.ToArray();
		}

		/// <summary>
		/// Gives the same order as the IIdentifiedTextList Sort overload: by Text, then by
		/// Identifier.
		/// </summary>
		internal static IdentifiedText[] SortByNameAndId(this IIdentifiedTextList list)
		{
			return ToArray(list)
			.Cast<IdentifiedText>()
			.OrderBy(el => el.Text)
			.ThenBy(el => el.Identifier)
			.ToArray();
		}

		/// <summary>
		/// Because the parameter is dynamic, any object with an int Count and an int indexer works;
		/// anything else fails at runtime with a binder exception. Count is read once, so the copy
		/// has exactly that many slots, and an empty list gives an empty array.
		/// </summary>
		internal static object[] ToArray(dynamic list)
		{
			int count = list.Count;
			var res = new object[count];
			for (var i = 0; i < count; ++i)
				res[i] = list[i];

			return res;
		}

		/// <summary>
		/// Maps each pair's First to its Second. LINQ ToDictionary throws if two pairs share the
		/// same First or if a First is null.
		/// </summary>
		internal static IDictionary<string, string> ToDictionary(this IStringPairList list)
		{
			return ToArray(list)
				.Cast<StringPair>()
				.ToDictionary(el => el.First, el => el.Second);
		}
	}
}

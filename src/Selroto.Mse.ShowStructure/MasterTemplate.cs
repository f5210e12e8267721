/*
 * Parses a master template XML document into per-layer scene selectors and resolves one scene info
 * per layer against a context dictionary plus defaults. Load reads the "required_alternatives" and
 * "layers" entries; each "one_of" becomes a SceneSelector and each "reflink" an alternative whose
 * attributes are its context variables and whose text is its scene info path. ResolveSceneInfos
 * builds a SceneSelectorResolver per selector, collects its warnings into ResolverWarnings, and
 * reads SceneInfo from each chosen alternative, which may fetch content through the IUriGetter at
 * that moment. Static helpers wrap and unwrap a serialized Model as the escaped text of an "entry"
 * element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using Selroto.Utilities.General;
using Selroto.Vdf.Converters.Vdom;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Mse.ShowStructure
{
	public class MasterTemplate
	{
		public const string XmlVdfModelNodeName = "model_xml";

		public ISet<string> RequiredAlternatives { get { return requiredAlternatives; } }
		public IList<ISceneSelector> SceneSelectors { get { return sceneSelectors; } }
		public List<string> ResolverWarnings { get { return resolverWarnings; } }

		private readonly List<string> resolverWarnings = new List<string>();
		private readonly IList<ISceneSelector> sceneSelectors = new List<ISceneSelector>();
		/// <summary>
		/// Reassigned on every Load, while sceneSelectors is only appended to, so a second Load
		/// replaces required alternatives but adds its layers to the earlier ones.
		/// </summary>
		private HashSet<string> requiredAlternatives = new HashSet<string>();

		/// <summary>
		/// The model is written as indented XML without a declaration and stored as the text value
		/// of the element, so its markup is escaped, giving something like &lt;entry
		/// name="model_xml"&gt;&amp;lt;...&amp;gt;&lt;/entry&gt;.
		/// </summary>
		public static string GetNodeXmlFromModel(Model model)
		{
			var result = new XElement("entry", new XAttribute("name", XmlVdfModelNodeName));

			var sb = new StringBuilder();
			var settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };
			var writer = XmlWriter.Create(sb, settings);
			VdfSerializer.WriteModel(model, writer);
			writer.Close();
			result.Value = sb.ToString();

			return result.ToString();
		}

		/// <summary>
		/// Inverse of GetNodeXmlFromModel: the outer element's unescaped text is parsed as the
		/// model. A null or empty string, or an element with no text, yields an empty Model; parse
		/// errors are rethrown unchanged.
		/// </summary>
		public static Model GetModelFromNodeXml(string xml)
		{
			try
			{
				if (string.IsNullOrEmpty(xml) == true) return new Model();

				XElement xe = XElement.Parse(xml);
				return (string.IsNullOrEmpty(xe.Value) ? new Model() : VdfSerializer.ReadModel(XmlReader.Create(new System.IO.StringReader(xe.Value))));
			}
			catch(System.Exception) 
			{
				throw;
			}
		}

		/// <summary>
		/// XElement.Parse throws on malformed input. Required alternatives are set even when there
		/// is no "layers" entry, in which case no selectors are added.
		/// </summary>
		public void Load(string xml, IUriGetter uriGetter = null)
		{
			var root = XElement.Parse(xml);

			requiredAlternatives = GetRequiredAlternatives(root);

			var layers = GetLayers(root);
			if (layers == null) return;

			foreach (var oneOf in layers.Elements("one_of"))
			{
				// A missing layer_alternative attribute gives a null LayerAlternative, which the
				// resolver treats as a layer with no gating variable.
				var selector = new SceneSelector((string)oneOf.Attribute("layer_alternative"));
				SceneSelectors.Add(selector);

				foreach (var reflink in oneOf.Elements("reflink"))
				{
					AddAlternativeToSelector(selector, reflink, uriGetter);
				}
			}
		}

		/// <summary>
		/// Warnings are cleared first, so they describe only the latest call. A layer contributes
		/// nothing when its resolver returns null, and reading SceneInfo here can throw
		/// UriGetterException from a failed fetch.
		/// </summary>
		public ICollection<ISceneInfo> ResolveSceneInfos(IDictionary<string, string> context, IDictionary<string, string> defaults)
		{
			var result = new List<ISceneInfo>();

			resolverWarnings.Clear();

			if (SceneSelectors == null || SceneSelectors.Count == 0) return result;

			foreach (var selector in SceneSelectors)
			{
				var layerAlt = string.IsNullOrEmpty(selector.LayerAlternative) ? "(nameless)" : selector.LayerAlternative;

				if (selector.Alternatives.Count < 1)
				{
					resolverWarnings.Add("Layer [" + layerAlt + "] has no valid sceneinfo alternatives.");
					continue;
				}

				var resolver = new SceneSelectorResolver(selector.LayerAlternative);
				foreach (var alternative in selector.Alternatives)
				{
					resolver.Add(alternative);
				}

				// A null defaults dictionary is replaced by an empty one so the resolver can call
				// TryGetValue on it.
				var resolved = resolver.ResolveSceneInfo(context, defaults ?? new Dictionary<string, string>(), RequiredAlternatives);
				if (string.IsNullOrEmpty(resolver.Warning) == false)
				{
					resolverWarnings.Add(resolver.Warning);
				}

				if (resolved != null)
				{
					if (resolved.SceneInfo == null)
					{
						resolverWarnings.Add("A scene was resolved for layer [" + layerAlt + "], but the SceneInfo is null.");
						continue;
					}

					result.Add(resolved.SceneInfo);
				}
			}

			return result;
		}

		/// <summary>
		/// Each child element of the entry contributes its name attribute; a child without one adds
		/// null to the set. SingleOrDefault throws if two entries share this name.
		/// </summary>
		private static HashSet<string> GetRequiredAlternatives(XContainer root)
		{
			var result = new HashSet<string>();
			var requiredAlts =
				root.Elements("entry").SingleOrDefault(elem => (string)elem.Attribute("name") == "required_alternatives");

			if (requiredAlts == null) return result;

			foreach (var alternativeName in requiredAlts.Elements().Select(entry => (string)entry.Attribute("name")))
			{
				result.Add(alternativeName);
			}

			return result;
		}

		private static XElement GetLayers(XContainer root)
		{
			return root.Elements("entry").SingleOrDefault(item => (string)item.Attribute("name") == "layers");
		}

		/// <summary>
		/// Each non-empty attribute becomes a context variable keyed by its XName text, and the
		/// element text becomes the path; for example &lt;reflink concept="news"
		/// variant=""&gt;a.xml&lt;/reflink&gt; yields {concept: news} and path "a.xml".
		/// </summary>
		private static void AddAlternativeToSelector(ISceneSelector target, XElement refNode, IUriGetter uriGetter = null)
		{
			var alternative = new SceneSelectorAlternative { UriGetter = uriGetter };
			target.Alternatives.Add(alternative);

			foreach (var attr in refNode.Attributes())
			{
				if (string.IsNullOrEmpty(attr.Value)) continue;
				alternative.ContextVariables.Add(attr.Name.ToString(), attr.Value);
			}

			alternative.SceneInfoPath = refNode.Value;
		}
	}

	public class SceneSelector : ISceneSelector
	{
		public SceneSelector(string layerAlternative)
		{
			LayerAlternative = layerAlternative;
		}

		public string LayerAlternative { get; private set; }
		public IList<ISceneSelectorAlternative> Alternatives { get { return alternatives; } }

		private readonly List<ISceneSelectorAlternative> alternatives = new List<ISceneSelectorAlternative>();
	}

	public interface ISceneSelector
	{
		string LayerAlternative { get; }
		IList<ISceneSelectorAlternative> Alternatives { get; }
	}

	public class SceneSelectorAlternative : ISceneSelectorAlternative
	{
		private ISceneInfo sceneInfo;

		public IUriGetter UriGetter { get; set; }

		/// <summary>
		/// Loaded on first read when a getter and path are present; a non-200 status throws. A 200
		/// with empty content leaves the value null, so the next read fetches again, while a
		/// non-empty result is cached. The setter bypasses fetching.
		/// </summary>
		public ISceneInfo SceneInfo
		{
			get
			{
				if (sceneInfo == null && UriGetter != null && string.IsNullOrEmpty(SceneInfoPath) == false)
				{
					var getterResult = UriGetter.GetUri(SceneInfoPath);
					var result = getterResult.Content;
					var status = getterResult.Status;

					if (status != System.Net.HttpStatusCode.OK)
					{
						// We only want to throw if we do not get a 200. Because then the filter crashes when the file is not accessible,
						// and this in turn causes some Vdf tools to throw, which should be ignored in the filter case.
						throw new UriGetterException(result, status);
					}

					if (string.IsNullOrEmpty(result) == false)
					{
						sceneInfo = new SceneInfo(result);
					}
				}

				return sceneInfo;
			}
			set { sceneInfo = value; }
		}

		public string SceneInfoPath { get; set; }
		public IDictionary<string, string> ContextVariables { get { return contextVariables; } }

		private readonly IDictionary<string, string> contextVariables = new Dictionary<string, string>();
	}

	public interface ISceneSelectorAlternative
	{
		string SceneInfoPath { get; }
		IDictionary<string, string> ContextVariables { get; }
		ISceneInfo SceneInfo { get; }
	}

	public class SceneSelectorResolver
	{
		public SceneSelectorResolver(string layerAlternative)
		{
			LayerAlternative = layerAlternative;
			SceneSelectorAlternatives = new List<ISceneSelectorAlternative>();
		}

		public string Warning { get; private set; }
		public string LayerAlternative { get; private set; }
		public IList<ISceneSelectorAlternative> SceneSelectorAlternatives { get; private set; }

		/// <summary>
		/// Gate checks come before matching. Because &amp;&amp; short-circuits, defaults are
		/// consulted only when the context lacks the layer key, so a context entry with an empty
		/// value returns null even if defaults hold a value, and without setting Warning.
		/// </summary>
		public ISceneSelectorAlternative ResolveSceneInfo(
			IDictionary<string, string> testContext,
			IDictionary<string, string> defaultAlternatives,
			IEnumerable<string> requiredAlternatives = null
		)
		{
			if (string.IsNullOrEmpty(LayerAlternative) == false)
			{
				// Special rule, if the context does not contain our alternative variable, we should not return anything.
				string viz;
				string @default = null;

				if (testContext.TryGetValue(LayerAlternative, out viz) == false && defaultAlternatives.TryGetValue(LayerAlternative, out @default) == false)
				{
					Warning = "Resolving for layer: " + LayerAlternative + ", but the context does not contain this key: " + testContext.CommaText();
					return null;
				}

				if (string.IsNullOrEmpty(viz) && string.IsNullOrEmpty(@default)) return null;
			}

			// Special rule, if the context does not contain *any* of the required alternatives we should not return anything.

			if (requiredAlternatives != null && requiredAlternatives.Any(key => testContext.ContainsKey(key) == false && defaultAlternatives.ContainsKey(key) == false))
			{
				return null;
			}

			return FindBestAlternative(testContext, defaultAlternatives);
		}

		/// <summary>
		/// An alternative matches when no key it shares with the context has a different value;
		/// keys present on only one side are ignored. Matching is tried on the raw context, then
		/// with defaults for mismatched keys, then narrowed by adding further defaults, then
		/// tie-broken.
		/// </summary>
		public ISceneSelectorAlternative FindBestAlternative(IDictionary<string, string> testContext, IDictionary<string, string> defaultAlternatives)
		{
			ISet<string> mismatches = new HashSet<string>();
			// Copied so that applying defaults never changes the caller's dictionary.
			var contextCopy = new Dictionary<string, string>(testContext);
			var matches = GetMatchingSceneSelectorAlternatives(contextCopy, ref mismatches);

			if (matches.Count == 0)
			{
				// No matching alterantives. Let's add default values of mismatched variables and see if we can then find a match.
				foreach (var mismatch in mismatches)
				{
					string @default;
					defaultAlternatives.TryGetValue(mismatch, out @default);
					if (string.IsNullOrEmpty(@default) == false)
					{
						// Only keys that caused a mismatch, and only non-empty defaults, overwrite
						// context values here.
						contextCopy[mismatch] = @default;
					}
				}
				matches = GetMatchingSceneSelectorAlternatives(contextCopy);
			}

			// Example: alternatives {concept: news, variant: a} and {concept: news, variant: b},
			// context {concept: news}, defaults {variant: b}; adding variant=b leaves one match,
			// so the loop stops. A default that removes every match is taken back out; one that
			// leaves several stays in.
			if (matches.Count > 1)
			{
				// See if we get only one match by adding missing variables from defaults, starting with the most important ones.
				var missingVars = GetMissingVariables(defaultAlternatives, contextCopy);
				var importanceOrderedVars = OrderVariablesByImportance(missingVars);

				foreach (var varName in importanceOrderedVars)
				{
					contextCopy[varName] = defaultAlternatives[varName];
					var matches2 = GetMatchingSceneSelectorAlternatives(contextCopy);
					if (matches2.Count == 1)
					{
						matches = matches2;
						break;
					}
					else if (matches2.Count == 0)
					{
						contextCopy.Remove(varName);
					}
				}
			}

			// The matches list may predate variables added above, so each is rechecked against
			// contextCopy. An alternative whose variables equal contextCopy wins at once, then one
			// equal to the original context, then the highest match count, the first seen winning
			// ties.
			if (matches.Count > 1)
			{
				// Count the matches
				ISceneSelectorAlternative bestMatch = null;
				ISceneSelectorAlternative exactMatch = null;
				var maxMatchCount = -1;

				foreach (var match in matches)
				{
					var matchResult = Match(contextCopy, match.ContextVariables);

					if (matchResult.Matched)
					{
						if (DictionariesAreEqual(contextCopy, match.ContextVariables))
						{
							return match;
						}

						if (matchResult.MatchCount > maxMatchCount)
						{
							maxMatchCount = matchResult.MatchCount;
							bestMatch = match;
						}

						if (DictionariesAreEqual(testContext, match.ContextVariables))
						{
							exactMatch = match;
						}
					}
				}

				if (exactMatch != null) return exactMatch;
				if (bestMatch != null) return bestMatch;
			}

			// With nothing matching, the first alternative is used anyway and a warning is
			// recorded.
			if (matches.Count == 0 && SceneSelectorAlternatives.Count > 0)
			{
				Warning = "Could not resolve scene, using first alternative on layer: " + LayerAlternative + ". Context is: " + testContext.CommaText();
				return SceneSelectorAlternatives[0];
			}

			if (matches.Count == 1) return matches[0];

			// Reached when several matches remain but none still matches the final contextCopy, or
			// when the resolver holds no alternatives at all.
			Warning = "We have not managed to resolve to one scene info alternative. We have ended up with " + matches.Count +
				" alternatives on layer: [" + LayerAlternative + "]. Context is: [" + testContext.CommaText() + "]";

			return null;
		}

		public void Add(ISceneSelectorAlternative alternative)
		{
			SceneSelectorAlternatives.Add(alternative);
		}

		/// <summary>
		/// Keys present in m1 but not in m2.
		/// </summary>
		internal static ISet<string>  GetMissingVariables(IDictionary<string, string> m1, IDictionary<string, string> m2)
		{
			return new HashSet<string>(m1.Keys.Except(m2.Keys));
		}

		/// <summary>
		/// Puts "concept", then the layer's own variable, then "variant" first when present;
		/// remaining keys follow in set order.
		/// </summary>
		internal IList<string> OrderVariablesByImportance(ICollection<string> vars)
		{
			var result = new List<string>(vars.Count);
			var copy = new HashSet<string>(vars);

			TransferFromSetToSeq("concept", copy, result);
			if (string.IsNullOrEmpty(LayerAlternative) == false)
			{
				TransferFromSetToSeq(LayerAlternative, copy, result);
			}
			TransferFromSetToSeq("variant", copy, result);

			result.AddRange(copy);

			return result;
		}

		/// <summary>
		/// Values are compared with ordinal string equality on keys present in both dictionaries;
		/// MatchCount counts equal values and Mismatches collects keys whose values differ.
		/// </summary>
		internal static MatchResult Match(IDictionary<string, string> context1, IDictionary<string, string> context2)
		{
			var result = new MatchResult();
			string val;

			foreach (var oKVP in context1)
			{
				if (context2.TryGetValue(oKVP.Key, out val))
				{
					if (oKVP.Value == val)
					{
						result.MatchCount++;
					}
					else
					{
						result.Mismatches.Add(oKVP.Key);
					}
				}
			}

			return result;
		}

		internal class MatchResult
		{
			public int MatchCount { get; set; }
			/// <summary>
			/// True when there are zero shared keys too, so an alternative without context
			/// variables matches any context.
			/// </summary>
			public bool Matched { get { return Mismatches.Count == 0; } }
			public ISet<string> Mismatches { get { return mismatches; } }

			private readonly ISet<string> mismatches = new HashSet<string>();
		}

		private static void TransferFromSetToSeq(string key, ISet<string> set, IList<string> seq)
		{
			if (set.Contains(key) == false) return;

			set.Remove(key);
			seq.Add(key);
		}

		/// <summary>
		/// Equal when both have the same count and every key of the first maps to an equal value in
		/// the second.
		/// </summary>
		private static bool DictionariesAreEqual<TKey, T>(IDictionary<TKey, T> dictionary1, IDictionary<TKey, T> dictionary2)
		{
			if (dictionary1.Count != dictionary2.Count) return false;

			foreach (var pair in dictionary1)
			{
				T other;
				if (dictionary2.TryGetValue(pair.Key, out other) == false || pair.Value.Equals(other) == false) return false;
			}

			return true;
		}

		private IList<ISceneSelectorAlternative> GetMatchingSceneSelectorAlternatives(IDictionary<string, string> context)
		{
			return SceneSelectorAlternatives.Where(alternative => Match(context, alternative.ContextVariables).Matched).ToList();
		}

		/// <summary>
		/// Besides the matches, gathers the union of mismatched keys across all non-matching
		/// alternatives, which FindBestAlternative uses to choose which defaults to apply; the set
		/// is cleared first.
		/// </summary>
		private IList<ISceneSelectorAlternative> GetMatchingSceneSelectorAlternatives(IDictionary<string, string> context, ref ISet<string> mismatches)
		{
			var result = new List<ISceneSelectorAlternative>();
			mismatches.Clear();

			foreach (var alternative in SceneSelectorAlternatives)
			{
				var matchResult = Match(context, alternative.ContextVariables);
				if (matchResult.Matched)
				{
					result.Add(alternative);
				}
				else
				{
					mismatches.UnionWith(matchResult.Mismatches);
				}
			}

			return result;
		}
	}
}

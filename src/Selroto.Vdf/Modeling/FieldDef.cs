using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Modeling
{
	/// <summary>
	/// Defines a field.
	/// </summary>
	public sealed class FieldDef : IDisplayable
	{
		/// <summary>
		/// Populated only by the constructor that takes a default value map; every other
		/// constructor leaves it null and relies on the read-only wrapper instead.
		/// </summary>
		private readonly IDictionary<string, string> subFieldDefaultValueMap;
		private readonly ReadOnlyDictionary<string, string> readOnlySubFieldDefaultValueMapWrapper;
		private static readonly ReadOnlyCollection<string> EmptyVariableList = new ReadOnlyCollection<string>(new string[0]);
		private static readonly ReadOnlyCollection<FieldDef> EmptySubFieldList = new ReadOnlyCollection<FieldDef>(new FieldDef[0]);
		private readonly ReadOnlyVdfElementExtensionCollection extensions;

		/// <summary>
		/// Chains through the default-value constructor, so name and type checks run before
		/// DisplayAttributes is set.
		/// </summary>
		public FieldDef(
			string name,
			TypeDef typeDef,
			DisplayAttributes displayAttributes,
			string defaultValue,
			IEnumerable<FieldDef> subFieldDefs = null,
			FieldDefOptions options = null,
			bool mandatory = false) : this(
				name,
				typeDef,
				defaultValue,
				subFieldDefs,
				options,
				mandatory)
		{
			DisplayAttributes = displayAttributes;
		}

		public FieldDef(
			string name,
			TypeDef typeDef,
			DisplayAttributes displayAttributes,
			IEnumerable<KeyValuePair<string, string>> subFieldDefaultValueMap,
			string defaultValue = null,
			IEnumerable<FieldDef> subFieldDefs = null,
			FieldDefOptions options = null,
			bool mandatory = false) : this(
				name,
				typeDef,
				defaultValue,
				subFieldDefs,
				options,
				mandatory)
		{
			// A null map is rejected here, whereas the chained constructors accept null for their
			// optional collections.
			if (subFieldDefaultValueMap == null)
			{
				throw new ArgumentNullException("subFieldDefaultValueMap");
			}

			DisplayAttributes = displayAttributes;

			this.subFieldDefaultValueMap = new Dictionary<string, string>();
			// The wrapper is created before filling so it views the same dictionary; it replaces
			// the empty wrapper assigned by the base constructor. Duplicate keys in the input make
			// Add throw.
			this.readOnlySubFieldDefaultValueMapWrapper = new ReadOnlyDictionary<string, string>(this.subFieldDefaultValueMap);
			foreach (var kvp in subFieldDefaultValueMap)
			{
				this.subFieldDefaultValueMap.Add(kvp);
			}
		}

		public FieldDef(
			string name,
			TypeDef typeDef,
			string defaultValue,
			IEnumerable<FieldDef> subFieldDefs = null,
			FieldDefOptions options = null,
			bool mandatory = false) : this(
				name,
				typeDef,
				subFieldDefs,
				options,
				mandatory)
		{
			DefaultValue = defaultValue;
		}

		public FieldDef(
			string name,
			TypeDef typeDef,
			DisplayAttributes displayAttributes,
			IEnumerable<FieldDef> subFieldDefs = null,
			FieldDefOptions options = null,
			bool mandatory = false) : this(
				name,
				typeDef,
				subFieldDefs,
				options,
				mandatory)
		{
			DisplayAttributes = displayAttributes;
		}

		/// <summary>
		/// Base constructor that every public overload reaches. Name must be non-null and non-empty
		/// and typeDef non-null. Editable defaults to true unless options say otherwise.
		/// </summary>
		public FieldDef(
			string name,
			TypeDef typeDef,
			IEnumerable<FieldDef> subFieldDefs = null,
			FieldDefOptions options = null,
			bool mandatory = false)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name", "Field name must be given");
			}
			if (typeDef == null)
			{
				throw new ArgumentNullException("typeDef", "Creation of a field definition requires a type definition.");
			}
			if (name == string.Empty)
			{
				throw new ArgumentException("Invalid name specified.", "name");
			}

			// Assigned first so SubFieldDefaultValueMap never returns null, even when no map was
			// given.
			readOnlySubFieldDefaultValueMapWrapper = ReadOnlyDictionary<string, string>.Empty;

			Name = name;
			TypeDef = typeDef;
			// The input sequence is copied, so later changes to the caller's collection do not
			// affect this field.
			SubFieldDefs = subFieldDefs == null ? EmptySubFieldList : new List<FieldDef>(subFieldDefs).AsReadOnly();
			Editable = true;

			if (options == null)
			{
				PublishingVariables = EmptyVariableList;
				IndexingVariables = EmptyVariableList;
				extensions = new ReadOnlyVdfElementExtensionCollection();
			}
			else
			{
				PublishingVariables = BuildFieldMarkerCollection(options.PublishingVariables);
				IndexingVariables = BuildFieldMarkerCollection(options.IndexingVariables);
				UpdateService = options.UpdateService;
				Visibility = options.Visibility;
				Editable = options.Editable;
				Language = options.Language;
				extensions = options.Extensions != null ? new ReadOnlyVdfElementExtensionCollection(options.Extensions) : new ReadOnlyVdfElementExtensionCollection();
			}

			Mandatory = mandatory;
		}

		/// <summary>
		/// Derives a field from src with a new default value and sub fields. The sub field default
		/// map is not carried over, and Mandatory is left false.
		/// </summary>
		internal FieldDef(FieldDef src, string defaultValue, IEnumerable<FieldDef> subFieldDefs = null)
		{
			// A field whose type has a row model is a list, so a single scalar default value is
			// refused.
			if (src.TypeDef.RowModel != null && defaultValue != null)
			{
				throw new ArgumentException("The default value cannot be a scalar if the field being created is a list.", "defaultValue");
			}
			readOnlySubFieldDefaultValueMapWrapper = ReadOnlyDictionary<string, string>.Empty;
			Name = src.Name;
			TypeDef = src.TypeDef;
			SubFieldDefs = subFieldDefs == null ? EmptySubFieldList : new List<FieldDef>(subFieldDefs).AsReadOnly();
			DefaultValue = defaultValue;
			PublishingVariables = BuildFieldMarkerCollection(src.PublishingVariables);
			IndexingVariables = BuildFieldMarkerCollection(src.IndexingVariables);
			UpdateService = src.UpdateService;
			Visibility = src.Visibility;
			Editable = src.Editable;
			Language = src.Language;
			DisplayAttributes = src.DisplayAttributes;
			// Copied rather than shared so the new field owns its own read-only extension
			// collection.
			extensions = src.Extensions.Count != 0 ? new ReadOnlyVdfElementExtensionCollection(src.Extensions) : new ReadOnlyVdfElementExtensionCollection();
		}

		/// <summary>
		/// Gets the sub field definitions.
		/// Only applicable to choice and row type field definitions.
		/// </summary>
		/// <value>The sub field definitions.</value>
		public ReadOnlyCollection<FieldDef> SubFieldDefs { get; private set; }

		public ReadOnlyVdfElementExtensionCollection Extensions { get { return extensions; } }

		public DisplayAttributes DisplayAttributes { get; private set; }

		/// <summary>
		/// Gets the publishing variables for this field.
		/// </summary>
		/// <value>The publishing variables.</value>
		public ReadOnlyCollection<string> PublishingVariables { get; private set; }

		/// <summary>
		/// Gets the indexing variables for this field.
		/// </summary>
		/// <value>The indexing variables.</value>
		public ReadOnlyCollection<string> IndexingVariables { get; private set; }

		public FieldVisibility Visibility { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this field is editable.
		/// </summary>
		/// <value><c>true</c> if editable; otherwise, <c>false</c>.</value>
		public bool Editable { get; private set; }

		/// <summary>
		/// Gets default value of this field definition.
		/// </summary>
		/// <value>The default value.</value>
		public string DefaultValue { get; private set; }

		/// <summary>
		/// Gets language of this field definition.
		/// </summary>
		/// <value>The language.</value>
		public string Language { get; private set; }

		/// <summary>
		/// Gets the sub field default value map. Only valid for fields of soap:array type. The keys in this collection
		/// identify sub-field defs and pairing names to select the desired default value for a given sub-field.
		/// Each key is a string next to the element name separated
		/// by a colon: e.g. item:PersonType. 'item' is the name of a sub-field def defined in this field def,
		/// and 'PersonType' is the name if the type definition that has a default value specified.
		/// </summary>
		/// <value>The sub field default value map.</value>
		public IDictionary<string, string> SubFieldDefaultValueMap { get { return readOnlySubFieldDefaultValueMapWrapper; } }

		/// <summary>
		/// Gets the URI of the current feed selection, if the type definition has a choice that is defined
		/// by a CollectionSource object. Otherwise null.
		/// </summary>
		/// <value>The feed URI.</value>
		public Uri FeedUri
		{
			// Null when the type has no choice or the choice has no collection source.
			get
			{
				return TypeDef.Choice != null && TypeDef.Choice.CollectionSource != null ? TypeDef.Choice.CollectionSource.FeedUri: null;
			}
		}

		/// <summary>
		/// Gets the name of this field.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; private set; }

		public TypeDef TypeDef { get; private set; }

		/// <summary>
		/// Gets this fields update action service URI. May be null.
		/// </summary>
		/// <value>The update service.</value>
		public Uri UpdateService { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the field definition is "Mandatory" per the SOAP XSD.
		/// </summary>
		/// <value><c>true</c> if mandatory; otherwise, <c>false</c>.</value>
		public bool Mandatory { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the field is single-line string.
		/// </summary>
		/// <value><c>true</c> if singleline; otherwise, <c>false</c>.</value>
		public bool Singleline
		{
			get { return HasExtension(KnownForeignMarkup.SinglelineTag); }
		}

		/// <summary>
		/// Gets a value indicating whether the field is uppercase string.
		/// </summary>
		/// <value><c>true</c> if uppercase; otherwise, <c>false</c>.</value>
		public bool Uppercase
		{
			get { return HasExtension(KnownForeignMarkup.UppercaseTag); }
		}

		public override string ToString()
		{
			return "FieldDef: " + Name + " [" + TypeDef + "]";
		}

		/// <summary>
		/// Clones the options of this instance.
		/// </summary>
		/// <returns></returns>
		public FieldDefOptions CloneOptions()
		{
			// The collections are copied into writable lists, so the clone can be changed without
			// touching this field's read-only collections.
			return new FieldDefOptions
			{
				PublishingVariables = new List<string>(PublishingVariables),
				IndexingVariables = new List<string>(IndexingVariables),
				UpdateService = UpdateService,
				Editable = Editable,
				Visibility = Visibility,
				Language = Language,
				Extensions = new List<VdfElementExtension>(this.extensions)
			};
		}

		/// <summary>
		/// Creates a new FieldDef with an optional set of field def options overriding the ones in this instance.
		/// </summary>
		/// <param name="overridingOptions">The overriding options.</param>
		/// <returns></returns>
		public FieldDef Clone(FieldDefOptions overridingOptions = null)
		{
			// Without overriding options the clone keeps this field's own options. Overriding
			// options replace them completely instead of being merged.
			FieldDefOptions effectiveOptions = ((overridingOptions == null) ? CloneOptions() : overridingOptions);
			return new FieldDef(Name, TypeDef, DisplayAttributes, SubFieldDefaultValueMap, DefaultValue, SubFieldDefs, effectiveOptions, Mandatory);
		}

		/// <summary>
		/// Null or empty input gives the shared empty list. Null and empty entries are dropped. For
		/// example, {"a", "", null, "b"} becomes {"a", "b"}.
		/// </summary>
		private static ReadOnlyCollection<string> BuildFieldMarkerCollection(ICollection<string> source)
		{
			if (source == null || source.Count == 0)
			{
				return EmptyVariableList;
			}
			// Common case: when no entry needs filtering, a single array copy is enough.
			if (!source.Any(s => string.IsNullOrEmpty(s)))
			{
				return new ReadOnlyCollection<string>(source.ToArray());
			}
            return new ReadOnlyCollection<string>(source.Where(s => !string.IsNullOrEmpty(s)).ToArray());
		}

		/// <summary>
		/// Compares the full XName, so both namespace and local name must match.
		/// </summary>
		private bool HasExtension(XName tag)
		{
            return Extensions.Any(ext => ext.Name.Equals(tag));
		}
	}
}

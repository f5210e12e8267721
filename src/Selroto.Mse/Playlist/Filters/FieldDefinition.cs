/*
 * Describes the fields a playlist can be filtered on, the choices each field offers, and a default
 * set of them. A FieldDefinition holds FieldAlternatives objects. Each one either owns a fixed
 * dictionary of choices or, when its type is not "static", receives a dictionary later from a
 * named source. FieldDefinitionsManager seeds the definitions and loads subcategory data from the
 * MSE through a SubCategoryManager. When that manager reports IsComplete, the manager hands the
 * SubCategories dictionary down through every definition to every alternatives object, which keeps
 * it only if its Value is "SubCategories".
 */
using System.Collections.ObjectModel;
using Selroto.Collections;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Playlist.Filters
{
	/// <summary>
	/// An alternative to a certain field. If type is static, which is default, <see cref="StaticAlternatives"/>
	/// contains the alternatives. For type property, this represents a property
	/// name (<see cref="FieldAlternatives.Value"/>) which MUST be a dictionary otherwise
	/// things won't work.
	/// </summary>
	public class FieldAlternatives : NotifyPropertyChangedBase
	{
		/// <summary>
		/// Backing field for Type: "static" selects StaticAlternatives, and any other value selects
		/// DynamicAlternatives.
		/// </summary>
		private string type;
		private string propertyValue;
		private string selectionMode;
		/// <summary>
		/// NotifyAboutDynamicAlternatives replaces this whole dictionary, so the object returned by
		/// Alternatives can change after loading.
		/// </summary>
		private ObservableDictionary<string, string> dynamicAlternatives;

		public FieldAlternatives()
		{
			type = "static";
			propertyValue = string.Empty;
			selectionMode = "single";
			DynamicAlternatives = new ObservableDictionary<string, string>();
			StaticAlternatives = new ObservableDictionary<string, string>();
		}

		/// <summary>
		/// The fields are assigned directly, so an empty type or selection mode stays empty instead
		/// of taking the setter defaults, and no change notifications fire. Each alternative
		/// becomes a key with an empty value.
		/// </summary>
		public FieldAlternatives(string type, string value, string selMode, params string[] alts)
			: this()
		{
			this.type = type;
			propertyValue = value;
			selectionMode = selMode;
			foreach (var str in alts)
				StaticAlternatives.Add(str, string.Empty);
		}

		[Bind("type")]
		public string Type
		{
			get { return type; }
			set
			{
				// Empty input falls back to the default "static", while null is stored as given.
				if (value == string.Empty)
					value = "static";
				Set(ref type, value, () => Type);
			}
		}
		[Bind("value")]
		public string Value
		{
			get { return propertyValue; }
			set
			{
				Set(ref propertyValue, value, () => Value);
			}
		}
		[Bind("selectionmode")]
		public string SelectionMode
		{
			get { return selectionMode; }
			set
			{
				// Defaults the same way as Type: an empty value becomes "single".
				if (value == string.Empty)
					value = "single";
				Set(ref selectionMode, value, () => SelectionMode);
			}
		}
		public bool AllowsMultiSelection
		{
			// The match is exact and case-sensitive, so any other mode, including "Multi", counts
			// as single selection.
			get { return SelectionMode == "multi"; }
		}
		[BindTagName]
		public string Tag
		{
			// Fixed element name used for binding; the setter discards values, so binding can
			// assign it without effect.
			get { return "alternatives"; }
			set { }
		}
		[BindChildren]
		public ObservableDictionary<string, string> StaticAlternatives { get; set; }
		public ObservableDictionary<string, string> DynamicAlternatives
		{
			get { return dynamicAlternatives; }
			set { dynamicAlternatives = value; }
		}
		public ObservableDictionary<string, string> Alternatives
		{
			get
			{
				// Only an exact "static" picks the static dictionary. Any other type, e.g.
				// "property", yields the dynamic dictionary, which stays empty until a matching
				// notification arrives.
				return type == "static" ? StaticAlternatives : DynamicAlternatives;
			}
		}
		public void NotifyAboutDynamicAlternatives(string propertyName, ObservableDictionary<string, string> property)
		{
			// The dictionary is taken only when the source name equals Value, e.g. Value
			// "SubCategories" with propertyName "SubCategories". The change is raised under
			// Alternatives because that is the property consumers read.
			if (propertyName == Value)
				Set(ref dynamicAlternatives, property, () => Alternatives);
		}
	}

	/// <summary>
	/// A file definition is, in fact, just a list of all possible alternatives, more specifically
	/// a list of alternatives, the first which matches is the one which should be used.
	/// The reason for this is that not all alternatives exists everywhere, but fallbacks
	/// have to given in case they don't exist.
	/// </summary>
	public class FieldDefinition : NotifyPropertyChangedBase
	{
		private string name;
		private string displayName;
		private string description;
		private string type;

		public FieldDefinition()
		{
			name = string.Empty;
			displayName = string.Empty;
			description = string.Empty;
			type = string.Empty;
			Alternatives = new ObservableCollection<FieldAlternatives>();
		}

		/// <summary>
		/// A null alts leaves Alternatives empty, as for the plain text fields.
		/// </summary>
		public FieldDefinition(string name, string displayname, string type, string desc, FieldAlternatives alts)
			: this()
		{
			this.name = name;
			displayName = displayname;
			description = desc;
			this.type = type;
			if (null != alts)
				Alternatives.Add(alts);
		}

		[BindName]
		public string Name
		{
			get { return name; }
			set { Set(ref name, value, () => Name); }
		}

		[Bind("displayname")]
		public string DisplayName
		{
			get { return displayName; }
			set { Set(ref displayName, value, () => DisplayName); }
		}

		[Bind("description")]
		public string Description
		{
			get { return description; }
			set { Set(ref description, value, () => Description); }
		}

		[Bind("type")]
		public string Type
		{
			get { return type; }
			set { Set(ref type, value, () => Type); }
		}

		[BindChildren]
		public ObservableCollection<FieldAlternatives> Alternatives { get; set; }

		[BindTagName]
		public string Tag
		{
			get { return "fielddefinition"; }
			set { }
		}

		/// <summary>
		/// If you have a field which contains alternatives defined through
		/// another field, updates said alternatives when the base field
		/// gets updated.
		/// </summary>
		public void NotifyAboutDynamicAlternatives(string propertyName, ObservableDictionary<string, string> property)
		{
			// Forwards to every alternatives object, and each one decides from its own Value
			// whether the dictionary applies.
			foreach (FieldAlternatives a in Alternatives)
				a.NotifyAboutDynamicAlternatives(propertyName, property);
		}
	}

	public class FieldDefinitionsManager : FilterTreeHandler
	{
		/// <summary>
		/// Source of the dynamic subcategory choices; the constructor subscribes to its
		/// PropertyChanged.
		/// </summary>
		private SubCategoryManager subcategoryManager;
		private bool isComplete;

		public FieldDefinitionsManager()
		{
			Definitions = new ObservableCollection<FieldDefinition>();
			subcategoryManager = new SubCategoryManager();
			subcategoryManager.PropertyChanged += SubCategory_PropertyChanged;
		}

		[BindChildren(ElementFactory = typeof(FilterFactory))]
		public ObservableCollection<FieldDefinition> Definitions
		{
			get;
			set;
		}

		public ObservableDictionary<string, string> SubCategories
		{
			get { return subcategoryManager.SubCategories; }
		}

		public override bool IsComplete
		{
			get
			{
				return isComplete;
			}
			set
			{
				// Setting IsComplete without a prior Load still leaves the default definitions in
				// place before completion is announced.
				if (Definitions.Count == 0)
					AddDefaultDefinitions();
				Set(ref isComplete, value, () => IsComplete);
			}
		}

		public override void Load(string path, MseConnectionModel mse)
		{
			// Defaults are seeded before the request, so the definitions exist when the
			// subcategory data arrives and is pushed to them.
			if (Definitions.Count == 0)
				AddDefaultDefinitions();
			// The data is loaded into subcategoryManager, not into this manager, and the path
			// argument is not used.
			mse.LoadData(subcategoryManager, @"/config/playlists/filters/pilot", false);
		}

		public virtual void AddDefaultDefinitions()
		{
			// Existing definitions, whether loaded or from a template, are left untouched.
			if (Definitions.Count > 0)
				return;

			Definitions.Add(new FieldDefinition("Page", "Page", "alphanumeric", "Alphanumeric 4 digit page numbers.", null));
			Definitions.Add(new FieldDefinition("Description", "Description", "text", "Description of the element.", null));
			Definitions.Add(new FieldDefinition("TemplateName", "Template Name", "text", "Descriptive text for tooltip", null));
			Definitions.Add(new FieldDefinition("Layer", "Layer", "text", "Descriptive text for tooltip", null));
			Definitions.Add(new FieldDefinition("Channel", "Channel", "text", "Descriptive text for tooltip", null));
			Definitions.Add(new FieldDefinition("Concept", "Concept", "text", "Descriptive text for tooltip", null));
			Definitions.Add(new FieldDefinition("Variant", "Variant", "text", "Descriptive text for tooltip", null));
			Definitions.Add(new FieldDefinition("Category", "Category", "alternatives", "Descriptive text for tooltip",
				new FieldAlternatives("static", string.Empty, "single", "pilot", "video")));
			// Type "property" with Value "SubCategories" matches the name passed by
			// SubCategory_PropertyChanged, and "multi" allows several subcategories at once.
			Definitions.Add(new FieldDefinition("SubCategory", "Subcategory", "alternatives", "Descriptive text for tooltip",
				new FieldAlternatives("property", "SubCategories", "multi")));
			Definitions.Add(new FieldDefinition("Available", "Available", "alternatives", "Descriptive text for tooltip",
				new FieldAlternatives("static", string.Empty, "single", "Unknown", "Loading", "Finished")));
			Definitions.Add(new FieldDefinition("Loaded", "Loaded", "alternatives", "Descriptive text for tooltip",
				new FieldAlternatives("static", string.Empty, "single", "Unknown", "Loading", "Finished")));
			Definitions.Add(new FieldDefinition("TypeDescription", "Type", "alternatives", "Describes the type of element.",
				new FieldAlternatives("static", string.Empty, "single", "Element", "Video", "Image", "Group")));
			Definitions.Add(new FieldDefinition("Effect", "Effect", "text", "Descriptive text for tooltip", null));
		}

		/// <summary>
		/// Method for setting the designated filters for Copytool Templates.
		/// </summary>
		public void AddDefinitionsForTemplate()
		{
			// Unlike AddDefaultDefinitions, this replaces whatever is present with the four
			// template fields.
			if (Definitions.Count > 0)
				Definitions.Clear();

			Definitions.Add(new FieldDefinition("Name", "Name", "text", "Descriptive text for tooltip", null));
			Definitions.Add(new FieldDefinition("Description", "Description", "text", "Descriptive text for tooltip", null));
			Definitions.Add(new FieldDefinition("Duration", "Duration", "text", "Descriptive text for tooltip", null));
			Definitions.Add(new FieldDefinition("Keywords", "Keywords", "text", "The keywords for filtering and searching",
				null));
		}

		private void SubCategory_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs info)
		{
			// Reacts only to completion. At that point every definition receives the current
			// SubCategories dictionary.
			if (info.PropertyName == "IsComplete")
			{
				foreach (FieldDefinition def in Definitions)
					def.NotifyAboutDynamicAlternatives("SubCategories", SubCategories);
			}
		}
	}
}

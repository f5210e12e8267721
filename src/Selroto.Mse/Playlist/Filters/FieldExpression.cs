/*
 * Tests one playlist entry against one rule. Property selects a key accessor that reads a string
 * from each entry, Type and CaseSensitive select a comparison function, and Value is the text
 * compared against. The comparison function is built lazily in Matches and cleared whenever Type
 * or CaseSensitive change, so the next match rebuilds it from the current settings. The bound
 * properties let the expression be read from and written to a "field" XML element, and
 * FilterFactory maps that tag back to this class.
 */
namespace Selroto.Mse.Playlist.Filters
{
	using Selroto.Collections;
	using MseClient.Common;
	using MseClient.XmlBindings;
	using MseClient.XmlParser;
	using System;

	public class FieldExpression : NotifyPropertyChangedBase, IPlaylistFilter
	{
		private string property = string.Empty;
		private string fieldValue = string.Empty;
		private bool caseSensitive = false;
		private bool negated = false;
		private ComparisonType type;

		private Func<PlaylistEntry, string> keyAccessor;
		private Func<string, string, bool> compareFunction;


		public FieldExpression() { }
		public FieldExpression(string property, ComparisonType ctype, string val)
			: this()
		{
			Property = property;
			Type = ctype;
			this.fieldValue = val;
		}

		[Bind("property")]
		public string Property
		{
			get { return this.property; }
			set
			{
				// The accessor is looked up before Set so it is already in place when listeners
				// react to the change; Clone rebuilds it the same way from the property name.
				this.keyAccessor = PlaylistEntry.GetSortKeyAccessor(value);
				Set(ref this.property, value);
			}
		}

		[Bind("type")]
		public string TypeString
		{
			get
			{
				return this.type.ToString().ToLower();
			}
			set
			{
				try
				{
					// Parsing ignores case, so "contains" and "Contains" give the same type; an
					// unknown name is logged and the previous Type is kept.
					this.Type = (ComparisonType) Enum.Parse(typeof (ComparisonType), value, true);
				}
				catch
				{
					Utilities.Logging.AppLog.Warning("Tried to set FieldExpression.TypeString to unknown value: " + value);
				}
			}
		}

		public ComparisonType Type
		{
			get { return this.type; }
			set
			{
				// Dropping the cached function makes Matches rebuild it for the new type on its
				// next call.
				this.compareFunction = null;
				if (Set(ref this.type, value)) FirePropertyChanged("TypeString");
			}
		}
		public int Priority { get; set; }

		[Bind("casesensitive")]
		public bool CaseSensitive
		{
			get { return this.caseSensitive; }
			set
			{
				this.compareFunction = null;
				Set(ref this.caseSensitive, value);
			}
		}

		[Bind("negate")]
		public bool Negated
		{
			get { return this.negated; }
			set { Set(ref this.negated, value); }
		}

		[Bind("value")]
		public string Value
		{
			get { return this.fieldValue; }
			set { Set(ref this.fieldValue, value); }
		}

		[BindTagName]
		public string Tag
		{
			get
			{
				// Keep this as "field" to still be backwards compatible
				return "field";
			}
			set { }
		}

		public bool Matches(PlaylistEntry entry)
		{
			// Only filter if we actually have two values to compare against.
			if ((this.type == ComparisonType.Equals ? this.Value == null : String.IsNullOrEmpty(this.Value)))
				return true;

			if (this.compareFunction == null)
				this.compareFunction = Comparison.CompareFunction(this.type, CaseSensitive);

			var matched = InternalShouldInclude(entry);

			// Negation is applied after InternalShouldInclude, so an entry with no value for
			// Property fails the test and therefore passes a negated expression.
			return this.Negated
				? !matched
				: matched;
		}

		public bool ExecuteFilter(PlaylistEntry entry)
		{
			return ExecuteFilter(entry, Matches(entry));
		}

		public bool ExecuteFilter(PlaylistEntry entry, bool matchStatus)
		{
			return matchStatus;
		}

		public bool DependsOnProperty(string propertyName)
		{
			return this.Property == propertyName;
		}







		#region ICloneable Members

		public object Clone()
		{
			return new FieldExpression(property, type, fieldValue)
			{
				caseSensitive = caseSensitive,
				TypeString = TypeString,
				Negated = Negated,
				compareFunction = null,
				keyAccessor = PlaylistEntry.GetSortKeyAccessor(property)
			};
		}

		#endregion

		private bool InternalShouldInclude(PlaylistEntry entry)
        {
            if (entry == null)
				return false;

            if (keyAccessor == null)
				return false;

            if (compareFunction == null)
				return false;

            var entryValue = keyAccessor(entry);
            // The same null-versus-empty rule as for Value applies here: an entry whose key is
            // missing never matches.
            if (type == ComparisonType.Equals ? entryValue == null : String.IsNullOrEmpty(entryValue)) 
                return false;
			if (type == ComparisonType.Equals ? this.Value == null : String.IsNullOrEmpty(this.Value))
				return false;

			return compareFunction(entryValue, this.Value);
		}
	}
}

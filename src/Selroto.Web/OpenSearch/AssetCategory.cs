/*
 * Immutable category value made of a required term and an optional scheme and label. All three are
 * fixed at construction and exposed through read-only properties.
 */
using System;

namespace Selroto.Web.OpenSearch
{
	public class AssetCategory
	{
		private readonly string term;
		private readonly string scheme;
		private readonly string label;

        /// <summary>
        /// The single-argument form leaves scheme and label null.
        /// </summary>
        public AssetCategory(string term) : this(term, null, null)
        {
        }

		public AssetCategory(string term, string scheme, string label)
		{
			if (term == null)
			{
				throw new ArgumentNullException("term");
			}

			this.term = term;
			this.scheme = scheme;
			this.label = label;
		}

		public string Term
		{
			get { return this.term; }
		}

		public string Scheme
		{
			get { return this.scheme; }
		}

		public string Label
		{
			get { return this.label; }
		}
	}
}

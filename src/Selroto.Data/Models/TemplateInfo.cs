using System;
using System.Collections.Generic;
using System.Linq;
using Selroto.Vdf.Modeling;

namespace Selroto.Data.Models
{
	/// <summary>
	/// Represents a Template element from the data and design services REST API.
	/// </summary>
	public class TemplateInfo
	{
		public string TemplateId { get; set; }

		public string Description { get; set; }

		public DateTime SavedDate { get; set; }

		public Uri ThumbnailUri { get; set; }

		public Uri TemplateUri { get; set; }

		public bool IsObjectBased { get; set; }

		public bool HasUpdateScript { get; set; }

		/// <summary>
		/// Left null unless set, so readers must handle a missing list.
		/// </summary>
		public List<Tag> Tags { get; set; }
	}
}

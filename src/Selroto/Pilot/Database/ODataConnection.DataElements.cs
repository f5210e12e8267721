/*
 * Reads data elements through the OData `service` field, either as one element rendered to an XML
 * string or as lists filtered by template, concept, dates and flags, plus a few small lookups.
 * Every query passes a "cs" query option listing the column paths it then reads. GetDataElements,
 * GetDataList and GetDataElementsPaged all end in GetDataListInternal, whose two ref arguments
 * pick one of three modes: count only, paged, or the full sorted list. The remaining lookups use
 * `service` and `connectionString` independently of each other.
 */
namespace Selroto.Pilot.Database
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Data.Services.Client;
	using System.Data.SqlClient;
	using System.Data;
	using Selroto.Pilot.Database.Entities;
	using Selroto.Pilot.Database.Boundary;
	using ODataServerLib.Views;
	using System.Data.Common;
	using System.Xml.Linq;

	internal partial class ODataConnection : Boundary.IDatabaseConnection, IDisposable, Boundary.IDatabaseNotifications, Boundary.IDatabaseArchive
	{
		#region IDatabaseConnection Members

		/// <summary>
		/// Returns null unless the main query yields exactly one row, because Single throws
		/// InvalidOperationException on zero or several matches. The category, channel,
		/// generated-template and command lookups then each run one after another and keep their
		/// default-constructed instance when they fail.
		/// </summary>
		public string GetDataElementXml( int elementId )
		{
			IQueryable<PlakatInfoPlakatVariantsVariantPlakatData> query = from q in service.PlakatInfoPlakatVariantsVariantPlakatData.AddQueryOption( "cs", "variant/category_id"
																																		 + ",plakat_data/pid"
																																		 + ",plakat_data/dnr"
																																		 + ",plakat_data/description"
																																		 + ",plakat_data/custom_stops"
																																		 + ",variant/stop_points"
																																		 + ",plakat_info/navn"
																																		 + ",plakat_data/status"
																																		 + ",plakat_data/content"
																																		 + ",plakat_data/content_data"
																																		 + ",plakat_data/default_alternatives" )
																																		 where q.plakat_data.dnr == elementId
																																		 select q;

			PlakatInfoPlakatVariantsVariantPlakatData cache = new PlakatInfoPlakatVariantsVariantPlakatData();

			try
			{
				cache = query.Single();
			}
			catch ( InvalidOperationException )
			{
				return null;
			}

			// A null category id on the variant is looked up as 0.
			var query2 = from q in service.Category.AddQueryOption( "cs", "category/channel_id,category/category_name" )
									 where q.category.category_id == (int)( cache.variant.category_id ?? 0 )
									 select q;

			ODataServerLib.Views.Category cacheCategory = new ODataServerLib.Views.Category();

			// An empty catch lets the method go on with the default Category when zero or several
			// rows match; the next query reads channel_id from whatever object is held here.
			try
			{
				cacheCategory = query2.Single();
			}
			catch ( InvalidOperationException )
			{
			}

			var query3 = from q in service.OutputChannel.AddQueryOption( "cs", "output_channel/channel_name" )
									 where q.output_channel.channel_id == (int)( cacheCategory.category.channel_id ?? 0 )
									 select q;

			ODataServerLib.Views.OutputChannel cacheChannel = new ODataServerLib.Views.OutputChannel();

			try
			{
				cacheChannel = query3.Single();
			}
			catch ( InvalidOperationException )
			{
			}

			var query4 = from q in service.GeneratedTemplates.AddQueryOption( "cs", "generated_templates/live_update" )
									 where q.generated_templates.gid == cache.plakat_data.pid
									 select q;

			GeneratedTemplates cacheGeneratedTemplates = new GeneratedTemplates();

			try
			{
				cacheGeneratedTemplates = query4.Single();
			}
			catch ( InvalidOperationException )
			{
			}

			var query5 = from q in service.PlakatDataCmd.AddQueryOption( "cs", "plakat_data_cmd/strdata" )
									 where q.plakat_data_cmd.dnr == cache.plakat_data.dnr
									 select q;

			PlakatDataCmd cacheCommandString = new PlakatDataCmd();

			try
			{
				cacheCommandString = query5.Single();
			}
			catch ( InvalidOperationException )
			{
			}

			// The fallback is used both when custom_stops is null and when it is stored as -1. For
			// example, custom_stops null and stop_points 3 give continue_count "3". If stop_points
			// is also null, the entry text is empty.
			int dataNumber = cache.plakat_data.dnr;
			int templateId = cache.plakat_data.pid;
			string description = cache.plakat_data.description;
			string categoryName = cacheCategory.category.category_name;
			string channelName = cacheChannel.output_channel.channel_name;
			int? continueCount = cache.plakat_data.custom_stops ?? -1;
			if ( continueCount == -1 )
				continueCount = cache.variant.stop_points;
			string templateName = cache.plakat_info.navn;
			// -1 marks a missing live_update or status value.
			int liveUpdate = cacheGeneratedTemplates.generated_templates.live_update ?? -1;
			int status = cache.plakat_data.status ?? -1;
			string content = Base64ToString( cache.plakat_data.content );
			string content_data = Base64ToString( cache.plakat_data.content_data );
			string pilot_command_string = cacheCommandString.plakat_data_cmd.strdata;
			string defaultAlternatives = Base64ToString( cache.plakat_data.default_alternatives );

			// The category attribute is always the fixed text "pilot", and the subcategory and
			// viz_program attributes are added only when a name was found.
			XElement e = new XElement( "element",
				new XAttribute( "InstanceID", dataNumber ),
				new XAttribute( "description", description ),
				new XAttribute( "template_name", templateName ),
				new XAttribute( "category", "pilot" ) );
			if ( categoryName != null )
				e.Add( new XAttribute( "subcategory", categoryName ) );
			if ( channelName != null )
				e.Add( new XAttribute( "viz_program", channelName ) );

			XElement pilot = new XElement( "entry", new XAttribute( "name", "pilot" ),
				new XElement( "entry", new XAttribute( "name", "template_id" ), templateId ),
				new XElement( "entry", new XAttribute( "name", "continue_count" ), continueCount == null ? string.Empty : continueCount.ToString() ),
				new XElement( "entry", new XAttribute( "name", "template_name" ), templateName ),
				new XElement( "entry", new XAttribute( "name", "live_update" ), liveUpdate ),
				new XElement( "entry", new XAttribute( "name", "status" ), status ) );
			e.Add( pilot );

			e.Add( new XElement( "ref",
				new XAttribute( "name", "master_template" ),
				"/external/pilotdb/master_templates/" + templateId ) );

			// The decoded default_alternatives must be a single well-formed XML element, otherwise
			// XElement.Parse throws.
			e.Add( XElement.Parse( defaultAlternatives ) );

			// content is only tested for emptiness. When it is empty the command string goes out
			// as an entry; otherwise content_data is parsed as XML and appended.
			if ( String.IsNullOrEmpty( content ) )
				e.Add( new XElement( "entry", new XAttribute( "name", "pilot_command_string" ), pilot_command_string ) );
			else
				e.Add( XElement.Parse( content_data ) );

			return e.ToString();
		}

		public Entities.IDataElementEnumerator GetDataElements( int templateId, int conceptId,
			IDateRange dateRange, ElementFilter flags, int numberOfDays )
		{
			// Builds the whole list first, then wraps it in an enumerator.
			return new DataElementEnumerator( GetDataList( templateId, conceptId, dateRange, flags, numberOfDays ) );
		}

		public Entities.IDataElementList GetDataElementsPaged( int conceptId, int templateId, DateTime fromDate, DateTime toDate, int pageNumber,
			int pageSize, out bool hasMorePages )
		{

			// Clamps the range to at most 25 years back and 5 years ahead of now. For example, a
			// fromDate in 1900 becomes now minus 25 years.
			DateTime now = DateTime.Now;
			DateRange dr = new DateRange
			{
				Start = fromDate > now.AddYears( -25 ) ? fromDate : now.AddYears( -25 ),
				End = toDate < now.AddYears( 5 ) ? toDate : now.AddYears( 5 )
			};

			// A null count with a non-null more selects paged mode. Flags and numberOfDays are 0,
			// so only the clamped range filters. pageNumber is passed as the row skip count and
			// pageSize as the row limit.
			int? count = null;
			bool? more = false;

			IDataElementList il = GetDataListInternal( templateId, conceptId, dr, 0, 0, ref count, ref more, pageNumber, pageSize );
			// Becomes true only when a row beyond pageSize came back.
			hasMorePages = more ?? false;

			return il;
		}

		/// <summary>
		/// Template ids come first, then one PlakatData query runs per id. A repeated id yields
		/// repeated elements, and only DataNumber and Description are filled.
		/// </summary>
		public Entities.IDataElementList GetDataElementsUsingScriptUnit( string unitName )
		{
			var query = from q in service.TTemplateScripts.AddQueryOption( "cs", "t_template_scripts/template_id" )
									where q.t_template_scripts.unitname == unitName
									select q;

			// The ids are gathered into a list so the first query is fully read before the
			// per-template queries start.
			List<int> templateIds = new List<int>();
			foreach ( TTemplateScripts r in query )
			{
				templateIds.Add( r.t_template_scripts.template_id );
			}

			IDataElementList list = ListTypes.Create<IDataElementList>();

			foreach ( int templateId in templateIds )
			{
				var query2 = from q in service.PlakatData.AddQueryOption( "cs", "plakat_data/dnr,plakat_data/description" )
									   where q.plakat_data.pid == templateId
									   select q;

				foreach ( PlakatData r in query2 )
				{
					list.Add( new Entities.DataElement
					{
						DataNumber = r.plakat_data.dnr,
						Description = r.plakat_data.description
					} );
				}
			}

			return list;
		}

		public IDataElementList GetDataList( int templateId, int conceptId, IDateRange dateRange, ElementFilter flags, int numberOfDays )
		{
			// Both values null select the full-list mode, and both outputs are discarded.
			int? countDummy = null;
			bool? morePagesDummy = null;
			return GetDataListInternal( templateId, conceptId, dateRange, flags, numberOfDays, ref countDummy, ref morePagesDummy );
		}

		/// <summary>
		/// A non-null count returns only the row count and an empty list. Otherwise count is reset
		/// to null, and a non-null morePages selects paging with skip and top. With both null,
		/// every match is loaded and sorted in memory.
		/// </summary>
		public IDataElementList GetDataListInternal( int templateId, int conceptId, IDateRange dateRange, ElementFilter flags,
			int numberOfDays, ref int? count, ref bool? morePages, int skip = 0, int top = 0 )
		{
			IQueryable<PlakatDataPlakatInfoKonseptPlakatVariantsVariant> query = service.PlakatDataPlakatInfoKonseptPlakatVariantsVariant.
				AddQueryOption( "cs", "plakat_data/saved_date"
				+ ",plakat_info/navn"
				+ ",plakat_data/dnr"
				+ ",plakat_data/pid"
				+ ",plakat_data/lib_template"
				+ ",plakat_data/description"
				+ ",plakat_info/has_template" );

			// -1 disables the template filter, and likewise the concept filter below.
			if ( templateId != -1 )
				query = from e in query where e.plakat_data.pid == templateId select e;
			if ( conceptId != -1 )
				query = from e in query where e.plakat_data.konsept == conceptId select e;
			if ( flags.HasFlag( ElementFilter.OnlyNotFinished ) )
				query = from e in query where e.plakat_data.status == 0 select e;
			if ( flags.HasFlag( ElementFilter.OnlyLibraryItems ) )
				query = from e in query where e.plakat_data.lib_template == 1 select e;

			// Last24Hours overrides both the passed range and numberOfDays. Otherwise a positive
			// numberOfDays replaces the passed range; for example 7 keeps elements saved in the
			// last seven days.
			if ( flags.HasFlag( ElementFilter.Last24Hours ) )
				dateRange = new DateRange { End = DateTime.Now, Start = DateTime.Now.AddDays( -1 ) };
			else
			{
				if ( numberOfDays > 0 )
					dateRange = new DateRange { End = DateTime.Now, Start = DateTime.Now.AddDays( -numberOfDays ) };
			}

			// Both bounds are exclusive, so a row saved exactly at Start or End is left out.
			if ( dateRange != null )
				query = from e in query
								where e.plakat_data.saved_date < dateRange.End
								where e.plakat_data.saved_date > dateRange.Start
								select e;

			// Whatever the arguments, only used templates, variants and template-variant links
			// under a used and active concept are kept.
			query = from e in query
							where e.plakat_info.used == 1
							where e.konsept.used == 1
							where e.konsept.active == 1
							where e.plakat_variants.used == 1
							where e.variant.used == 1
							select e;

			if ( count != null )
			{
				count = query.Count();
				morePages = null;
				return ListTypes.Create<IDataElementList>();
			}

			count = null;

			IDataElementList il = ListTypes.Create<IDataElementList>();

			if ( morePages != null )
			{
				// Asks for top + 1 rows, newest first and then by template name, with a negative
				// skip treated as 0. With top 20, a 21st row sets morePages to true and is not
				// added. If no extra row comes back, morePages keeps the caller's value. top 0
				// returns an empty list with morePages true.
				int i = 0;
				query = query.OrderByDescending( e => e.plakat_data.saved_date ).ThenBy( e => e.plakat_info.navn ).Skip( skip < 0 ? 0 : skip ).Take( top + 1 );
				foreach ( PlakatDataPlakatInfoKonseptPlakatVariantsVariant e in query.ToList() )
				{
					i++;
					if ( i > top )
					{
						morePages = true;
						break;
					}

					// Paged items leave the template text, LibraryElement and Template unset.
					il.Add( new Entities.DataElement
					{
						DataNumber = e.plakat_data.dnr,
						TemplateIdentifier =
						{
							Identifier = e.plakat_data.pid,
						},
						SavedDate = e.plakat_data.saved_date ?? DateTime.MinValue,
						Description = e.plakat_data.description,
					} );
				}

				return il;
			}

			// All matches are loaded before sorting: newest first with OrderByDate, otherwise by
			// template name with case-sensitive ordinal comparison.
			IEnumerable<PlakatDataPlakatInfoKonseptPlakatVariantsVariant> pl = query.ToList().AsEnumerable();

			if ( flags.HasFlag( ElementFilter.OrderByDate ) )
				pl = pl.OrderByDescending( e => e.plakat_data.saved_date );
			else
				pl = pl.OrderBy( e => e.plakat_info.navn, StringComparer.Ordinal );

			foreach ( PlakatDataPlakatInfoKonseptPlakatVariantsVariant e in pl )
			{
				il.Add( new Entities.DataElement
				{
					DataNumber = e.plakat_data.dnr,
					TemplateIdentifier =
					{
						Identifier = e.plakat_data.pid,
						Text = e.plakat_info.navn
					},
					LibraryElement = e.plakat_data.lib_template ?? 0,
					SavedDate = e.plakat_data.saved_date ?? DateTime.MinValue,
					Description = e.plakat_data.description,
					Template = e.plakat_info.has_template ?? 0
				} );
			}

			// Null tells the caller that the list was not paged.
			morePages = null;

			return il;
		}

		public string GetDatabaseEncoding()
		{
			// A fixed value; the database is not queried.
			return "UTF8";
		}

		public string GetDatabaseName()
		{
			// The connection string itself serves as the database name.
			return connectionString;
		}

		/// <summary>
		/// HasValue is false when the background is null or empty, when no row matches, and when
		/// several rows match.
		/// </summary>
		public OptionalString GetDefaultBackground( int templateId, int conceptId )
		{
			var query = service.PlakatVariants.
				AddQueryOption( "cs", "plakat_variants/default_background" ).
				Where( q => q.plakat_variants.pid == templateId ).
				Where( q => q.plakat_variants.kid == conceptId );

			try
			{
				PlakatVariants pv = query.Single();

				return new OptionalString
				{
					HasValue = !string.IsNullOrEmpty( pv.plakat_variants.default_background ),
					Value = pv.plakat_variants.default_background
				};
			}
			catch ( InvalidOperationException )
			{
				return new OptionalString { HasValue = false, Value = null };
			}
		}

		public int GetDefaultConceptIdForTLTemplate( int templateId )
		{
			// The "d" query option is passed through as "true".
			var query = from q in service.VariantControlScenesTemplateControlScenes.AddQueryOption( "cs", "variant_control_scenes/concept_id" ).AddQueryOption ( "d", "true" )
									where q.variant_control_scenes.template_id == templateId
									select q;

			List<VariantControlScenesTemplateControlScenes> rq = query.ToList();

			// The first returned row wins; -1 means no control scene exists for the template.
			if ( rq.Count > 0 )
				return rq[0].variant_control_scenes.concept_id;

			return -1;
		}

		public int GetDescriptionColumnLength()
		{
			// A fixed length; the schema is not read.
			return 200;
		}
		#endregion
	}
}

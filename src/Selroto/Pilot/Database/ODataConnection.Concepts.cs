using System;
using System.Linq;
using Selroto.Pilot.Database.Boundary;

namespace Selroto.Pilot.Database
{
    /// <summary>Database connection that goes trough OData</summary>
    internal partial class ODataConnection : IDatabaseConnection, IDisposable, IDatabaseNotifications, IDatabaseArchive
    {
        /// <summary> Get background scene name by template, concept and variant ids.</summary>
        public string GetBackgroundSceneName(int templateId, int conceptId, int variantId)
        {

            var query = from p in service.VariantControlScenesControlScenes.AddQueryOption("cs", "control_scenes/background_scene")
                        where
                        p.variant_control_scenes.template_id == templateId &&
                        p.variant_control_scenes.concept_id == conceptId &&
                        p.variant_control_scenes.variant_id == variantId
                        select p;
			try
			{
				// First throws InvalidOperationException when nothing matches, which ends in a
				// null return; when several rows match, only the first is used.
				var result = query.First();
				return result.control_scenes.background_scene;
			}
			catch (InvalidOperationException) { } // no content in the database for this element
			return null;
        }

        /// <summary> Get the list of all categories. </summary>
        public Entities.ICategoryList GetCategoryList()
        {
            var values = ListTypes.Create<Entities.ICategoryList>();
            var query = service.Category.AddQueryOption("cs", "category/category_name,category/category_id,category/channel_id");
            // Sorting happens on the client after the whole set is read; names are upper-cased and
            // compared ordinally so that the order does not depend on the current culture.
            foreach (var item in query.AsEnumerable().OrderBy(q => q.category.category_name.ToUpper(), StringComparer.Ordinal))
            {
                values.Add(new Entities.Category{
                    CategoryIdentity = { Identifier = item.category.category_id, Text = item.category.category_name },
                    ChannelIdentifier = item.category.channel_id??0});
            }
            return values;
        }

        /// <summary> Query a set of change log items. </summary>
        /// <param name="startId"> The first change log item required. This is an SQL inequality. </param>
        /// <param name="lastKnownId">  Last change log identifier. </param>
        /// <param name="pageSize"> The maximum number of items to return. </param>
        public Entities.ChangeLogFragment GetChangeLogFragment(long startId, long lastKnownId, int pageSize)
        {
            var fragment = new Entities.ChangeLogFragment();
            // A page size of zero or less returns a fragment whose Items list is never created and
            // whose ids are not set to -1, unlike an empty result from the query.
            if (pageSize <= 0)
            {
                return fragment;
            }
            fragment.FirstId = -1; fragment.NextId = -1;
            fragment.Items = ListTypes.Create<Entities.IChangeLogItemList>();
            IQueryable<ODataServerLib.Views.Changelog> query = serviceTracking.Changelog.AddQueryOption("cs", "changelog/change_id,changelog/resource_id,changelog/resource_type,changelog/change_type,changelog/changed,changelog/changed_by");
                // A lastKnownId of -1 means no lower bound; otherwise the bound is inclusive, so
                // the item with that id is returned again.
                if (lastKnownId != -1) query = query.Where(q => q.changelog.change_id >= lastKnownId);
                if (startId != -1) query = query.Where(q => q.changelog.change_id <= startId);
                // startId serves only as an inclusive upper bound on change_id; when startId is -1
                // no upper bound applies. Rows come newest first, so with startId
                // -1 and pageSize 50 the fragment holds the 50 highest change ids at or above
                // lastKnownId.
                query = query.OrderByDescending(q => q.changelog.change_id).Take(pageSize);
                var items = query.ToArray();
                if (items.Any())
				{
					for (var i = 0; i < items.Length; i++)
					{
						var changeLogItem = new Entities.ChangeLogItem {
							 ChangeId = items[i].changelog.change_id,
							 ResourceId = items[i].changelog.resource_id,
							 ResourceType = GetResourceType(items[i].changelog.resource_type),
							 ChangeType = GetChangeType(items[i].changelog.change_type)
						};
						if(items[i].changelog.changed.HasValue) changeLogItem.Timestamp = items[i].changelog.changed.Value;
						// NextId ends as the change id of the last item added, which is the lowest
						// id in the page because of the descending order; it stays -1 if nothing
						// came back.
						fragment.NextId = changeLogItem.ChangeId;
						if (changeLogItem.ChangeId == lastKnownId) fragment.NextId = changeLogItem.ChangeId;
						fragment.Items.Add(changeLogItem);
					}
					// FirstId is the highest change id in the page. An empty page keeps both
					// FirstId and NextId at -1.
					if (fragment.Items.Count > 0) fragment.FirstId = fragment.Items[0].ChangeId;
				}
            return fragment;
        }

        /// <summary> Get the complete list of output channels. </summary>
        public Entities.IOutputChannelList GetChannelList()
        {
			var list = ListTypes.Create<Entities.IOutputChannelList>();

			var query = service.OutputChannel.AddQueryOption("cs", "output_channel/channel_id,output_channel/channel_name").Execute().AsEnumerable();
			foreach (var item in query.OrderBy(m => m.output_channel.channel_name.ToUpper(), StringComparer.Ordinal))
			{ list.Add(new Entities.OutputChannel {	Id = item.output_channel.channel_id, Name = item.output_channel.channel_name }); }
			return list;
        }

        /// <summary> Gets the channel name for a variant. </summary>
        public string GetChannelName(int templateId, int conceptId, int variantId)
        {
            var query = from p in service.VariantCategoryOutputChannel.AddQueryOption("cs", "output_channel/channel_name,category/category_name").AddQueryOption("d","true")
                        where p.variant.pid == templateId && p.variant.kid == conceptId && p.variant.vid == variantId
                        select p;
            try
			{
				// No match gives an empty string rather than null, unlike GetBackgroundSceneName.
				var result = query.AsEnumerable().ToArray();
				if (result.Any())
				{
					return result[0].output_channel.channel_name;
				}
			}
			catch (InvalidOperationException) { } // no content in the database for this element
            return string.Empty;
        }

		/// <summary> Gets a concept from the database. </summary>
		public Entities.Concept GetConcept(int conceptId)
        {
            return FillConceptSingle(service.Konsept.AddQueryOption("cs", "konsept/navn,konsept/kid,konsept/used,konsept/active,konsept/default_material,konsept/default_scene,konsept/audit_date").Where(q => q.konsept.kid == conceptId));
        }

        /// <summary> Reverse lookup ConceptId and VariantId based on concept name, variant name and template ID. </summary>
        public bool GetConceptAndVariantId(int templateId, string conceptName, string variantName, out long conceptId, out long variantId)
        {
            conceptId = -1;
            variantId = -1;
            var query = from p in service.KonseptPlakatVariantsVariant.AddQueryOption("cs", "konsept/kid,variant/vid")
                        where p.plakat_variants.pid == templateId && p.variant.name == variantName && p.konsept.navn == conceptName
                        select p;
            try
			{
				var result = query.AsEnumerable().ToArray();
				if (result.Length > 0)
				{
					conceptId = result[0].konsept.kid;
					variantId = result[0].variant.vid;
				}
				// True is returned even when nothing matched; in that case both ids stay at -1, so
				// callers must check the ids as well as the result.
				return true;
			}
			catch (InvalidOperationException) { } // no content in the database for this element
            return false;
        }


		/// <summary> Get the concept that a specific template uses. </summary>
		/// <param name="dataNumber">   The handle for the (a) template. </param>
		public Entities.OptionalString GetConceptForElement(int dataNumber)
		{
			var conceptId = 0;
			Entities.OptionalString result = new Entities.OptionalString { HasValue = false, Value = string.Empty };
			try
			{
                // Single throws InvalidOperationException when no row or more than one row matches
                // the data number; either case returns a result with HasValue false.
                var one = service.PlakatData.AddQueryOption("cs", "plakat_data/konsept").Where(q => q.plakat_data.dnr == dataNumber).Single();
                conceptId = one.plakat_data.konsept;
            }
			catch (InvalidOperationException) { return result; }
			try
			{
			    // The concept id from the first lookup is reused here; a missing concept also
			    // gives HasValue false with an empty Value.
			    var one =  service.Konsept.AddQueryOption("cs", "konsept/navn").Where(q => q.konsept.kid == conceptId).Single();
                result = new Entities.OptionalString {	HasValue = true, Value = one.konsept.navn };
            }
			catch (InvalidOperationException) { return result; }
			return result;
		}

        /// <summary> Get the list of concepts that have at least one template. </summary>
        public Entities.IIdentifiedTextList GetConceptList()
        {
            var list = ListTypes.Create<Entities.IIdentifiedTextList>();
            // Only concepts that are both active and used, with both flags equal to 1, are listed;
            // they are sorted by name on the client.
            var query = service.Konsept.AddQueryOption("cs", "konsept/kid,konsept/navn").Where(q => q.konsept.active==1).Where( q=> q.konsept.used == 1).ToList();
            foreach (var one in query.OrderBy(m => m.konsept.navn, StringComparer.Ordinal))
            { list.Add(new Entities.IdentifiedText { Identifier = one.konsept.kid, Text = one.konsept.navn }); }
            return list;
        }

        /// <summary> Get the list of concepts. </summary>
        public Entities.IConceptList GetConcepts(bool includeScenesAndImagesConcept, bool onlyUsed)
        {
            var list = ListTypes.Create<Entities.IConceptList>();
            var query = service.Konsept.AddQueryOption("cs", "konsept/kid,konsept/navn,konsept/active,konsept/audit_date,konsept/default_material,konsept/default_scene,konsept/used");
            foreach (var item in query.AsEnumerable().OrderBy(m => m.konsept.navn, StringComparer.Ordinal))
            {
                var concept = FillConcept(item);
                // Both flags set to include everything skips all filtering. Otherwise the concept
                // with id 0 is kept only when includeScenesAndImagesConcept is set, whatever its
                // Used flag, and every other concept is kept unless onlyUsed is set and it is not
                // used.
                if (includeScenesAndImagesConcept && !onlyUsed)
                {
                    list.Add(concept);
                } // Either return all or more specific cases
                else if (concept.Id == 0)
                {
                    if (includeScenesAndImagesConcept) list.Add(concept);
                }
                else if (!onlyUsed || concept.Used) list.Add(concept);
            }
            return list;
        }

		/// <summary> Get the concepts that are used by a template. </summary>
		public Entities.IIdentifiedTextList GetConceptsForTemplate(int templateId, bool onlyGetUsed)
        {
            // The dc option is passed with the concept id; the result is still read into memory
            // and sorted by name with ordinal comparison.
            var concepts = service.KonseptPlakatVariantsVariant.AddQueryOption("cs", "konsept/kid,konsept/navn").AddQueryOption("dc", "konsept/kid").Where(q => q.plakat_variants.pid == templateId);
            if (onlyGetUsed)
            {
                // With onlyGetUsed, concept, variant and template-variant rows must all be marked
                // used.
                concepts = concepts.Where(q => q.konsept.used == 1).Where(q => q.variant.used == 1).Where(q => q.plakat_variants.used == 1);
            }
            var orderedConcepts = concepts.ToList().OrderBy(e => e.konsept.navn, StringComparer.Ordinal);

            var results = ListTypes.Create<Entities.IIdentifiedTextList>();
            foreach (var one in orderedConcepts)
			{
				results.Add(new Entities.IdentifiedText { Identifier = one.konsept.kid, Text = one.konsept.navn });
			}
            return results;
        }

        /// <summary> Gets configuration parameter by name from VCP_Parameters table. </summary>
        /// <param name="name"> Name of the parameter. </param>
        /// <returns>
        /// The value from it. null if the value doesn't exist.
        /// </returns>
        public Entities.OptionalString GetConfigParameterByName(string name)
        {
            IQueryable<ODataServerLib.Views.VCPParameters> query = service.VCPParameters.AddQueryOption("cs", "vcp_parameters/name,vcp_parameters/value");
            string value = null;
            // With a null or empty name no filter is added, so Single succeeds only when the table
            // holds exactly one parameter, and then returns that one.
            if (!string.IsNullOrEmpty(name)) // There seems to be a bug in oDataServer, if the value is sent as null.
            {
                query = query.Where(q => q.vcp_parameters.name == name);
            }
            try
            {
                value = query.Single().vcp_parameters.value;
            }
            catch (InvalidOperationException) { return new Entities.OptionalString { HasValue = false, Value = value }; }
            return new Entities.OptionalString { HasValue = true, Value = value };

        }

        /// <summary> Get the list of configuration parameter. </summary>
        public Entities.IStringPairList GetConfigParameters()
        {
            var list = ListTypes.Create<Entities.IStringPairList>();
            var query = service.VCPParameters.AddQueryOption("cs", "vcp_parameters/name,vcp_parameters/value");
            foreach (var item in query)
            { list.Add(new Entities.StringPair { First = item.vcp_parameters.name, Second = item.vcp_parameters.value }); }
            return list;
        }

		/// <summary> Gets content in xml for a given template by data number. </summary>
		public Entities.OptionalString GetContentXml(int dataNumber)
		{
			var query = service.PlakatData.AddQueryOption("cs", "plakat_data/content").Where(q => q.plakat_data.dnr == dataNumber);
			Entities.OptionalString result = new Entities.OptionalString { HasValue = false, Value = string.Empty };
			try
			{
				// Content is stored Base64 encoded and is decoded before it is returned. No match
				// or several matches leave HasValue false with an empty string.
				result = new Entities.OptionalString { HasValue = true, Value = Base64ToString(query.Single().plakat_data.content) };
			}
			catch (InvalidOperationException) { /* no content in the database for this element */ }
			return result;
		}

		/// <summary> Gets the custom stops and stop points of an element from the plakat_data and variant tables. </summary>
		public Entities.DataElement GetContinueCount(int dataNumber) 
        {
            var query = service.VariantPlakatData.AddQueryOption("cs", "plakat_data/custom_stops,variant/stop_points").Where(q => q.plakat_data.dnr == dataNumber);
			// A DataNumber of -1 tells the caller that the element was not found.
			var result = new Entities.DataElement {DataNumber = -1};
            try
            {
                var data = query.Single();
                result.DataNumber = dataNumber;
                // -2 stands in for a null custom stop or stop point count, so callers can tell a
                // missing value apart from a real count.
                result.CustomStops = data.plakat_data.custom_stops??-2;
                result.StopPoints = data.variant.stop_points??-2;
            }
			catch (InvalidOperationException) { /* could not find the requested element in database */ }
            return result;
        }

		/// <summary> Fetches the element from database based on instance Id. </summary>
		/// <param name="instanceId"> The data number of the element. </param>
		public Entities.DataElement GetDataElement(int instanceId)
        {
			var result = new Entities.DataElement { DataNumber = -1};
            var query = service.PlakatDataPlakatInfoKonseptVariant.AddQueryOption("cs", "plakat_info/navn,plakat_info/pid,plakat_info/has_template,plakat_data/saved_date,plakat_data/description,plakat_data/lib_template,plakat_data/content,konsept/navn,variant/name")
                .Where(q => q.plakat_data.dnr == instanceId);
            try
			{
				var data = query.Single();
				result.DataNumber = instanceId;
				// Fields are set one by one on the result, so the nested identifier objects must
				// already exist on a new DataElement.
				result.TemplateIdentifier.Text = data.plakat_info.navn;
				result.TemplateIdentifier.Identifier = data.plakat_info.pid;
				// A null has_template reads as 1 here, while GetDataElementById reads it as 0; a
				// null lib_template reads as -1 here and as 0 there.
				result.Template = data.plakat_info.has_template ?? 1;
				result.SavedDate = data.plakat_data.saved_date ?? default(System.DateTime);
				result.Description = data.plakat_data.description;
				result.LibraryElement = data.plakat_data.lib_template ?? -1;
				// HasValue follows whether the content column is null, and only non-null content
				// is decoded.
				result.Content.HasValue = data.plakat_data.content != null;
				if (result.Content.HasValue) result.Content.Value = Base64ToString(data.plakat_data.content);
				result.ConceptName = data.konsept.navn;
				result.VariantName = data.variant.name;
			}
			catch (InvalidOperationException) { /* could not find the requested element in database */ }
            return result;
        }


		/// <summary> Fetches the element from database based on instanceId (primary key plakat_data.dnr integer). </summary>
		public Entities.DataElement GetDataElementById(int dataNumber)
		{
		    var query = service.PlakatInfoPlakatData.AddQueryOption("cs", "plakat_info/pid,plakat_info/navn,plakat_info/has_template,plakat_data/saved_date,plakat_data/description,plakat_data/lib_template,")
		                    .Where(q => q.plakat_data.dnr == dataNumber);
		    try
		    {
		        var data = query.Single();
		        return new Entities.DataElement{
		            DataNumber = dataNumber,
		            TemplateIdentifier = {Identifier = data.plakat_info.pid, Text = data.plakat_info.navn},
		            Template = (data.plakat_info.has_template ?? 0),
		            SavedDate = data.plakat_data.saved_date ?? default(System.DateTime),
		            Description = data.plakat_data.description,
		            LibraryElement = (data.plakat_data.lib_template  ?? 0)
		        };
            }
			catch (InvalidOperationException) { /* could not find the requested element in database */
			}
		    // Not finding the element returns a new element whose DataNumber is -1.
		    return new Entities.DataElement{DataNumber = -1};
		}
	} // ODataConnection{}
} // Selroto.Pilot.Database{}

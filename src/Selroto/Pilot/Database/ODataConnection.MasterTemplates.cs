/*
 * Builds master-template XML strings and template lists for the database connection from OData
 * queries, and draws new IDs from server sequences. Old-style and scene-based templates both
 * combine one generated-template row with the template's variant rows; the scene-based path also
 * appends decoded custom logic. The control-scene path gets scene infos from
 * GetSceneInfosForTemplate, which reads from one of two sources depending on the load method, and
 * turns them into one `one_of` element per layer. GetTemplatesAndTagsList either counts matching
 * templates or builds TemplateInfo entries with their first tag, depending on whether `count` has
 * a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
	/// <summary>This class implements the IDatabaseConnection interface when using the OData service as database interface<para /></summary>
	internal partial class ODataConnection : IDatabaseConnection, IDisposable, IDatabaseNotifications, IDatabaseArchive
	{

		/// <summary>
		/// Takes the first matching row and ignores any further ones. An empty result is raised as
		/// InvalidOperationException only so the catch below turns it into the same error as the
		/// other failures.
		/// </summary>
		private string GetMasterTemplateForOldStyleTemplate(int templateId)
		{
			var query = service.PlakatInfoGeneratedTemplates.AddQueryOption("cs", "plakat_info/pid,plakat_info/navn").AddQueryOption("dc", "plakat_info/pid")
				.Where(q => q.plakat_variants.pid == templateId);
			ODataServerLib.Views.PlakatInfoGeneratedTemplates masterTemplateInfo;
			try
			{
				var masterTemplateInfos = query.ToList();
				if (masterTemplateInfos.Any())
				{
					masterTemplateInfo = masterTemplateInfos.First();
				}
				else
					{throw new InvalidOperationException();}
			}
			catch (InvalidOperationException)
			{
				// Only InvalidOperationException is translated; any other exception from the query
				// reaches the caller unchanged.
				throw new Exception("Unable to get master template for templateId=" + templateId);
			}

			var variants = service.VariantPlakatVariantsKonsept.AddQueryOption("cs", "variant/everest_scene,variant/name,konsept/navn,plakat_variants/scene_path")
				.Where(q => q.plakat_variants.pid == templateId);

			// A null result from the builder is treated as failure and raised with the same
			// message as a missing template.
			var oldStyleMasterTemplate = CreateTemplateXMLOld(masterTemplateInfo, variants.ToList());

			if (oldStyleMasterTemplate == null)
			{
				throw new Exception("Unable to get master template for templateId=" + templateId);
				
			}

			return oldStyleMasterTemplate;
			
		}

		/// <summary>
		/// Unlike the old-style path, Single makes both zero rows and more than one row fail.
		/// </summary>
		private string GetMasterTemplateForSceneBasedTemplate(int templateId)
		{
			var query = service.PlakatInfoGeneratedTemplates.AddQueryOption("cs", "plakat_info/pid,plakat_info/navn")
				.Where(q => q.plakat_variants.pid == templateId);

			ODataServerLib.Views.PlakatInfoGeneratedTemplates masterTemplateInfo;
			try
			{
				masterTemplateInfo = query.Single();
			}
			catch (InvalidOperationException)
			{
				throw new Exception("Unable to get master template for templateId=" + templateId);
			}

			var variants = service.VariantPlakatVariantsKonsept.AddQueryOption("cs", "variant/everest_scene,variant/name,konsept/navn,plakat_variants/scene_path")
				.Where(q => q.plakat_variants.pid == templateId);

			var sceneBasedMasterTemplate = CreateTemplateXML(masterTemplateInfo, variants.ToList());

			if (sceneBasedMasterTemplate == null)
			{
				throw new Exception("Unable to get master template for templateId=" + templateId);

			}

			// A second lookup is needed because CustomLogic is not part of the row fetched above.
			GeneratedTemplate template = GetGeneratedTemplateComplete(templateId);

			XElement e = XElement.Parse(sceneBasedMasterTemplate);
			if (!string.IsNullOrEmpty(template.CustomLogic))
			{
				// CustomLogic is stored as Base64. The decoded text must be one well-formed XML
				// element, or Parse throws; it is appended as the last child of the template root.
				e.Add(XElement.Parse(Base64ToString(template.CustomLogic)));
			}

			return e.ToString();
		}

		/// <summary>
		/// When `loadMethod` is null, GetSceneInfosForTemplate looks it up for the template. The
		/// result is a root with the template name and id, a fixed `required_alternatives` entry
		/// holding `concept`, and a `layers` entry.
		/// </summary>
		private string GetMasterTemplateFromVariantControlScenes(int templateId, string loadMethod = null)
		{
			GeneratedTemplate template = GetGeneratedTemplateComplete(templateId);
			IConceptVariantSceneInfoList list = GetSceneInfosForTemplate(templateId, loadMethod);

			var root = new XElement("element", new XAttribute("description", template.TemplateName), new XAttribute("name", template.Id));

			var required = new XElement("entry", new XAttribute("name", "required_alternatives"), new XElement("entry", new XAttribute("name", "concept")));
			root.Add(required);

			List<ConceptVariantSceneInfo> infoList = new List<ConceptVariantSceneInfo>();
			// Copies the interface list into a List so LINQ grouping can be used; GroupBy keeps
			// groups in order of first appearance and keeps list order within each group.
			for (int i = 0; i < list.Count; i++)
			{
				infoList.Add(list[i]);
			}
			var layerRoot = new XElement("entry", new XAttribute("name", "layers"));

			var grouped =
				from c in infoList
				group c by c.LayerName into g
					select new { LayerName = g.Key, SceneInfos = g.ToList() };
			
			// layerRoot has no parent yet, so Add attaches this same instance rather than a copy,
			// and the `one_of` elements added to it later still appear in root.
			root.Add(layerRoot);

			foreach (var item in grouped)
			{
				try
				{
					// If anything in the group fails, for example a null LayerName or LayerValue
					// (empty values are turned into null by GetSceneInfosForTemplate), the
					// attribute constructors throw. The catch then adds an empty `one_of` in place
					// of the partly built one.
					var one_of = new XElement("one_of", new XAttribute("layer_alternative", item.LayerName));

					foreach (var layeredInfo in item.SceneInfos)
					{
						// The layer name becomes the attribute name. For example, LayerName
						// "season", LayerValue "winter" and Id 42 give a ref with season="winter"
						// and the text /external/pilotdb/templates/42.
						var currentRef = new XElement("ref",
							new XAttribute("concept", layeredInfo.ConceptName),
							new XAttribute(layeredInfo.LayerName, layeredInfo.LayerValue),
							new XAttribute("variant", layeredInfo.VariantName),
							"/external/pilotdb/templates/" + layeredInfo.Id);
						
						one_of.Add(currentRef);
					}

					layerRoot.Add(one_of);
				}
				catch (Exception)
				{
					var one_of = new XElement("one_of");
					layerRoot.Add(one_of);
				}
			}

			return root.ToString();
		}

		/// <summary>
		/// Asks the server for the sequence's next value. Returns -1 when the reply has zero rows
		/// or more than one; other exceptions propagate.
		/// </summary>
		private int GetNewControlSceneId()
		{
			var query = service.SeqControlScenes.AddQueryOption("cs", "seq_control_scene_id/value").AddQueryOption("nextval", "true");

			try
			{
				var info = query.Single();
				return (int)info.seq_control_scene_id.value;
			}
			catch (InvalidOperationException)
			{ }
			return -1;
		}

		/// <summary>
		/// Same pattern as GetNewControlSceneId, for the data sequence; -1 signals no single row.
		/// </summary>
		private int GetNewDataId()
		{
			var query = service.SeqPlakatData.AddQueryOption("cs", "seq_plakat_data/value").AddQueryOption("nextval", "true");

			try
			{
				var info = query.Single();
				return (int)info.seq_plakat_data.value;
			}
			catch (InvalidOperationException)
			{ }

			return -1;
		}

		/// <summary>
		/// Same pattern again, for the generated-template id sequence.
		/// </summary>
		private int GetNewTemplateId()
		{
			var query = service.SeqGenTemplateId.AddQueryOption("cs", "seq_gen_template_id/value").AddQueryOption("nextval", "true");

			try
			{
				var info = query.Single();
				return (int)info.seq_gen_template_id.value;
			}
			catch (InvalidOperationException)
			{ }

			return -1;
		}

		private IConceptVariantSceneInfoList GetSceneInfosForTemplate(int templateId, string loadMethod)
		{
			// When `loadMethod` is "object", scenes are read through variant_control_scenes by
			// template_id. For any other value, they are found through each variant's scene path.
			IConceptVariantSceneInfoList list = ListTypes.Create<IConceptVariantSceneInfoList>();
			if (loadMethod == null)
			{
				loadMethod = GetTemplateControlLoadMethod(templateId);
			}
			if (loadMethod == "object")
			{
				var sceneInfos = service.KonseptVariantVariantControlScenesControlScenes.AddQueryOption("cs",
				"control_scenes/cid,konsept/navn,konsept/kid,variant/name,variant/vid,control_scenes/layer_name,control_scenes/layer_value,control_scenes/template_xml")
				.Where(q => q.variant_control_scenes.template_id == templateId).ToList().OrderBy(q => q.konsept.navn, StringComparer.OrdinalIgnoreCase).ThenBy(q => q.control_scenes.layer_name, StringComparer.OrdinalIgnoreCase);

				foreach (var item in sceneInfos)
				{
					list.Add(new ConceptVariantSceneInfo
					{
						Id = item.control_scenes.cid,
						ConceptName = item.konsept.navn,
						VariantName = item.variant.name,
						ConceptValue = item.konsept.kid,
						VariantValue = item.variant.vid,
						TemplateXml = Base64ToString(item.control_scenes.template_xml),
						LayerName = string.IsNullOrEmpty(item.control_scenes.layer_name) ? null : item.control_scenes.layer_name,
						LayerValue = string.IsNullOrEmpty(item.control_scenes.layer_value) ? null : item.control_scenes.layer_value
					});
				}
			}
			else
			{
				// Sorts by concept name with the default comparer, unlike the case-insensitive
				// sort in the "object" branch.
				var vars = service.VariantPlakatVariantsKonsept.AddQueryOption("cs",
				"variant/everest_scene,variant/name,konsept/navn,plakat_variants/scene_path,variant/vid,konsept/kid")
				.Where(q => q.plakat_variants.pid == templateId).ToList().OrderBy(q => q.konsept.navn);

				foreach (var item in vars)
				{
					// Builds "SCENE*" + path + "/" + scene, adding the prefix only when the path
					// does not already contain it (checked case-insensitively) and adding a slash
					// only when the path lacks a trailing one. An empty scene_path makes Last()
					// throw.
					string sceneName = string.Empty;
					if (item.plakat_variants.scene_path.ToUpper().Contains("SCENE*"))
					{
						if (item.plakat_variants.scene_path.Last() == '/')
						{
							sceneName = item.plakat_variants.scene_path + item.variant.everest_scene;
						}
						else
						{
							sceneName = item.plakat_variants.scene_path + '/' + item.variant.everest_scene;
						}
					}
					else
					{
						if (item.plakat_variants.scene_path.Last() == '/')
						{
							sceneName = "SCENE*" + item.plakat_variants.scene_path + item.variant.everest_scene;
						}
						else
						{
							sceneName = "SCENE*" + item.plakat_variants.scene_path + '/' + item.variant.everest_scene;
						}
					}
					// Runs one query per variant row. Substring(6) removes the first six
					// characters, so scene_path "a/b" with scene "x" gives "SCENE*a/b/x" and
					// matches scene_name "a/b/x".
					var controlScenes = service.ControlScenes.AddQueryOption("cs", "control_scenes/cid,control_scenes/layer_name,control_scenes/layer_value,control_scenes/template_xml")
						.Where(q => q.control_scenes.scene_name == sceneName.Substring(6)).ToList().OrderBy(q => q.control_scenes.layer_name);

					foreach (var scene in controlScenes)
					{
						list.Add(new ConceptVariantSceneInfo
						{
							Id = scene.control_scenes.cid,
							ConceptName = item.konsept.navn,
							VariantName = item.variant.name,
							ConceptValue = item.konsept.kid,
							VariantValue = item.variant.vid,
							TemplateXml = Base64ToString(scene.control_scenes.template_xml),
							LayerName = string.IsNullOrEmpty(scene.control_scenes.layer_name) ? null : scene.control_scenes.layer_name,
							LayerValue = string.IsNullOrEmpty(scene.control_scenes.layer_value) ? null : scene.control_scenes.layer_value
						});
					}
				}
			}

			return list;
		}

		/// <summary>
		/// A `conceptId` of -1 means no concept filter. If `count` has a value on entry, only
		/// counting is done and the returned list stays empty; otherwise the list is built and
		/// `count` is left as it was.
		/// </summary>
		private ITemplateInfoList GetTemplatesAndTagsList(int conceptId, bool generatedOnly, ref int? count)
		{
			ITemplateInfoList result = ListTypes.Create<ITemplateInfoList>();
			if (generatedOnly)
			{
				IQueryable<ODataServerLib.Views.GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants> query =
					service.GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants
						.AddQueryOption("cs", "plakat_info/pid,plakat_info/navn,plakat_variants/thumbnail")
						.AddQueryOption("dc", "plakat_info/pid");

				if (conceptId != -1)
				{
					query = query.Where(q => q.plakat_variants.kid == conceptId);
				}

				query = query.Where(q => q.plakat_info.has_template == 1).Where(q => q.plakat_info.used == 1).Where(q => q.konsept.active == 1)
					.Where(q => q.plakat_variants.used == 1).Where(q => q.konsept.used == 1).Where(q => q.variant.used == 1);

				if (count.HasValue)
				{
					// Counts on the server and overwrites the caller's starting value.
					count = query.Count();
				}
				else
				{
					// All tag rows are fetched once and matched to templates in memory; a template
					// without tags gets an empty IdentifiedText.
					var list = service.TagTemplateTag.AddQueryOption("cs", "tag_template/template_id,tag_template/tag_id,tag/name").ToList();

					// Sorts names in memory, case-insensitively; the same uppercased name is
					// stored in Identity.Text.
					foreach (var res in query.ToList().OrderBy(q => q.plakat_info.navn.ToUpper(), StringComparer.OrdinalIgnoreCase))
					{
						IdentifiedText tag = new IdentifiedText();
						var tags = list.FindAll(q => q.tag_template.template_id == res.plakat_info.pid);
						if (tags.Count > 0)
						{
							tag = new IdentifiedText { Identifier = tags[0].tag_template.tag_id, Text = tags[0].tag.name };
						}
						result.Add(new TemplateInfo
						{
							Identity = new IdentifiedText { Identifier = res.plakat_info.pid, Text = res.plakat_info.navn.ToUpper() },
							Thumbnail = ToBlob(res.plakat_variants.thumbnail),
							Tag = tag
						});
					}
				}
			}
			else
			{
				IQueryable<ODataServerLib.Views.VariantKonseptPlakatInfoPlakatVariants> query =
					service.VariantKonseptPlakatInfoPlakatVariants
						.AddQueryOption("cs", "plakat_info/pid,plakat_info/navn,plakat_info/used,plakat_variants/thumbnail")
						.AddQueryOption("dc", "plakat_info/pid");

				if (conceptId != -1)
				{
					query = query.Where(q => q.plakat_variants.kid == conceptId);
				}

				// Unlike the generated-only branch, `plakat_info.used` is not filtered on the
				// server; it is checked per row below.
				query = query.Where(q => q.plakat_info.has_template == 1).Where(q => q.konsept.active == 1)
					.Where(q => q.plakat_variants.used == 1).Where(q => q.konsept.used == 1).Where(q => q.variant.used == 1);

				var sortedQuery = query.ToList().OrderBy(q => q.plakat_info.navn.ToUpper(), StringComparer.OrdinalIgnoreCase);

				List<ODataServerLib.Views.TagTemplateTag> list = null;
				if (!count.HasValue)
				{
					list = service.TagTemplateTag.AddQueryOption("cs", "tag_template/template_id,tag_template/tag_id,tag/name").ToList();
				}

				foreach (var res in sortedQuery)
				{
					if (res.plakat_info.used == 1)
					{
						if (count.HasValue)
						{
							// Adds to the caller's starting value, so a start of 0 with three used
							// rows ends at 3.
							count++;
						}
						else
						{
							IdentifiedText tag = new IdentifiedText();
							var tags = new List<ODataServerLib.Views.TagTemplateTag>();
							foreach (var q in list)
							{
								if (q.tag_template.template_id == res.plakat_info.pid)
								{
									tags.Add(q);
								}
							}
							if (tags.Count > 0)
							{
								// Only the first matching tag is kept, even when a template has
								// several.
								tag = new IdentifiedText { Identifier = tags[0].tag_template.tag_id, Text = tags[0].tag.name };
							}

							result.Add(new TemplateInfo
							{
								Identity = new IdentifiedText { Identifier = res.plakat_info.pid, Text = res.plakat_info.navn.ToUpper() },
								Thumbnail = ToBlob(res.plakat_variants.thumbnail),
								Tag = tag
							});
						}
					}
				}
			}

			return result;
		}

        /// <summary>
        /// Counts on the server every variant_control_scenes row for the template, without
        /// filtering by concept.
        /// </summary>
        private int GetVariantControlScenesCountNoConcept(int templateId)
        {
            IQueryable<ODataServerLib.Views.VariantControlScenes> query = service.VariantControlScenes.AddQueryOption("cs", "variant_control_scenes/template_id")
                .Where(q => q.variant_control_scenes.template_id == templateId);
            return query.Count();
        }
	}
}

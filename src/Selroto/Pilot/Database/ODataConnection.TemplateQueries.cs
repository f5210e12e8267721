/*
 * Template lookups on the OData `service` for this connection. Each method builds a query on one
 * entity set, adds a "cs" option naming the table/column paths it reads, filters with Where, and
 * then materializes the rows. Single-row lookups rely on Single throwing InvalidOperationException
 * when zero or several rows match, and turn that into an empty or marker result. List methods fill
 * lists made by ListTypes.Create, and stored columns are converted through Base64ToString and
 * ToBlob.
 */
namespace Selroto.Pilot.Database
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Selroto.Pilot.Database.Boundary;
	using Selroto.Pilot.Database.Entities;
	using ODataServerLib.Views;

	internal partial class ODataConnection : IDatabaseConnection
	{
		/// <summary>
		/// Reads the template_xml of the one template_controls row whose gid is templateId and
		/// decodes it.
		/// </summary>
		public OptionalString GetTemplateControlXml(int templateId)
		{
			var query = service.TemplateControls
				.AddQueryOption("cs", "template_controls/template_xml")
				.Where(q => q.template_controls.gid == templateId);
			// The result starts as absent, so the catch path returns it with HasValue false.
			var result = new OptionalString { HasValue = false, Value = null };
			try
			{
				var controls = query.Single();
				result.Value = Base64ToString(controls.template_controls.template_xml);
				// HasValue follows the decoded text, so an empty decoded string still reports no
				// value even though Value has been assigned.
				result.HasValue = !string.IsNullOrEmpty(result.Value);
			}
			catch (InvalidOperationException)
			{
			}
			return result;
		}

		/// <summary>
		/// Combines the controls blob with the generated template's modified column; a null
		/// modified becomes the type's default through GetValueOrDefault.
		/// </summary>
		public Entities.TemplateControls GetTemplateControls(int templateId)
		{
			var query = service.TemplateControlsGeneratedTemplates
				.AddQueryOption("cs", "template_controls/controls,generated_templates/modified")
				.Where(q => q.template_controls.gid == templateId);
			try
			{
				var row = query.Single();
				return new Entities.TemplateControls
				{
					Controls = ToBlob(row.template_controls.controls),
					Modified = row.generated_templates.modified.GetValueOrDefault()
				};
			}
			catch (InvalidOperationException)
			{
				// Returned when no row or more than one row matches the gid.
				return default(Entities.TemplateControls);
			}
		}

		/// <summary>
		/// Groups control_scenes rows by layer_name into one TemplateLayer per distinct name,
		/// keeping every layer_value in row order, duplicates included. For rows (A,1), (B,2),
		/// (A,3) this yields A with [1,3] and B with [2].
		/// </summary>
		public ITemplateLayerList GetTemplateLayers(int templateId)
		{
			var layers = new Dictionary<string, TemplateLayer>();
			var rows = service.TemplateControlScenesControlScenes
				.AddQueryOption("cs", "control_scenes/layer_name,control_scenes/layer_value")
				.Where(q => q.template_control_scenes.gid == templateId)
				.ToArray();
			foreach (var row in rows)
			{
				string layerName = row.control_scenes.layer_name;
				if (string.IsNullOrEmpty(layerName))
				{
					// Rows without a layer name belong to no layer and are dropped.
					continue;
				}
				if (!layers.ContainsKey(layerName))
				{
					layers.Add(layerName, new TemplateLayer
					{
						Name = layerName,
						AlternativeValues = ListTypes.Create<IStringList>()
					});
				}
				layers[layerName].AlternativeValues.Add(row.control_scenes.layer_value);
			}

			// Layers are copied out in the dictionary's enumeration order, which Dictionary does
			// not promise to match insertion order.
			var result = ListTypes.Create<ITemplateLayerList>();
			foreach (var layer in layers.Values)
			{
				result.Add(layer);
			}
			return result;
		}

		/// <summary>
		/// A conceptId of -1 selects templates across all concepts, and any other value restricts
		/// them to that concept's variants. Every branch requires has_template, an active and used
		/// concept, a used variant and a used poster variant. Rows are sorted in memory after
		/// ToList by upper-cased name using a case-insensitive ordinal comparer.
		/// </summary>
		public ITemplateInfoList GetTemplateList(int conceptId, bool generatedOnly)
		{
			var result = ListTypes.Create<ITemplateInfoList>();
			if (conceptId == -1)
			{
				if (generatedOnly)
				{
					// In this branch plakat_info.used is filtered in the query, whereas the other
					// branches fetch it and test it in the loop.
					var rows = service.GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants
						.AddQueryOption("cs", "plakat_info/pid,plakat_info/navn")
						.AddQueryOption("dc", "plakat_info/pid")
						.Where(q => q.plakat_info.has_template == 1)
						.Where(q => q.plakat_info.used == 1)
						.Where(q => q.konsept.active == 1)
						.Where(q => q.plakat_variants.used == 1)
						.Where(q => q.konsept.used == 1)
						.Where(q => q.variant.used == 1)
						.ToList()
						.OrderBy(q => q.plakat_info.navn.ToUpper(), StringComparer.OrdinalIgnoreCase);
					foreach (var row in rows)
					{
						result.Add(new TemplateInfo
						{
							Identity = new IdentifiedText { Identifier = row.plakat_info.pid, Text = row.plakat_info.navn }
						});
					}
				}
				else
				{
					var rows = service.VariantKonseptPlakatInfoPlakatVariants
						.AddQueryOption("cs", "plakat_info/pid,plakat_info/navn,plakat_info/used")
						.AddQueryOption("dc", "plakat_info/pid")
						.Where(q => q.plakat_info.has_template == 1)
						.Where(q => q.konsept.active == 1)
						.Where(q => q.plakat_variants.used == 1)
						.Where(q => q.konsept.used == 1)
						.Where(q => q.variant.used == 1)
						.ToList()
						.OrderBy(q => q.plakat_info.navn.ToUpper(), StringComparer.OrdinalIgnoreCase);
					// Only rows whose used is 1 become entries; a null or any other value excludes
					// the row.
					foreach (var row in rows)
					{
						if (row.plakat_info.used == 1)
						{
							result.Add(new TemplateInfo
							{
								Identity = new IdentifiedText { Identifier = row.plakat_info.pid, Text = row.plakat_info.navn }
							});
						}
					}
				}
			}
			else
			{
				// The thumbnail column is also fetched here so each entry carries its poster
				// variant image.
				var rows = service.VariantKonseptPlakatInfoPlakatVariants
					.AddQueryOption("cs", "plakat_info/pid,plakat_info/navn,plakat_info/used,plakat_variants/kid,plakat_variants/thumbnail")
					.AddQueryOption("dc", "plakat_info/pid")
					.Where(q => q.plakat_variants.kid == conceptId)
					.Where(q => q.plakat_info.has_template == 1)
					.Where(q => q.konsept.active == 1)
					.Where(q => q.plakat_variants.used == 1)
					.Where(q => q.konsept.used == 1)
					.Where(q => q.variant.used == 1)
					.ToList()
					.OrderBy(q => q.plakat_info.navn.ToUpper(), StringComparer.OrdinalIgnoreCase);
				foreach (var row in rows)
				{
					if (row.plakat_info.used == 1)
					{
						result.Add(new TemplateInfo
						{
							Identity = new IdentifiedText { Identifier = row.plakat_info.pid, Text = row.plakat_info.navn },
							Thumbnail = ToBlob(row.plakat_variants.thumbnail)
						});
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null when no plakat_info row, or more than one, has this pid.
		/// </summary>
		public string GetTemplateNameById(int templateId)
		{
			var query = service.PlakatInfo
				.AddQueryOption("cs", "plakat_info/navn")
				.Where(q => q.plakat_info.pid == templateId);
			try
			{
				return query.Single().plakat_info.navn;
			}
			catch (InvalidOperationException)
			{
			}
			return null;
		}

		/// <summary>
		/// Enumerating the query runs it and produces one entry per scene row: the cid paired with
		/// its decoded template_xml. The result is unsorted, and an empty list is returned when
		/// nothing matches.
		/// </summary>
		public IIdentifiedTextList GetTemplatePage(int templateId)
		{
			var query = service.TemplateControlScenesControlScenes
				.AddQueryOption("cs", "control_scenes/cid,control_scenes/template_xml")
				.Where(q => q.template_control_scenes.gid == templateId);
			var result = ListTypes.Create<IIdentifiedTextList>();
			foreach (var row in query)
			{
				result.Add(new IdentifiedText
				{
					Identifier = row.control_scenes.cid,
					Text = Base64ToString(row.control_scenes.template_xml)
				});
			}
			return result;
		}

		/// <summary>
		/// Scans the template's variants in returned order and gives the first non-empty thumbnail,
		/// or null if none has one.
		/// </summary>
		public IBlob GetTemplateThumb(int templateId)
		{
			var query = service.PlakatVariants
				.AddQueryOption("cs", "plakat_variants/thumbnail")
				.Where(q => q.plakat_variants.pid == templateId);
			try
			{
				foreach (var row in query.ToList())
				{
					if (!string.IsNullOrEmpty(row.plakat_variants.thumbnail))
					{
						return ToBlob(row.plakat_variants.thumbnail);
					}
				}
				return null;
			}
			catch (InvalidOperationException)
			{
			}
			return null;
		}

		/// <summary>
		/// Null results when there is no variant, or more than one, for this template and concept
		/// pair.
		/// </summary>
		public IBlob GetTemplateThumbConcept(int templateId, int conceptId)
		{
			var query = service.PlakatVariants
				.AddQueryOption("cs", "plakat_variants/thumbnail")
				.Where(q => q.plakat_variants.pid == templateId)
				.Where(q => q.plakat_variants.kid == conceptId);
			IBlob thumbnail = null;
			try
			{
				thumbnail = ToBlob(query.Single().plakat_variants.thumbnail);
			}
			catch (InvalidOperationException)
			{
			}
			return thumbnail;
		}

		/// <summary>
		/// Lists every template-capable poster, whether used or not, with a null used value
		/// reported as 0. The sort upper-cases the names and compares them ordinally, so letter
		/// case does not affect the order.
		/// </summary>
		public ITemplateInfoList GetTemplateTypes()
		{
			var query = service.PlakatInfo
				.AddQueryOption("cs", "plakat_info/pid,plakat_info/navn,plakat_info/used")
				.Where(q => q.plakat_info.has_template == 1);
			var result = ListTypes.Create<ITemplateInfoList>();
			var rows = query.ToList()
				.OrderBy(q => q.plakat_info.navn.ToUpper(), StringComparer.Ordinal);
			foreach (var row in rows)
			{
				result.Add(new TemplateInfo
				{
					Identity = new IdentifiedText { Identifier = row.plakat_info.pid, Text = row.plakat_info.navn },
					Used = row.plakat_info.used ?? 0
				});
			}
			return result;
		}

		/// <summary>
		/// Each row's command_id is resolved through the ReadonlyTables.UpdatescriptCommand
		/// indexer, and a missing timeout becomes 0.
		/// </summary>
		public IUpdateActionList GetTemplateUpdateScriptCommands(int templateId)
		{
			var result = ListTypes.Create<IUpdateActionList>();
			var rows = service.TemplateUpdateScriptCommand
				.AddQueryOption("cs", "template_updatescript_command/timeout,template_updatescript_command/command_id")
				.Where(q => q.template_updatescript_command.template_id == templateId)
				.ToArray();
			foreach (var row in rows)
			{
				result.Add(new UpdateAction
				{
					Command = ReadonlyTables.UpdatescriptCommand[row.template_updatescript_command.command_id],
					Timeout = row.template_updatescript_command.timeout.HasValue ? row.template_updatescript_command.timeout.Value : 0
				});
			}
			return result;
		}

		/// <summary>
		/// Decodes the stored update script and copies its uri and run mode; a null runmode becomes
		/// the default value through GetValueOrDefault.
		/// </summary>
		public UpdateInfo GetTemplateUpdateScriptInfo(int templateId)
		{
			var query = service.TemplateUpdateScript
				.AddQueryOption("cs", "template_updatescript/update_script,template_updatescript/update_uri,template_updatescript/runmode")
				.Where(q => q.template_updatescript.template_id == templateId);
			try
			{
				var row = query.Single();
				return new UpdateInfo
				{
					ScriptCode = Base64ToString(row.template_updatescript.update_script),
					UpdateUri = row.template_updatescript.update_uri,
					RunMode = row.template_updatescript.runmode.GetValueOrDefault()
				};
			}
			catch (InvalidOperationException)
			{
				// A RunMode of -1 marks that no single update-script row exists, which
				// distinguishes it from a row with a null runmode.
				return new UpdateInfo { RunMode = -1 };
			}
		}
	}
}

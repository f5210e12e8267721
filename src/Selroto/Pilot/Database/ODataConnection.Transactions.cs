/*
 * Writes template designs, control scenes, variants, config parameters and update-script rows
 * through two OData client contexts: serviceTracking holds the data rows and service holds
 * Transaction records. StartTransaction saves a Transaction with a fresh Guid, and the internal
 * methods stamp that id on each row they add or update. CommitTransaction saves the Transaction
 * again and then starts ExecuteChangelogTriggers for its id; RollbackTransaction deletes it.
 * Methods that take a Transaction start and commit their own when handed null. Most writers end
 * with DetachTracking, which empties serviceTracking so that later queries materialize fresh
 * objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.Services.Client;
using System.Linq;
using System.Reflection;
using System.Text;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;
using System.Xml.Linq;
using System.Xml.XPath;
using ODataServerLib.Views;
using System.Data.Common;
using System.Diagnostics.Contracts;
using Npgsql;
using System.Threading.Tasks;

namespace Selroto.Pilot.Database
{
    /// <summary>
    /// Provides methods for altering the database.
    /// </summary>
    internal partial class ODataConnection : IDatabaseConnection, IDisposable, IDatabaseNotifications, IDatabaseArchive
    {
        #region 3.2 changed methods

        /// <summary>
        /// Uses the config parameter to check if it should create or update if design
        /// time (create only if used) or event at run time. Description is an optional 
        /// element which is only used at design time. (when <see cref="pilot_db.Cms.SaveTemplateDOMToDatabase"/> is called)
        /// </summary>
        public void UpsertConfigParameterAndDescription(string name, string value, string description, string xsdtype)
        {
            // With no description, the call goes to UpsertConfigParameter and xsdtype is not used
            // at all.
            if (description == null)
            {
                UpsertConfigParameter(name, value);
                return;
            }
            // Rows are matched by name only and materialized into an array, so the update branch
            // below can inspect the result without a second query.
            VCPParameters[] exists = (from q in serviceTracking.VCPParameters.AddQueryOption("cs", "vcp_parameters/name,vcp_parameters/value,vcp_parameters/description,vcp_parameters/xsdtype")
                                      where q.vcp_parameters.name == name
                                      select q).ToArray();


            if (exists.Any())
            {
                // If several rows share the name, only the first is changed.
                VCPParameters single = exists.First();
                single.vcp_parameters.value = value;
                single.vcp_parameters.description = description;
                single.vcp_parameters.xsdtype = xsdtype;
                // UpdateObject only marks the entity as modified. The single SaveChanges below
                // sends either this update or the insert from the other branch.
                serviceTracking.UpdateObject(single);
            }
            else
            {
                VCPParameters newParam = new VCPParameters()
                {
                    vcp_parameters = new ODataServerLib.Tables.VCPParameters()
                    {
                        name = name,
                        value = value,
                        description = description,
                        xsdtype = xsdtype
                    }
                };
                serviceTracking.AddToVCPParameters(newParam);
            }
            serviceTracking.SaveChanges();
            // Detaching after the save keeps the tracked copy from being reused by a later query
            // on serviceTracking.
            DetachTracking();

        }

        /// <summary>
        /// Adds a control scene to the database. If the scene already exists the existing scene is updated with the new data (XML).
        /// </summary>
        /// <param name="sceneXml">The XML representation of the control scene.</param>
        /// <param name="sceneName">Name of the scene.</param>
        /// <param name="backgroundScene"></param>
        /// <returns>The control scene ID.</returns>
        /// <exception cref="System.ArgumentNullException">If any parameters are null or empty.</exception>
        public int UpsertControlScene(string sceneXml, string sceneName, string backgroundScene)
        {
            // Guid.Empty is passed in place of an id from StartTransaction. The row is stamped
            // with it, and ControlScenesChangelogTrg receives the same value.
            return UpsertControlSceneInternal(sceneXml, sceneName, backgroundScene, Guid.Empty);
        }

        /// <summary>
        /// Deletes if exist and inserts an entry for a template update script.
        /// </summary>
        public void UpsertTemplateUpdateScript(int templateId, UpdateInfo updateScriptInfo)
        {
            // The public entry point supplies no caller transaction and hands null to the internal
            // method.
            const Transaction transaction = null;
            UpsertTemplateUpdateScriptInternal(templateId, updateScriptInfo, transaction);
        }

        /// <summary>
        /// Deletes if exists and inserts used handlers and commands in the database.
        /// </summary>
        public void UpsertUsedTemplateScripts(int templateId, IScriptUnitList usedScripts)
        {
            // As with the update script, null is handed on as the transaction argument.
            const Transaction transaction = null;
            UpsertUsedTemplateScriptsInternal(templateId, usedScripts, transaction);
        }

        /// <summary>
        /// Updates the mapping of control scenes for TickerAnimationIn update script command. 
        /// Any missing mapping entries will get the default control scene mapping for the template.
        /// </summary>
        public void ValidateTLTemplate(int templateId)
        {
            // Loads every template-level control scene row for this template, together with its
            // concept id, variant id and control scene id.
            var templateControlScenes = (from q in serviceTracking.PlakatVariantsVariantTemplateControlScenes.AddQueryOption("cs", "plakat_variants/kid,variant/vid,template_control_scenes/cid")
                                         where q.plakat_variants.pid == templateId
                                         select q)
                .ToList();

            // When the template has no template-level rows, nothing is added, but tracking is
            // still cleared at the end.
            if (templateControlScenes.Any())
            {
                var definedConcepts = new List<int>();
                // Collects the concept ids that already have a variant control scene for this
                // template. A concept counts as covered no matter which variant its existing row
                // has.
                var controlScenes = (from q in serviceTracking.VariantControlScenes.AddQueryOption("cs", "variant_control_scenes/concept_id")
                                     where q.variant_control_scenes.template_id == templateId
                                     select q)
                    .ToList();

                if (controlScenes.Any())
                {
                    foreach (var vcs in controlScenes)
                    {
                        definedConcepts.Add(vcs.variant_control_scenes.concept_id);
                    }
                }

                // Append missing entries to variant control scenes table
                foreach (var tcs in templateControlScenes)
                {
                    // Example: the existing concept ids are {3}, and the template rows have kid 3
                    // and kid 5. Only the kid 5 row is copied, using that row's variant id and
                    // cid.
                    if (!definedConcepts.Contains(tcs.plakat_variants.kid))
                    {
                        var entry = new VariantControlScenes()
                        {
                            variant_control_scenes = new ODataServerLib.Tables.VariantControlScenes()
                            {
                                template_id = templateId,
                                concept_id = tcs.plakat_variants.kid,
                                variant_id = tcs.variant.vid,
                                cid = tcs.template_control_scenes.cid
                            }
                        };
                        serviceTracking.AddToVariantControlScenes(entry);
                        // Each new entry is saved on its own. A failure partway through leaves the
                        // entries saved before it in place.
                        serviceTracking.SaveChanges();
                    }
                }
            }
            DetachTracking();
        }

        #endregion

        #region new methods for 3.1

        /// <summary>
        /// The transaction record lives on the service context, not serviceTracking. It is saved at
        /// once, so it is persisted before any data row carrying its id is saved.
        /// </summary>
        internal Transaction StartTransaction()
        {
            Transaction transaction = Transaction.CreateTransaction(Guid.NewGuid());
            service.AddToTransaction(transaction);
            service.SaveChanges();
            return transaction;
        }

        /// <summary>
        /// The Transaction entity is saved again before the changelog items for its id are
        /// processed. Detaching it afterwards removes it from service's tracking.
        /// </summary>
        internal void CommitTransaction(Transaction t)
        {
            service.UpdateObject(t);
            service.SaveChanges();
            ExecuteChangelogTriggers(t.transaction_id);
            service.Detach(t);
        }

        /// <summary>
        /// This method deletes only the Transaction entity itself. ContinueOnError lets SaveChanges
        /// carry on past failing operations in the same save instead of stopping at the first one.
        /// </summary>
        internal void RollbackTransaction(Transaction t)
        {
            service.DeleteObject(t);
            service.SaveChanges(SaveChangesOptions.ContinueOnError);
            service.Detach(t);
        }

        /// <summary>
        /// Retrieves the control scene info list for the specified template and concept IDs.
        /// The list is used to determine what scenes that needs to be loaded into the PE when creating a template instance.
        /// </summary>
        /// <param name="templateId">ID of the template.</param>
        /// <param name="conceptId">ID of the concept (zero for template level lookup).</param>
        /// <param name="variantId">Variant id.</param>
        /// <returns>List of retrieved control scenes. Empty list if nothing was found.</returns>
        /// <exception cref="System.ArgumentNullException">If any parameters are null.</exception>
        /// <remarks>
        /// The control scene info list contains names of scenes not located at a specified location, 
        /// to get it you need to locate the scene in the used template and retrieve it using the <code cref="GetControlScene(string,string)"/>
        /// </remarks>
        internal IControlSceneInfoList GetControlScenesFromTemplateControlScenes(int templateId, int conceptId, out int variantId)
        {
            // The string names the lookup that GetControlScenes performs; the template-level table
            // is the source here.
            return GetControlScenes("GetControlScenesFromTemplateControlScenes", templateId, conceptId, out variantId);
        }

        /// <summary>
        /// Retrieves the control scene info list for the specified template and concept IDs.
        /// The list is used to determine what scenes that needs to be loaded into the PE when creating a template instance.
        /// </summary>
        /// <param name="templateId">ID of the template.</param>
        /// <param name="conceptId">ID of the concept (zero for template level lookup).</param>
        /// <param name="variantId">Variant id.</param>
        /// <returns>List of retrieved control scenes. Empty list if nothing was found.</returns>
        /// <exception cref="System.ArgumentNullException">If any parameters are null.</exception>
        /// <remarks>
        /// The control scene info list contains names of scenes not located at a specified location, 
        /// to get it you need to locate the scene in the used template and retrieve it using the <code cref="GetControlScene(string,string)"/>
        /// </remarks>
        internal IControlSceneInfoList GetControlScenesFromVariantControlScenes(int templateId, int conceptId, out int variantId)
        {
            // Same as the template-level lookup, except that the string selects the variant
            // control scenes source.
            return GetControlScenes("GetControlScenesFromVariantControlScenes", templateId, conceptId, out variantId);
        }

        /// <summary>
        /// Detaches every entity that serviceTracking currently tracks. The service context and its
        /// Transaction entities are left untouched.
        /// </summary>
        internal void DetachTracking()
        {
            ReadOnlyCollection<EntityDescriptor> ent = serviceTracking.Entities;
            ReadOnlyCollection<EntityDescriptor> resultEnt = service.Entities;
            foreach (EntityDescriptor e in ent)
            {
                serviceTracking.Detach(e.Entity);
            }

            serviceTracking.SaveChanges();
        }
        #endregion

        #region helper methods
        /// <summary>
        /// DBNull maps to 0. Any other value goes through Convert.ToInt32, which throws on values
        /// that cannot be converted.
        /// </summary>
        private static int ToInt32(object value)
        {
            if (value != DBNull.Value)
                return Convert.ToInt32(value);
            return 0;
        }
        /// <summary>
        /// Gives null when condition is false. ASCIIEncoding.UTF8 is the inherited Encoding.UTF8,
        /// so the text is encoded as UTF-8, and non-ASCII characters take several bytes each.
        /// </summary>
        private static IBlob ToBlob(string value, bool condition = true)
        {
            if (!condition)
                return null;
            return ToBlob(ASCIIEncoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Returns the child "entry" elements of each input element whose name attribute equals
        /// name. A missing attribute casts to null, so such an element matches only when name is
        /// null.
        /// </summary>
        private static IEnumerable<XElement> Entries(IEnumerable<XElement> elements, string name)
        {
            return elements.Elements("entry").Where(el => (string)el.Attribute("name") == name);
        }

        /// <summary>
        /// Flags are true only for the value 1, so 0, 2 or -1 all give false. A null audit_date
        /// becomes 30 Dec 1899, midnight.
        /// </summary>
        private static Concept FillConcept(Konsept result)
        {
            return new Concept
            {
                Active = result.konsept.active == 1,
                Used = result.konsept.used == 1,
                DefaultMaterial = result.konsept.default_material,
                DefaultScene = result.konsept.default_scene,
                Id = result.konsept.kid,
                Name = result.konsept.navn,
                AuditDate = !result.konsept.audit_date.HasValue ? new DateTime(1899, 12, 30, 0, 0, 0) : result.konsept.audit_date.Value
            };
        }

        /// <summary>
        /// Single throws InvalidOperationException when the query returns no rows as well as when
        /// it returns several. Both cases fall through to the Concept with Id -1.
        /// </summary>
        private static Concept FillConceptSingle(IQueryable<Konsept> query)
        {
            try
            {
                return FillConcept(query.Single());
            }
            catch (InvalidOperationException ex)
            {
                // For Single() if there is more then one entry that throws exception.
            }
            // Default return is traditionally the "warning return" of (-1)
            return new Concept() { Id = -1 };
        }

        /// <summary>
        /// Empty scene names and paths become null, and missing numbers get fixed sentinels: Used
        /// 0, ExternalId, StopPoints and CategoryId -1, and CustomId -9999. ExternalName,
        /// CustomCommands and Material pass through unchanged.
        /// </summary>
        private static VariantInfo FillVariantDetails(VariantPlakatVariantsKonsept res)
                {
            return new VariantInfo()
            {
                Identity = new IdentifiedText()
                {
                    Identifier = res.variant.vid,
                    Text = res.variant.name
                },
                TemplateId = res.plakat_variants.pid,
                ConceptId = res.konsept.kid,
                Used = res.plakat_variants.used ?? 0,
                SceneName = string.IsNullOrEmpty(res.variant.everest_scene) ? null : res.variant.everest_scene,
                ScenePath = string.IsNullOrEmpty(res.plakat_variants.scene_path) ? null : res.plakat_variants.scene_path,
                ExternalId = (res.variant.externalid ?? -1),
                ExternalName = res.variant.externalname,
                StopPoints = res.variant.stop_points ?? -1,
                CustomCommands = res.variant.customcommands,
                CustomId = (res.variant.custom_id ?? -9999),
                CategoryId = res.variant.category_id ?? -1,
                Material = res.variant.material
            };
        }

        /// <summary>
        /// Builds a readable signature from reflection using short type names without namespaces.
        /// Example: a method Load(int id, string name) gives "Load(Int32 id,String name)".
        /// </summary>
        private static String MethodSignature(MethodBase mi)
        {
            var strings = mi.GetParameters().Select(p => String.Format("{0} {1}", p.ParameterType.Name, p.Name)).ToArray();
            return String.Format("{0}({1})", mi.Name, String.Join(",", strings));
        }
        #endregion

        #region methods

        /// <summary>
        /// The work runs on the thread pool and is not awaited. CommitTransaction therefore returns
        /// before the items are added, and exceptions inside the task do not reach the caller.
        /// </summary>
        private void ExecuteChangelogTriggers(Guid transactionId)
        {
            Task.Run(() =>
            {
                if (changelogTransactionMap.ContainsKey(transactionId))
                {
                    // Items queued under this transaction id are passed to AddChangeLogItem in
                    // list order. The key is removed afterwards, so a second commit with the same
                    // id finds nothing.
                    foreach (ChangeLogItem item in changelogTransactionMap[transactionId])
                    {
                        AddChangeLogItem(item);
                    }
                    changelogTransactionMap.Remove(transactionId);
                }
            });
        }

        /// <summary>
        /// XDocument.Parse throws on malformed XML before any database access happens.
        /// </summary>
        private int UpsertControlSceneInternal(string sceneXml, string sceneName, string backgroundScene, Guid transactionId)
        {
            var doc = XDocument.Parse(sceneXml);
            // The union lets the root be either <element> or <entry>. XPathSelectElement returns
            // the first match, so only one layer entry is used.
            XElement layer = doc.XPathSelectElement("/element/entry[@name='viz']/entry[@name='layer']|/entry/entry[@name='viz']/entry[@name='layer']"); // support both element and entry forms
            // XPathSelectElement("/element|/entry") returns the top level element 
            XElement top = doc.XPathSelectElement("/element|/entry");
            // A missing root or a root without a name attribute leaves annoAtt null, and
            // layer_value then becomes an empty string.
            XAttribute annoAtt = (top != null ? top.Attribute(XName.Get("name")) : null);
            // The load entry is optional. Without it, load_method is stored as an empty string.
            XElement load = doc.XPathSelectElement("/element/entry[@name='viz']/entry[@name='load']|/entry/entry[@name='viz']/entry[@name='load']"); 
            // Scenes are identified by scene_name. The cid of an existing row is kept, and a new
            // cid is generated only for inserts.
            ControlScenes[] exists = (from q in serviceTracking.ControlScenes.AddQueryOption("cs", "control_scenes/cid,control_scenes/scene_name,control_scenes/description,control_scenes/background_scene,control_scenes/template_xml,control_scenes/layer_name,control_scenes/layer_value,control_scenes/load_method")
                                      where q.control_scenes.scene_name == sceneName
                                      select q).ToArray();

            if (exists.Any())
            {
                ControlScenes single = exists.First();
                // In the update branch, background_scene is not assigned, so the backgroundScene
                // argument only affects new rows.
                single.control_scenes.template_xml = ToBase64(sceneXml, false);
                single.control_scenes.layer_name = (layer != null ? layer.Value : string.Empty);
                // layer_value comes from the name attribute of the top-level element, not from the
                // layer element. It is read only when a layer entry exists; a top-level element
                // without a name gives an empty string.
                single.control_scenes.layer_value = (layer != null && annoAtt != null ? annoAtt.Value : string.Empty);
                single.control_scenes.load_method = (load != null ? load.Value : string.Empty);
                single.transaction_id = transactionId;

                serviceTracking.UpdateObject(single);
                // This branch does not call DetachTracking, so the updated entity stays tracked
                // until a later DetachTracking.
                serviceTracking.SaveChanges();
                // The changelog call comes after SaveChanges, so it only runs when the update was
                // accepted.
                ControlScenesChangelogTrg(single, ChangeType.Update, transactionId);
                return single.control_scenes.cid;
            }
            else
            {
                var controlScenes = new ControlScenes()
                {
                    control_scenes = new ODataServerLib.Tables.ControlScenes()
                    {
                        cid = GetNewControlSceneId(),
                        scene_name = sceneName,
                        background_scene = backgroundScene,
                        template_xml = ToBase64(sceneXml, false),
                        layer_name = (layer != null ? layer.Value : string.Empty),
                        layer_value = (layer != null && annoAtt != null ? annoAtt.Value : string.Empty),
                        load_method = (load != null ? load.Value : string.Empty)
                    },
                    transaction_id = transactionId
                };
                serviceTracking.AddToControlScenes(controlScenes);
                serviceTracking.SaveChanges();
                DetachTracking();
                ControlScenesChangelogTrg(controlScenes, ChangeType.Insert, transactionId);
                return controlScenes.control_scenes.cid;
            }
        }

        private void AddTransitionLogicTemplateToNewConceptInternal(int templateId, int conceptId, string scenePath, string backgroundScene, int categoryId, Transaction transaction)
        {
            // A null transaction means this method owns the transaction: it starts one here and
            // must commit or roll it back itself.
            bool wrapInTransaction = (transaction == null);
            Transaction t = transaction ?? StartTransaction();

            var plakatVariants = new PlakatVariants()
            {
                plakat_variants = new ODataServerLib.Tables.PlakatVariants()
                {
                    pid = templateId,
                    kid = conceptId,
                    scene_path = scenePath,
                    used = 1,
                    variant = 1
                },
                transaction_id = t.transaction_id
            };
            // A categoryId of -1 stores no category. Any other value is cast to short; in an
            // unchecked context, 40000 would become -25536.
            short? _catId = null;
            if (categoryId != -1)
                _catId = (short?)categoryId;
            // Each new concept gets a single variant with vid 1 named "Default", which matches the
            // variant = 1 count in plakatVariants.
            var variant = new Variant()
            {
                variant = new ODataServerLib.Tables.Variant()
                {
                    pid = templateId,
                    kid = conceptId,
                    vid = 1,
                    everest_scene = backgroundScene,
                    name = "Default",
                    used = 1,
                    category_id = _catId,
                    stop_points = -1 //Default value for stop point
                },
                transaction_id = t.transaction_id
            };

            try
            {
                // Both rows go out in one SaveChanges, and both carry the same transaction id.
                serviceTracking.AddToPlakatVariants(plakatVariants);
                serviceTracking.AddToVariant(variant);
                serviceTracking.SaveChanges();
            }
            catch (Exception)
            {
                // A transaction supplied by the caller is not rolled back here; it stays with the
                // caller. The original exception is replaced by a new generic Exception.
                if (wrapInTransaction)
                {
                    RollbackTransaction(t);
                }
                throw new Exception("Could not add transition logic template to new concept ... successfully rolled back!");
            }
            finally
            {
                // Runs on success and on failure, so the added entities never stay tracked.
                DetachTracking();
            }
            // This is reached only after a successful save, because the catch always throws. It
            // runs before CommitTransaction, whose ExecuteChangelogTriggers handles items mapped
            // to this transaction id.
            VariantExtIdChangelogTrg(variant, ChangeType.Insert, t.transaction_id);
            if (wrapInTransaction)
            {
                CommitTransaction(t);
            }
        }

        private void InsertTemplateUpdateScriptCommandInternal(int templateId, string commandName, int timeout, Guid transactionId)
        {
            // A linear scan for the entry whose value equals commandName, using case-sensitive
            // string equality. The matching key becomes command_id.
            int commandId = ReadonlyTables.UpdatescriptCommand.FirstOrDefault(x => x.Value == commandName).Key;

            var entry = new TemplateUpdateScriptCommand()
            {
                template_updatescript_command = new ODataServerLib.Tables.TemplateUpdateScriptCommand()
                {
                    template_id = templateId,
                    command_id = commandId,
                    timeout = timeout,
                },
                transaction_id = transactionId
            };
            serviceTracking.AddToTemplateUpdateScriptCommand(entry);
            serviceTracking.SaveChanges();
            DetachTracking();
        }

        private int SaveTemplateDesignInternal(bool createNew, GeneratedTemplate template, Guid transactionId)
        {
            // A GUID is required only for new templates. Updates find their rows by template.Id
            // instead.
            if (createNew && string.IsNullOrEmpty(template.GUID))
            {
                throw new ArgumentException("No GUID supplied for the template!");
            }
            // If it is a new template just insert it into the DB
            if (createNew)
            {
                // The new id is written back into the caller's template object, and that same id
                // is what the method returns.
                template.Id = GetNewTemplateId();

                var genTemplate = new GeneratedTemplates()
                {
                    generated_templates = new ODataServerLib.Tables.GeneratedTemplates()
                    {
                        gid = template.Id,
                        navn = template.TemplateName,
                        project = template.Project,
                        scene_name = template.SceneName,
                        live_update = (short)template.LiveUpdate,
                        guid = template.GUID,
                        custom_logic = ToBase64(template.CustomLogic, true),
                        created_by = currentUser,
                        modified_by = currentUser
                    },
                    transaction_id = transactionId
                };

                // The template's controls and XML go to a separate table keyed by the same id as
                // the generated template row.
                var templateControls = new ODataServerLib.Views.TemplateControls()
                {
                    template_controls = new ODataServerLib.Tables.TemplateControls()
                    {
                        gid = template.Id,
                        controls = ToBase64(template.Controls, true),
                        template_xml = ToBase64(template.TemplateXml, true)
                    },
                    transaction_id = transactionId
                };
                var plakatInfo = new PlakatInfo()
                {
                    plakat_info = new ODataServerLib.Tables.PlakatInfo()
                    {
                        pid = template.Id,
                        navn = template.TemplateName,
                        info = String.Empty,
                        icon_no = 1,
                        used = 1,
                        has_template = 1
                    },
                    transaction_id = transactionId
                };
                serviceTracking.AddToGeneratedTemplates(genTemplate);
                serviceTracking.AddToTemplateControls(templateControls);
                serviceTracking.AddToPlakatInfo(plakatInfo);
                // The three inserts go out in a single SaveChanges call.
                serviceTracking.SaveChanges();
            }
            else
            {
                //  We are going to update the existing design... so first set some variables.
                var generatedTemplateRows = (from t in serviceTracking.GeneratedTemplates.AddQueryOption("cs", "generated_templates/gid,generated_templates/guid,generated_templates/thumbnail,generated_templates/thumbnail")
                          where t.generated_templates.gid == template.Id
                          select t).ToArray();
                // The -1 returns happen before SaveChanges and DetachTracking. Rows loaded and
                // modified up to that point remain tracked and unsaved.
                if (!generatedTemplateRows.Any())
                    return -1;

                generatedTemplateRows[0].generated_templates.navn = template.TemplateName;
                generatedTemplateRows[0].generated_templates.project = template.Project;
                generatedTemplateRows[0].generated_templates.scene_name = template.SceneName;
                generatedTemplateRows[0].generated_templates.live_update = (short)template.LiveUpdate;
                generatedTemplateRows[0].generated_templates.custom_logic = ToBase64(template.CustomLogic, true);
                // Local time from DateTime.Now is stored as the modification time. created_by is
                // left as it was, while modified_by is set to currentUser.
                generatedTemplateRows[0].generated_templates.modified = DateTime.Now;
                generatedTemplateRows[0].generated_templates.modified_by = currentUser;
                generatedTemplateRows[0].transaction_id = transactionId;


                var templateControlRows = (from t in serviceTracking.TemplateControls.AddQueryOption("cs", "template_controls/gid")
                          where t.template_controls.gid == template.Id
                          select t).ToArray();
                if (!templateControlRows.Any())
                    return -1;

                templateControlRows[0].template_controls.controls = ToBase64(template.Controls, true);
                templateControlRows[0].template_controls.template_xml = ToBase64(template.TemplateXml, true);
                templateControlRows[0].transaction_id = transactionId;

                var plakatInfoRows = (from t in serviceTracking.PlakatInfo.AddQueryOption("cs", "plakat_info/pid")
                          where t.plakat_info.pid == template.Id
                          select t).ToArray();
                if (!plakatInfoRows.Any())
                    return -1;

                // The plakat_info fields are reset to the same fixed values used on insert,
                // whatever they held before.
                plakatInfoRows[0].plakat_info.navn = template.TemplateName;
                plakatInfoRows[0].plakat_info.info = String.Empty;
                plakatInfoRows[0].plakat_info.icon_no = 1;
                plakatInfoRows[0].plakat_info.used = 1;
                plakatInfoRows[0].plakat_info.has_template = 1;
                plakatInfoRows[0].transaction_id = transactionId;

                serviceTracking.UpdateObject(generatedTemplateRows[0]);
                serviceTracking.UpdateObject(templateControlRows[0]);
                serviceTracking.UpdateObject(plakatInfoRows[0]);
                // All three updates are sent together, and only after every lookup has found its
                // row.
                serviceTracking.SaveChanges();
            }
            DetachTracking();

            // The change type follows createNew, and the call happens only on the paths that
            // reached SaveChanges.
            GenTemplatesChangelogTrg(template.Id, createNew ? ChangeType.Insert : ChangeType.Update, transactionId);
            return template.Id;
        }

        private void SaveTemplateToDefaultConceptInternal(GeneratedTemplate template, int conceptId, Transaction transaction)
        {
            // Follows the same pattern of owning the transaction when given null as
            // AddTransitionLogicTemplateToNewConceptInternal.
            bool wrapInTransaction = (transaction == null);
            Transaction t = transaction ?? StartTransaction();

            // scene_path is taken from template.Project, and the thumbnail is stored with the
            // variant row of this concept.
            var plakatVariants = new PlakatVariants()
            {
                plakat_variants = new ODataServerLib.Tables.PlakatVariants()
                {
                    pid = template.Id,
                    kid = conceptId,
                    scene_path = template.Project,
                    used = 1,
                    variant = 1,
                    thumbnail = ToBase64(template.Thumbnail, false)
                },
                transaction_id = t.transaction_id
            };
            // Unlike the transition-logic variant, no category_id is set here.
            var variant = new Variant()
            {
                variant = new ODataServerLib.Tables.Variant()
                {
                    pid = template.Id,
                    kid = conceptId,
                    vid = 1,
                    everest_scene = template.SceneName,
                    name = "Default",
                    used = 1,
                    stop_points = -1 //Default value for stop point
                },
                transaction_id = t.transaction_id
            };
            // The entities are added before the try block. If SaveChanges fails, the finally block
            // still detaches them.
            serviceTracking.AddToPlakatVariants(plakatVariants);
            serviceTracking.AddToVariant(variant);
            try
            {
                serviceTracking.SaveChanges();
            }
            catch (Exception)
            {
                if (wrapInTransaction)
                {
                    RollbackTransaction(t);
                }
                // When the caller supplied the transaction, no rollback happens here before this
                // exception is thrown.
                throw new Exception("Could not save template to default concept ... successfully rolled back");
            }
            finally
            {
                DetachTracking();
            }
            // This runs only after a successful save, and it runs before the optional commit.
            VariantExtIdChangelogTrg(variant, ChangeType.Insert, t.transaction_id);
            if (wrapInTransaction)
            {
                CommitTransaction(t);
            }
        }

        /// <summary>
        /// Updates the thumbnail for the generated template with a new thumbnail.
        /// Regenerates the thumbnail for the specified concept if supplied.
        /// </summary>
        private void UpdateTemplateThumbnailForConceptInternal(GeneratedTemplate template, int conceptId, Guid transactionId)
        {
            // A positive conceptId targets that concept's row for the template. Zero or a negative
            // value takes the template-wide branch below.
            if (conceptId > 0)
            {
                var query = (from q in serviceTracking.PlakatVariants.AddQueryOption("cs", "plakat_variants/pid,plakat_variants/kid,plakat_variants/scene_path,plakat_variants/default_background,plakat_variants/used,plakat_variants/variant,plakat_variants/thumbnail")
                             where q.plakat_variants.pid == template.Id
                             where q.plakat_variants.kid == conceptId
                             select q).ToArray();
                if (query.Any())
                {
                    PlakatVariants sel = query.First();
                    // A null Thumbnail passes null bytes to ToBase64. If several rows match, only
                    // the first is changed.
                    sel.plakat_variants.thumbnail = ToBase64((template.Thumbnail != null ? template.Thumbnail.Bytes : null), false);
                    sel.transaction_id = transactionId;
                    serviceTracking.UpdateObject(sel);
                    serviceTracking.SaveChanges();
                }
            }
            else
            {
                var query = (from q in serviceTracking.PlakatVariants.AddQueryOption("cs", "plakat_variants/pid,plakat_variants/kid,plakat_variants/scene_path,plakat_variants/default_background,plakat_variants/used,plakat_variants/variant,plakat_variants/thumbnail")
                             where q.plakat_variants.pid == template.Id
                             select q).ToArray();

                // Without a concept, the thumbnail is written only when the template has exactly
                // one concept row. Example: rows for concepts 2 and 5 give a length of 2, so
                // nothing changes.
                if (query.Length == 1)
                {
                    PlakatVariants pv = query.First();
                    pv.plakat_variants.thumbnail = ToBase64((template.Thumbnail != null ? template.Thumbnail.Bytes : null), false);
                    pv.transaction_id = transactionId;
                    serviceTracking.UpdateObject(pv);
                    serviceTracking.SaveChanges();
                }
            }
            // Tracking is cleared on every path, including when no row matched.
            DetachTracking();
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ODataServerLib;
using ODataServerLib.Views;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
    /// <summary>
    /// <see cref="IDatabaseConnection"/> implementation that interacts with 
    /// PilotDB through its OData Server API.
    /// </summary>
    internal partial class ODataConnection : IDatabaseConnection, IDisposable, IDatabaseNotifications, IDatabaseArchive
    {
        /// <summary>
        /// <see cref="Utf8StringWriter"/> creates a string writer with UTF-8 
        /// encoding.
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {
            /// <summary>
            /// <see cref="Encoding"/> returns UTF-8 encoding.
            /// </summary>
            public override Encoding Encoding
            {
                // Overriding Encoding makes XML written through this writer declare UTF-8 instead
                // of the UTF-16 that StringWriter reports by default.
                get { return Encoding.UTF8; }
            }
        }

        /// <summary>
        /// <see cref="DataElementEnumerator"/> is a class enumerating through 
        /// a data element list.
        /// </summary>
        private class DataElementEnumerator : IDataElementEnumerator
        {
            private readonly IDataElementList list;
            private int current;

            public DataElementEnumerator(IDataElementList list)
            {
                this.list = list;
                current = 0;
            }
            
            /// <summary>
            /// <see cref="IDataElementEnumerator.Current"/> contains the current 
            /// <see cref="DataElement">data element</see>.
            /// </summary>
            public DataElement Current { get; private set; }

            /// <summary>
            /// dispose the enumerator
            /// </summary>
            public void Dispose()
            {
            }

            /// <summary>
            /// <see cref="IDataElementEnumerator.MoveNext"/> iterates to the next 
            /// <see cref="DataElement">data element</see> in the list. Each call to 
            /// MoveNext should be followed by a call to <see cref="Current"/> to 
            /// retireve the selected <see cref="DataElement">data element</see>.
            /// </summary>
            /// <returns>true, if there is one more data element in the list, 
            /// false otherwise</returns>
            public bool MoveNext()
            {
                // Current is set only when MoveNext returns true. It is null before the first
                // call, and after the end of the list it keeps the last element.
                if (current >= this.list.Count)
                {
                    return false;
                }

                // The index moves forward only after Current has been read from it, so the first
                // call yields element 0.
                Current = list[current];
                current++;
                return true;
            }
        }

        /// <summary>
        /// <see cref="TemplateInfoEnumerator"/> is a class enumerating through a
        /// template list.
        /// </summary>
        private class TemplateInfoEnumerator : ITemplateInfoEnumerator
        {
            private readonly ITemplateInfoList list;
            private int current;

            public TemplateInfoEnumerator(ITemplateInfoList list)
            {
                this.list = list;
                current = 0;
            }

            /// <summary>
            /// <see cref="ITemplateInfoEnumerator.Current"/> contains the 
            /// current <see cref="TemplateInfo">template</see>.
            /// </summary>
            public TemplateInfo Current { get; private set; }

            /// <summary>
            /// dispose the enumerator
            /// </summary>
            public void Dispose()
            {
            }

            /// <summary>
            /// <see cref="ITemplateInfoEnumerator.MoveNext"/> iterates to the 
            /// next <see cref="TemplateInfo">template</see>. Each call to 
            /// <see cref="MoveNext"/> should be followed by a call to 
            /// <see cref="Current"/> to retrieve the selected 
            /// <see cref="TemplateInfo">template</see>.
            /// </summary>
            /// <returns>true, if there is one more template in the list, 
            /// false otherwise</returns>
            public bool MoveNext()
            {
                // Current is set only when MoveNext returns true. It is null before the first
                // call, and after the end of the list it keeps the last template.
                if (current >= this.list.Count)
                {
                    return false;
                }

                Current = list[current];
                current++;
                return true;
            }
        }

        /// <summary>
        /// <see cref="ReadonlyTables"/> provides readonly tables, which are
        /// as double in PilotDB itself and are therefore not exposed by the 
        /// Odata Server API.
        /// </summary>
        private static partial class ReadonlyTables
        {
            /// <summary>
            /// The keys are fixed command IDs. Each one maps to the command name as it is stored,
            /// so the numbers must not be renumbered.
            /// </summary>
            private static Dictionary<int, string> CreateUpdateScriptCommandTable()
            {
                var result = new Dictionary<int, string>();
                result.Add(1, @"take");
                result.Add(2, @"read");
                result.Add(3, @"update");
                result.Add(4, @"cue");
                result.Add(5, @"take_with_update_interval");
                return result;
            }

            /// <summary>
            /// The keys are fixed access group IDs, and their names are kept in upper case as
            /// stored.
            /// </summary>
            private static Dictionary<int, string> CreateTAccessGroupTable()
            {
                var result = new Dictionary<int, string>();
                result.Add(1, @"GUEST");
                result.Add(2, @"PILOT_ADMINISTRATOR");
                result.Add(3, @"PILOT_SUPERUSER");
                return result;
            }

            /// <summary>
            /// Both columns are read-only, so callers can read the program list but cannot edit the
            /// rows. The program IDs run 1 to 5 in this fixed order.
            /// </summary>
            private static DataTable CreateTPilotProgramTable()
            {
                const string tableName = @"t_pilot_program";
                const string programIdColumnName = @"programid";
                const string programNameColumnName = @"programname";
                var resultTable = new DataTable(tableName);

                var programIdColumn = new DataColumn(programIdColumnName, 
                                                     Type.GetType(@"System.Int32"));
                programIdColumn.ReadOnly = true;
                resultTable.Columns.Add(programIdColumn);
                
                var programNameColumn = new DataColumn(programNameColumnName, 
                                                       Type.GetType(@"System.String"));
                programNameColumn.ReadOnly = true;
                resultTable.Columns.Add(programNameColumn);
                
                var data = resultTable.NewRow();
                data[programIdColumnName] = 1;
                data[programNameColumnName] = @"PilotNews";
                resultTable.Rows.Add(data);
                
                data = resultTable.NewRow();
                data[programIdColumnName] = 2;
                data[programNameColumnName] = @"PilotTemplateManager";
                resultTable.Rows.Add(data);
                
                data = resultTable.NewRow();
                data[programIdColumnName] = 3;
                data[programNameColumnName] = @"PilotTemplateWizard";
                resultTable.Rows.Add(data);
                // This new row is the one that receives program 4 below.
                data = resultTable.NewRow();

                data[programIdColumnName] = 4;
                data[programNameColumnName] = @"PilotObjectStore";
                resultTable.Rows.Add(data);

                data = resultTable.NewRow();
                data[programIdColumnName] = 5;
                data[programNameColumnName] = @"CropAndStore";
                resultTable.Rows.Add(data);

                return resultTable;
            }
        }

        /// <summary>
        /// <see cref="InsertTemplateUsingUnit"/> inserts information about
        /// which templates use which Viz Artist unit.
        /// </summary>
        /// <param name="templateId">ID of the template.</param>
        /// <param name="usedScript">Use script information.</param>
        /// <param name="transactionId">Transaction ID of the save operation
        /// that this operation is beging performed in.</param>
        private void InsertTemplateUsingUnit(int templateId, 
                                             ScriptUnit usedScript, 
                                             Guid transactionId)
        {
            // The row carries the save transaction's ID alongside the table columns. It is saved
            // at once, so each script unit costs its own request.
            var row = new TTemplateScripts{ t_template_scripts = new ODataServerLib.Tables.TTemplateScripts(), 
                                            transaction_id = transactionId };
            row.t_template_scripts.template_id = templateId;
            row.t_template_scripts.unitname = usedScript.Name;
            serviceTracking.AddToTTemplateScripts(row);
            serviceTracking.SaveChanges();
        }

        /// <summary>
        /// <see cref="SaveElementCommandStopsAndForm"/> saves the element's
        /// commands, stop trigger list, and form to PilotDB.
        /// </summary>
        /// <param name="element">Data element to be saved.</param>
        /// <param name="dataNumber">Data element's number.</param>
        /// <param name="trans">The transaction in which the data element 
        /// was saved.</param>
        private void SaveElementCommandStopsAndForm(DataElement element, 
                                                    int dataNumber, 
                                                    Transaction trans)
        {
            // Each of the three parts follows the same pattern. The first row with this data
            // number is updated, and if there is none a new row is added. Both paths stamp the
            // save transaction's ID on the row. Nothing is sent until the single SaveChanges at
            // the end, so the three writes go out together.
            var cmdList = serviceTracking.PlakatDataCmd.AddQueryOption(@"cs", 
                               @"plakat_data_cmd/dnr,plakat_data_cmd/strdata")
                          .Where(q => q.plakat_data_cmd.dnr == dataNumber).ToArray();
            if(cmdList.Any())
            {
                var plakatDataCmd = cmdList.First();
                plakatDataCmd.transaction_id = trans.transaction_id;
                // VizCommands is stored Base64-encoded through ToBase64 with false as its second
                // argument.
                plakatDataCmd.plakat_data_cmd.strdata = ToBase64(element.VizCommands, false);
                serviceTracking.UpdateObject(plakatDataCmd);
            }
            else
            {
                var row = new PlakatDataCmd();
                row.plakat_data_cmd.dnr = dataNumber;
                row.plakat_data_cmd.strdata = ToBase64(element.VizCommands, false);
                row.transaction_id = trans.transaction_id;
                serviceTracking.AddToPlakatDataCmd(row);
            }

            // Stop events use the same update-or-insert rule as the commands above.
            var stopList = serviceTracking.PlakatStops.AddQueryOption(@"cs", 
                                @"plakat_stops/dnr,plakat_stops/data")
                           .Where(q => q.plakat_stops.dnr == dataNumber).ToArray();
            if(stopList.Any())
            {
                var plakatStops = stopList.First();
                plakatStops.transaction_id = trans.transaction_id;
                plakatStops.plakat_stops.data = ToBase64(element.StopEvents, false);
                serviceTracking.UpdateObject(plakatStops);
            }
            else
            {
                var row = new PlakatStops();
                row.plakat_stops.dnr = dataNumber;
                row.plakat_stops.data = ToBase64(element.StopEvents, false);
                row.transaction_id = trans.transaction_id;
                serviceTracking.AddToPlakatStops(row);
            }

            // Form data uses the same update-or-insert rule as the commands above.
            var formList = serviceTracking.PlakatDataStruct.AddQueryOption(@"cs", 
                               @"plakat_data_struct/dnr,plakat_data_struct/data")
                           .Where(q => q.plakat_data_struct.dnr == dataNumber).ToArray();
            if(formList.Any())
            {
                var dataStruct = formList.First();
                dataStruct.transaction_id = trans.transaction_id;
                dataStruct.plakat_data_struct.data = ToBase64(element.FormData, false);
                serviceTracking.UpdateObject(dataStruct);
            }
            else
            {
                var row = new PlakatDataStruct();
                row.plakat_data_struct.dnr = dataNumber;
                row.plakat_data_struct.data = ToBase64(element.FormData, false);
                row.transaction_id = trans.transaction_id;
                serviceTracking.AddToPlakatDataStruct(row);
            }

            // All queued updates and inserts for the commands, stops and form are sent in this one
            // call.
            serviceTracking.SaveChanges();
        }

        /// <summary>
        /// <see cref="UpdateConcept"/> updates the concept (used counter,
        /// default material and scene).
        /// </summary>
        /// <param name="conceptName">Name of the concept.</param>
        /// <param name="used">Used counter.</param>
        /// <param name="conceptId">ID of the concept.</param>
        /// <param name="material">Default material.</param>
        /// <param name="defaultScene">Default scene.</param>
        private void UpdateConcept(string conceptName, 
                                   int used, 
                                   int conceptId, 
                                   string material, 
                                   string defaultScene)
        {
            // The "cs" option limits the query to the listed columns. Each matching concept is
            // saved on its own as soon as it is changed, and tracking is dropped afterwards so
            // later queries do not reuse these tracked objects.
            foreach(var k in serviceTracking.Konsept.AddQueryOption(@"cs", 
                         @"konsept/kid,konsept/navn,konsept/used,konsept/active,konsept/default_material,konsept/default_scene,konsept/audit_date")
                .Where(q => q.konsept.kid == conceptId))
            {
                k.konsept.navn = conceptName;
                // The cast to short? keeps only the low 16 bits in the default unchecked context.
                // A counter of 70000, for example, is stored as 4464.
                k.konsept.used = (short?)used;
                // A material of "-1" is stored as null, so the concept has no default material.
                // Every other value, null included, is stored as given.
                k.konsept.default_material = material == "-1" ? null : material;
                k.konsept.default_scene = defaultScene;
                serviceTracking.UpdateObject(k);
                serviceTracking.SaveChanges();
            }

            DetachTracking();
        }

        /// <summary>
        /// <see cref="GetSceneInfosForExternalId"/> returns all scene information
        /// associated with the external ID.
        /// </summary>
        /// <param name="externalId">External ID.</param>
        /// <returns>List of scene infos associated with the given external ID.
        /// </returns>
        private List<ConceptVariantSceneInfo> GetSceneInfosForExternalId(int externalId)
        {
            var results = new List<ConceptVariantSceneInfo>();
            foreach(var s in service.KonseptVariantVariantControlScenesControlScenes.AddQueryOption(
                                 @"cs", 
                                 @"konsept/navn,konsept/kid,variant/name,variant/vid,control_scenes/cid,control_scenes/layer_name,control_scenes/layer_value,control_scenes/template_xml")
                                .Where(q => q.variant.externalid == externalId))
            {
                var result = new ConceptVariantSceneInfo();
                result.Id = s.control_scenes.cid;
                result.ConceptName = s.konsept.navn;
                result.VariantName = s.variant.name;
                result.ConceptValue = s.konsept.kid;
                result.VariantValue = s.variant.vid;
                // The template XML is stored Base64-encoded and is decoded before it is returned.
                result.TemplateXml = Base64ToString(s.control_scenes.template_xml);
                // Empty layer names are returned as null, so callers only need to test for null.
                result.LayerName = string.IsNullOrEmpty(s.control_scenes.layer_name) ? 
                    null : s.control_scenes.layer_name;
                // Empty layer values are returned as null, the same way as layer names.
                result.LayerValue = string.IsNullOrEmpty(s.control_scenes.layer_value) ? 
                    null : s.control_scenes.layer_value;
                results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// <see cref="GetControlSceneFromScenePath"/> returns control scene
        /// information associated with a given scene path.
        /// </summary>
        /// <param name="sceneToFind">Scene path.</param>
        /// <returns>Control scene information.</returns>
        private ControlSceneInfo GetControlSceneFromScenePath(string sceneToFind)
        {
            // -1 marks "no matching scene" until a unique match is copied in.
            var result = new ControlSceneInfo { Id = -1 };
            var scenes = service.ControlScenes.AddQueryOption(
                             @"cs", 
                             @"control_scenes/cid,control_scenes/scene_name,control_scenes/template_xml,control_scenes/background_scene")
                            .Where(q => q.control_scenes.scene_name == sceneToFind);
            try
            {
                // Single throws InvalidOperationException when no scene or more than one scene has
                // this name. The catch below then returns the result with Id still -1, which
                // callers see as "not found". It throws before any field is copied, so the other
                // fields keep their defaults.
                var o = scenes.Single();
                result.Id = o.control_scenes.cid;
                result.SceneName = o.control_scenes.scene_name;
                result.TemplateXml = Base64ToString(o.control_scenes.template_xml);
                result.BackgroundScene = o.control_scenes.background_scene;
            }
            catch (InvalidOperationException)
            {
                // ignore it
            }

            return result;
        }

        /// <summary>
        /// <see cref="PlakatDataChangelogTrg"/> creates a data element 
        /// changelog based on a created and changed plakat_data_* row.
        /// </summary>
        /// <param name="e">PlakatData row that was changed.</param>
        /// <param name="c">Change type, one of 
        /// (<see cref="ChangeType.DataElementCreated"/>,
        /// <see cref="ChangeType.DataElementChanged"/>).</param>
        /// <param name="transactionId">Transaction ID of the save operation.</param>
        private void PlakatDataChangelogTrg(PlakatData e, 
                                            ChangeType c, 
                                            Guid transactionId)
        {
            var pdChangelogItem = new ChangeLogItem
                                  {
                                      ResourceId = e.plakat_data.dnr,
                                      Timestamp = DateTime.Now,
                                      ChangeType = c,
                                      ResourceType = ResourceType.DataElement
                                  };
            // An empty transaction ID means the change is not part of a save transaction. The item
            // is then sent to the changelog right away on a thread-pool task that nobody awaits,
            // so a failure there never reaches the caller. Any other ID queues the item until that
            // transaction is dealt with.
            if (transactionId == Guid.Empty)
            {
                Task.Run(() => AddChangeLogItem(pdChangelogItem));
                return;
            }

            AddToChangelogTransactionMap(pdChangelogItem, transactionId);
        }

        /// <summary>
        /// <see cref="VariantExtIdChangelogTrg"/> creates an external ID
        /// changelog based on a created and changed variant row.
        /// </summary>
        /// <param name="v">Variant row that was changed.</param>
        /// <param name="c">Change type, one of 
        /// (<see cref="ChangeType.ExternalIdSet"/>,
        /// <see cref="ChangeType.ExternalIdChanged"/>).</param>
        /// <param name="transactionId">Transaction ID of the save operation.</param>
        private void VariantExtIdChangelogTrg(Variant v, 
                                              ChangeType c, 
                                              Guid transactionId)
        {
            // A variant without an external ID produces no changelog item at all, because the
            // external ID is the resource ID being reported.
            if (!v.variant.externalid.HasValue) return;

            var vChangelogItem = new ChangeLogItem
                                 {
                                     ResourceId = v.variant.externalid.Value,
                                     Timestamp = DateTime.Now,
                                     ChangeType = c,
                                     ResourceType = ResourceType.ExternalId
                                 };

            // Same rule as for data elements: with no transaction the item is sent at once on a
            // background task, otherwise it waits in the per-transaction map.
            if (transactionId == Guid.Empty)
            {
                Task.Run(() => AddChangeLogItem(vChangelogItem));
                return;
            }

            AddToChangelogTransactionMap(vChangelogItem, transactionId);
        }

        /// <summary>
        /// <see cref="ControlScenesChangelogTrg"/> creates a control scenes
        /// changelog based on a created and changed control_scenes row.
        /// </summary>
        /// <param name="cs">ControlScenes row that was changed.</param>
        /// <param name="c">Change type, one of 
        /// (<see cref="ChangeType.SceneInfoCreated"/>,
        /// <see cref="ChangeType.SceneInfoChanged"/>).</param>
        /// <param name="transactionId">Transaction ID of the save operation.</param>
        private void ControlScenesChangelogTrg(ControlScenes cs, 
                                               ChangeType c, 
                                               Guid transactionId)
        {
            var csChangelogItem = new ChangeLogItem
                                  {
                                      ResourceId = cs.control_scenes.cid,
                                      Timestamp = DateTime.Now,
                                      ChangeType = c,
                                      ResourceType = ResourceType.SceneInfo
                                  };
            // Same rule as for data elements: with no transaction the item is sent at once on a
            // background task, otherwise it waits in the per-transaction map.
            if (transactionId == Guid.Empty)
            {
                Task.Run(() => AddChangeLogItem(csChangelogItem));
                return;
            }

            AddToChangelogTransactionMap(csChangelogItem, transactionId);
        }

        /// <summary>
        /// <see cref="GenTemplatesChangelogTrg"/> creates a template changelog
        /// based on a created and changed gen_templates row.
        /// </summary>
        /// <param name="gt">On what kind of event this changelog item is based.
        /// </param>
        /// <param name="c">Change type, one of 
        /// (<see cref="ChangeType.TemplateCreated"/>,
        /// <see cref="ChangeType.TemplateChanged"/>, 
        /// <see cref="ChangeType.TemplateDeleted"/>).</param>
        /// <param name="transactionId">Transaction ID of the save operation.</param>
        private void GenTemplatesChangelogTrg(int gt, ChangeType c, Guid transactionId)
        {
            var gtChangelogItem = new ChangeLogItem
                                  {
                                      ResourceId = gt,
                                      Timestamp = DateTime.Now,
                                      ChangeType = c,
                                      ResourceType = ResourceType.Template
                                  };
            // Same rule as for data elements: with no transaction the item is sent at once on a
            // background task, otherwise it waits in the per-transaction map.
            if (transactionId == Guid.Empty)
            {
                Task.Run(() => AddChangeLogItem(gtChangelogItem));
                return;
            }

            AddToChangelogTransactionMap(gtChangelogItem, transactionId);
        }

        /// <summary>
        /// <see cref="AddToChangelogTransactionMap"/> adds a new changelog
        /// entry to the map of unconfirmed changelog entries.
        /// </summary>
        /// <param name="item">New changelog item.</param>
        /// <param name="id">Transaction ID of the add operation.</param>
        private void AddToChangelogTransactionMap(ChangeLogItem item, Guid id)
        {
            // Items are grouped by transaction ID, and their order within a transaction is the
            // order of the calls. The first item for an ID creates the list, and later items for
            // that ID append to it.
            if(changelogTransactionMap.ContainsKey(id))
            {
                changelogTransactionMap[id].Add(item);
            }
            else
            {
                List<ChangeLogItem> l = new List<ChangeLogItem>();
                l.Add(item);
                // The single-item list is copied into a new list, and the copy is what the map
                // keeps.
                changelogTransactionMap.Add(id, new List<ChangeLogItem>(l));
            }
        }

        /// <summary>
        /// <see cref="GetSceneNameWithoutPrefix"/> extracts a scene name
        /// including admin lock, path, and backslash prefix from a scene
        /// name an a path.
        /// </summary>
        /// <param name="scenePath">Path of the scene.</param>
        /// <param name="sceneName">Name of the scene.</param>
        /// <returns>The combined scene path without the admin lock prefix.</returns>
        private string GetSceneNameWithoutPrefix(string scenePath, string sceneName)
        {
            // With no path, the name comes back untouched, and the admin lock prefix is not
            // stripped from it.
            if(string.IsNullOrEmpty(scenePath)) return sceneName;
            var sceneToFind = scenePath;
            // A path that already ends in "/" or "*" is joined to the name as it is, and any other
            // path gets a "/" in between. For example, "SCENE*" plus "intro" gives "SCENE*intro",
            // which is returned as "intro". "news" plus "intro" gives "news/intro".
            if(sceneToFind.EndsWith(@"/") || sceneToFind.EndsWith(@"*"))
            {
                sceneToFind += sceneName;
            }
            else
            {
                sceneToFind = sceneToFind + @"/" + sceneName;
            }

            // Only a leading "SCENE*" is removed. The same text later in the path stays.
            const string adminLockPrefix = @"SCENE*";
            return sceneToFind.StartsWith(adminLockPrefix) ? 
                sceneToFind.Substring(adminLockPrefix.Length) : sceneToFind;
        }

        private void ClearOldCallbacks()
        {
            /*** Clearing old callbacks ***/
            try
            {
                // Every changelog row is read, not only this client's rows, and all of them are
                // deleted.
                var old_callbacks = serviceChangelog.Changelog.AddQueryOption(
                                        @"cs",
                                        @"changelog/change_id,changelog/resource_id,changelog/resource_type,changelog/change_type,changelog/changed,changelog/changed_by")
                                    .ToList();
                // Each row is deleted and saved on its own, then detached so the context stops
                // tracking it. If an InvalidOperationException occurs partway through, it is
                // ignored, and the rows already deleted stay deleted.
                foreach(var old_callback in old_callbacks)
                {
                    serviceChangelog.DeleteObject(old_callback);
                    serviceChangelog.SaveChanges();
                    serviceChangelog.Detach(old_callback);
                }
            }
            catch (InvalidOperationException)
            {
                // ignore it
            }
        }
    }
}

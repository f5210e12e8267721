/*
 * Gives the program's database layer access to an OData service. The constructor reads the service
 * URI and user from a SQL-style connection string. It then builds three service containers that
 * share one Basic authorization value, plus a STOMP client on the same host and port. service does
 * not track entities and is used for reads and counts. serviceTracking handles the inserts,
 * updates and deletes, each followed by SaveChanges and DetachTracking; serviceChangelog writes
 * changelog rows under a mutex. Multi-step writes carry the transaction_id of a Transaction from
 * StartTransaction and end in CommitTransaction or RollbackTransaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Data.OData;
using NpgsqlTypes;
using Stomp.Client;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;
using CategoryColumns = ODataServerLib.Tables.Category;
using ChangelogColumns = ODataServerLib.Tables.Changelog;
using OutputChannelColumns = ODataServerLib.Tables.OutputChannel;
using PreAuthenticatedHostsColumns = ODataServerLib.Tables.PreAuthenticatedHosts;
using VariantColumns = ODataServerLib.Tables.Variant;
using VcpParametersColumns = ODataServerLib.Tables.VCPParameters;
using ODataServerLib.Views;
using Microsoft.Data.Edm;

namespace Selroto.Pilot.Database
{
    internal partial class ODataConnection : IDatabaseConnection, IDisposable, IDatabaseNotifications, IDatabaseArchive
    {
        private readonly IDictionary<int, int> conceptIdMap = new Dictionary<int, int>();

        
        /// <summary>
        /// Equals DateTime.FromOADate(0), the zero point of OLE Automation (COM) dates.
        /// </summary>
        private static readonly DateTime ComDefaultDate = new DateTime(1899, 12, 30);

        private readonly IDictionary<int, int> controlSceneIdMap = new Dictionary<int, int>();
        private readonly IDictionary<string, int> tagNameToIdMap = new Dictionary<string, int>();

        private readonly IDictionary<int, int> templateIdMap = new Dictionary<int, int>();
        private readonly IDictionary<string, int> variantIdMap = new Dictionary<string, int>();
        private readonly IDictionary<Guid, List<ChangeLogItem>> changelogTransactionMap = new Dictionary<Guid, List<ChangeLogItem>>();

        /// <summary>
        /// Holds only the Data Source part of the constructor argument, which is used as the OData
        /// service URI, not the whole connection string.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Upper-cased user ID from the connection string; AddChangeLogItem writes it as
        /// changed_by, whatever the ChangeLogItem holds.
        /// </summary>
        private readonly string currentUser;
        private readonly string ghPassword;
        private readonly string ghUser;
        /// <summary>
        /// The three containers differ only in MergeOption: service uses NoTracking, so query
        /// results are not attached and cannot be passed to DeleteObject or UpdateObject; the other
        /// two use OverwriteChanges, so re-queried rows replace local values and results can be
        /// deleted or updated.
        /// </summary>
        private readonly Container service;
        private readonly Container serviceTracking;
        private readonly Container serviceChangelog;
        /// <summary>
        /// Serializes AddChangeLogItem so that only one thread at a time uses serviceChangelog; a
        /// Mutex must be released by the thread that acquired it, which the try/finally there
        /// guarantees.
        /// </summary>
        private readonly Mutex changelogMutex = new Mutex();
        private bool subscribed;

        /// <summary>
        /// Case-insensitive text-to-enum lookup that accepts both the enum name and a one-letter
        /// code, so "DataElement", "dataelement", "E" and "e" all give ResourceType.DataElement.
        /// </summary>
        private readonly Dictionary<string, ResourceType> resourceTypes =
            new Dictionary<string, ResourceType>(StringComparer.InvariantCultureIgnoreCase)
            {
                {ResourceType.DataElement.ToString(), ResourceType.DataElement},
                {ResourceType.ExternalId.ToString(), ResourceType.ExternalId},
                {ResourceType.SceneInfo.ToString(), ResourceType.SceneInfo},
                {ResourceType.Template.ToString(), ResourceType.Template},
                // 2.7 keep support of existing GeneratedBy_variant_exid
                {"e", ResourceType.DataElement},
                {"x", ResourceType.ExternalId},
                {"s", ResourceType.SceneInfo},
                {"t", ResourceType.Template}
            };

        /// <summary>
        /// Same scheme for change types: "Insert", "INSERT" and "i" all give ChangeType.Insert.
        /// AddChangeLogItem writes the full names through ToString, and both forms read back
        /// through this map.
        /// </summary>
        private readonly Dictionary<string, ChangeType> changeTypes =
            new Dictionary<string, ChangeType>(StringComparer.InvariantCultureIgnoreCase)
            {
                {ChangeType.Delete.ToString(), ChangeType.Delete},
                {ChangeType.Insert.ToString(), ChangeType.Insert},
                {ChangeType.Update.ToString(), ChangeType.Update},
                {"d", ChangeType.Delete},
                {"i", ChangeType.Insert},
                {"u", ChangeType.Update}
            };

        private readonly StompClient changelogNotifier;

        public event EventHandler<ChangeLogUpdatedEventArgs> ChangeLogUpdated;
        public event EventHandler<NotificationsDisconnectedEventArgs> NotificationsDisconnected;

        private IODataRequestMessage lastRequestMessage;

        /// <summary>
        /// The argument is parsed by SqlConnectionStringBuilder, so it must be in key=value form,
        /// and its Data Source must be an absolute URI, or new Uri throws UriFormatException.
        /// </summary>
        public ODataConnection(string connectionString)
        {
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder(connectionString);

            this.connectionString = sqlConnectionStringBuilder.DataSource;
            currentUser = sqlConnectionStringBuilder.UserID.ToUpper();
            var odatauri = new Uri(this.connectionString);
            ghUser = "Admin";
            ghPassword = "<password>";
            // Builds the HTTP Basic value: user and password joined by a colon, UTF-8 encoded,
            // then Base64.
            var encodedCredentials = ToBase64(ghUser + ":" + ghPassword, false);
            var ghAuth = "Basic " + encodedCredentials;

            // PatchOnUpdate sends updates as PATCH. ContinueOnError lets SaveChanges send the
            // remaining changes after one fails instead of stopping at the first error. A Timeout
            // of int.MaxValue seconds means requests effectively never time out.
            service = new Container(odatauri)
            {
                SaveChangesDefaultOptions = SaveChangesOptions.PatchOnUpdate | SaveChangesOptions.ContinueOnError,
                MergeOption = MergeOption.NoTracking,
                Timeout = int.MaxValue

            };
            serviceTracking = new Container(odatauri)
            {
                SaveChangesDefaultOptions = SaveChangesOptions.PatchOnUpdate | SaveChangesOptions.ContinueOnError,
                MergeOption = MergeOption.OverwriteChanges,
                Timeout = int.MaxValue
            };
            serviceChangelog = new Container(odatauri)
            {
                SaveChangesDefaultOptions = SaveChangesOptions.PatchOnUpdate | SaveChangesOptions.ContinueOnError,
                MergeOption = MergeOption.OverwriteChanges,
                Timeout = int.MaxValue
            };            
            // Each container gets the same authorization value, so reads, tracked writes and
            // changelog writes all authenticate as ghUser.
            InitContainer(service, ghAuth, true);
            InitContainer(serviceTracking, ghAuth, true);
            InitContainer(serviceChangelog, ghAuth, true);
            // The notifier reuses the OData URI's host and port and the same credentials.
            changelogNotifier = new StompClient(ghUser, ghPassword, odatauri.Host, odatauri.Port);
        }

        /// <summary>
        /// Returns null for null input and returns the input unchanged when it is not valid Base64;
        /// otherwise it decodes as UTF-8, e.g. "aGk=" gives "hi". Plain text that happens to be
        /// valid Base64, such as "abcd", is decoded rather than passed through.
        /// </summary>
        public static string Base64ToString(string b64)
        {
            if (b64 == null)
                return null;

            byte[] data;
            try
            {
                data = Convert.FromBase64String(b64);
            }
            catch (Exception)
            {
                return b64;
            }
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// bNullable picks what a missing value becomes: null when true, an empty string when false.
        /// </summary>
        public static string ToBase64(byte[] bytes, bool bNullable)
        {
            if (bytes == null)
            {
                if (bNullable)
                    return null;
                return string.Empty;
            }
            // A non-null but empty array gives "" whatever bNullable is, because only null takes
            // the branch above.
            return Convert.ToBase64String(bytes);
        }

        public static string ToBase64(IBlob blob, bool bNullable)
        {
            // A blob whose Bytes is null is treated like a missing blob.
            if (blob == null || blob.Bytes == null)
            {
                if (bNullable)
                    return null;
                return string.Empty;
            }
            return Convert.ToBase64String(blob.Bytes);
        }

        public static string ToBase64(string stringdata, bool bNullable)
        {
            // Unlike the byte[] overload, an empty string counts as missing here, so "" with
            // bNullable true gives null.
            if (string.IsNullOrEmpty(stringdata))
            {
                if (bNullable)
                    return null;
                return string.Empty;
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(stringdata));
        }

        /// <summary>
        /// Returns null for null or empty input; otherwise treats the value as Base64 and falls
        /// back to the string's raw characters.
        /// </summary>
        public static IBlob ToBlob(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            byte[] data;
            try
            {
                data = Convert.FromBase64String(value);
            }
            catch (Exception)
            {
                // Fallback for text that is not Base64: the UTF-16 code units are copied as two
                // bytes per character in machine byte order, so "AB" on a little-endian machine
                // gives 41 00 42 00.
                data = new byte[value.Length*2];
                Buffer.BlockCopy(value.ToCharArray(), 0, data, 0, data.Length);
            }
            // data is a byte[], so overload resolution picks ToBlob(object), which also turns an
            // empty array into null.
            return ToBlob(data);
        }

        /// <summary>
        /// Accepts null, DBNull or a byte[]; any other type fails the cast with
        /// InvalidCastException. An empty array returns null, so a missing value and an empty value
        /// both end up null.
        /// </summary>
        public static IBlob ToBlob(object value)
        {
            if (value == DBNull.Value || value == null)
            {
                return null;
            }

            var bytes = (byte[]) value;

            if (bytes.Length == 0)
                return null;

            IBlob blob = new Blob();
            blob.CopyFrom(bytes, bytes.Length);
            return blob;
        }

        public void AddCategory(string categoryName, int channelId)
        {
            short? channel;
            // A negative channelId means no channel and is stored as null. Other values are cast
            // to short, which in the default unchecked context wraps values above 32767, e.g.
            // 40000 becomes -25536.
            if (channelId < 0)
            {
                channel = null;
            }
            else
            {
                channel = (short) channelId;
            }

            var newVObj = new ODataServerLib.Views.Category
            {
                category = new CategoryColumns
                {
                    category_name = categoryName,
                    channel_id = channel
                }
            };

            serviceTracking.AddToCategory(newVObj);
            serviceTracking.SaveChanges();
            // Every serviceTracking write in this class ends with DetachTracking after
            // SaveChanges.
            DetachTracking();
        }
        public void AddChangeLogItem(ChangeLogItem item)
        {
            // Blocks until the mutex is free; the finally below releases it even when SaveChanges
            // throws.
            changelogMutex.WaitOne();

            try
            {
                var changelog = new ODataServerLib.Views.Changelog
                {
                    changelog = new ChangelogColumns
                    {
                        change_type = item.ChangeType.ToString(),
                        changed = item.Timestamp,
                        changed_by = currentUser,
                        resource_id = item.ResourceId,
                        resource_type = item.ResourceType.ToString()
                    }
                };

                serviceChangelog.AddToChangelog(changelog);
                serviceChangelog.SaveChanges();
                // Detaches the saved row so serviceChangelog does not keep every changelog entry
                // it has written.
                serviceChangelog.Detach(changelog);
            }
            finally
            {
                changelogMutex.ReleaseMutex();
            }
        }

        public void AddCustomChannel(string channelName)
        {
            var newOutput = new ODataServerLib.Views.OutputChannel
            {
                output_channel = new OutputChannelColumns
                {
                    channel_name = channelName
                }
            };

            serviceTracking.AddToOutputChannel(newOutput);
            serviceTracking.SaveChanges();
            DetachTracking();
        }

        public void AddHostAuthentication(string uriPrefix, string username, string password)
        {
            var vNewAuth = new ODataServerLib.Views.PreAuthenticatedHosts
            {
                pre_authenticated_hosts = new PreAuthenticatedHostsColumns
                {
                    uri = uriPrefix,
                    username = username,
                    password = password
                }
            };

            serviceTracking.AddToPreAuthenticatedHosts(vNewAuth);
            serviceTracking.SaveChanges();
            DetachTracking();
        }

        public void AddSearchProvider(string uri, string name, string source, bool active)
        {
            var provider = new ODataServerLib.Views.SearchProviders
            {
                search_providers = new ODataServerLib.Tables.SearchProviders
                {
                    name = name,
                    uri = uri,
                    source = source,
                    active = active ? "Y" : "N"
                }
            };

            serviceTracking.AddToSearchProviders(provider);
            serviceTracking.SaveChanges();
            DetachTracking();
        }

        /// <summary>
        /// The template insert, each control scene upsert and each variant link all carry the
        /// transaction_id of one transaction. Any exception in the loop, including a null
        /// controlScenes, rolls the transaction back and is replaced by a general Exception. Each
        /// scene is upserted first because its returned id is needed for the link to templateId and
        /// conceptId.
        /// </summary>
        public void AddTLTemplateToNewConcept(int templateId, int conceptId, string scenePath, string backgroundScene, IControlSceneInfoList controlScenes, int categoryId)
        {
            var t = StartTransaction();
            try
            {
                AddTransitionLogicTemplateToNewConceptInternal(templateId, conceptId, scenePath, backgroundScene, categoryId, t);

                for (var i = 0; i < controlScenes.Count; i++)
                {
                    var cs = controlScenes[i];
                    var csId = UpsertControlSceneInternal(cs.TemplateXml, cs.SceneName, cs.BackgroundScene,t.transaction_id);
                    InsertVariantControlSceneInternal(templateId, csId, conceptId, 1,t.transaction_id);
                }
            }
            catch (Exception)
            {
                RollbackTransaction(t);
                throw new Exception("Could not Add TL Template to new concept ... succesfully rolled back");
            }

            CommitTransaction(t);
        }

        public void AddTransitionLogicTemplateToNewConcept(int templateId, int conceptId, string scenePath, string backgroundScene, int categoryId)
        {
            Transaction t = null;

            // Passes a null Transaction, so this work runs without a transaction from
            // StartTransaction.
            AddTransitionLogicTemplateToNewConceptInternal(templateId, conceptId, scenePath, backgroundScene, categoryId,t);

        }

        /// <summary>
        /// These three checks return constants and never look at their arguments.
        /// </summary>
        public bool CheckForStoredProcedure(string name)
        {
            return false;
        }

        public bool CheckIfGeneratedTemplateTableHasGuidColumn()
        {
            return true;
        }

        public bool CheckIfTableExists(string tableName)
        {
            return true;
        }

        public bool ConceptExists(string conceptName)
        {
            // Both names are upper-cased, so the check ignores case.
            var upperName = conceptName != null ? conceptName.ToUpper() : null;
            // AddQueryOption appends a custom cs option to the request URI. Count() asks the
            // server for the number of matches, so a single match is enough for true.
            var query = service.Konsept.AddQueryOption("cs", "konsept/kid")
                .Where(q =>
                    q.konsept.navn.ToUpper().Equals(upperName));
                
            return query.Count() != 0;
        }

        /// <summary>
        /// Copies one template from a source concept to a destination concept. It reads the
        /// plakat_variants and variant rows for (templateId, sourceConceptId), takes only the first
        /// row of each, rewrites kid to destinationConceptId, and inserts both in one SaveChanges.
        /// The transaction starts after the first check, so a missing plakat_variants row throws
        /// without a rollback, while a missing variant row rolls back first.
        /// </summary>
        public void CopyTemplateToConcept(int templateId, int sourceConceptId, int destinationConceptId)
        {
            var varPla = from varPlaRow in serviceTracking.PlakatVariants.AddQueryOption("cs", "plakat_variants/default_background,plakat_variants/scene_path,plakat_variants/used,plakat_variants/variant")
                where varPlaRow.plakat_variants.pid == templateId && varPlaRow.plakat_variants.kid == sourceConceptId
                select varPlaRow;

            // ToArray runs the query once; Any and every First call then read from the array
            // instead of re-querying.
            var varPlaArray = varPla.ToArray();

            if (!varPlaArray.Any())
            {
                throw new InvalidOperationException("Source object does not exist");
            }

            var transaction = StartTransaction();
            var rowPla = new ODataServerLib.Views.PlakatVariants
            {
                plakat_variants = new ODataServerLib.Tables.PlakatVariants
                {
                    pid = templateId,
                    kid = destinationConceptId,
                    default_background = varPlaArray.First().plakat_variants.default_background,
                    scene_path = varPlaArray.First().plakat_variants.scene_path,
                    used = varPlaArray.First().plakat_variants.used,
                    variant = varPlaArray.First().plakat_variants.variant
                },
                transaction_id = transaction.transaction_id
            };


            var varTab =
                from varTabRow in serviceTracking.Variant.AddQueryOption("cs", "variant/vid,variant/everest_scene,variant/name,variant/used,variant/material,variant/stop_points,variant/customcommands,variant/custom_id,variant/category_id")
                where varTabRow.variant.pid == templateId && varTabRow.variant.kid == sourceConceptId
                select varTabRow;

            var varArray = varTab.ToArray();

            if (!varArray.Any())
            {
                RollbackTransaction(transaction);
                throw new InvalidOperationException("Source object does not exist");
            }
            var rowTab = new ODataServerLib.Views.Variant
            {
                variant = new ODataServerLib.Tables.Variant
                {
                    pid = templateId,
                    kid = destinationConceptId,
                    vid = varArray.First().variant.vid,
                    everest_scene = varArray.First().variant.everest_scene,
                    name = varArray.First().variant.name,
                    used = varArray.First().variant.used,
                    material = varArray.First().variant.material,
                    stop_points = varArray.First().variant.stop_points,
                    customcommands = varArray.First().variant.customcommands,
                    custom_id = varArray.First().variant.custom_id,
                    category_id = varArray.First().variant.category_id
                },
                transaction_id = transaction.transaction_id
            };

            // Both rows are queued before a single SaveChanges, so a failure rolls back the whole
            // copy; DetachTracking runs in the finally on both paths.
            serviceTracking.AddToPlakatVariants(rowPla);
            serviceTracking.AddToVariant(rowTab);
            try
            {
                serviceTracking.SaveChanges();
            }
            catch (Exception)
            {
                RollbackTransaction(transaction);
                throw new Exception("Could not copy template to concept ... successfully rolled back!");
            }
            finally
            {
                DetachTracking();
            }

            // The changelog entry for the new variant is written after the save but before the
            // commit, tagged with the same transaction id.
            VariantExtIdChangelogTrg(rowTab, ChangeType.Insert, transaction.transaction_id);
            CommitTransaction(transaction);
        }

        public int CountDataElements(int templateId, int conceptId, IDateRange dateRange,
            ElementFilter flags, int numberOfDays)
        {
            // count goes in by ref as 0 and is filled by GetDataListInternal; a null result is
            // reported as 0.
            int? count = 0;
            bool? useReject = null;

            GetDataListInternal(templateId, conceptId, dateRange,
                flags, numberOfDays, ref count, ref useReject, 0, 0);

            return count ?? 0;
        }

        public int CountDistinctConceptsForTemplateScenes(int templateId)
        {
     
            // Adds both a cs and a dc option and counts the returned rows on the client after
            // ToList, instead of asking the server for a count.
            var query = from q in service.VariantControlScenes.AddQueryOption("cs", "variant_control_scenes/concept_id").AddQueryOption("dc", "variant_control_scenes/concept_id") where q.variant_control_scenes.template_id == templateId select q;
            return query.ToList().Count();

           
        }

        public int CountTemplateControlsWithXml(int templateId)
        {
            // Counts only controls of the template whose template_xml is neither null nor empty.
            var query = from q in service.TemplateControls.AddQueryOption("cs", "template_controls/gid") where q.template_controls.gid == templateId && q.template_controls.template_xml!= null && q.template_controls.template_xml != string.Empty select q;
            return query.Count();
        }

        public int CountTemplatesForAllConcepts(bool generatedOnly)
        {
            int? count = 0;

            // Passes -1 as the concept id; CountTemplatesForConcept passes a real id through the
            // same call.
            GetTemplatesAndTagsList(-1, generatedOnly, ref count);

            return count ?? 0;
        }

        public int CountTemplatesForConcept(int conceptId, bool generatedOnly)
        {
            int? count = 0;

            GetTemplatesAndTagsList(conceptId, generatedOnly, ref count);

            return count ?? 0;
        }

        public int CreateConcept(string conceptName, string defaultMaterial, string defaultScene)
        {

            // A new concept starts with used and active both set to 1.
            var newKonsept = new ODataServerLib.Views.Konsept
            {
                konsept = new ODataServerLib.Tables.Konsept
                {
                    navn = conceptName,
                    used = 1,
                    active = 1,
                    default_material = defaultMaterial,
                    default_scene = defaultScene
                }
            };

            serviceTracking.AddToKonsept(newKonsept);
            serviceTracking.SaveChanges();
            DetachTracking();
            // kid is read from the object after SaveChanges, so the returned id depends on the
            // insert response filling in the entity; the reference stays readable after
            // DetachTracking.
            return newKonsept.konsept.kid;
        }

        public bool DatabaseHasTags()
        {
            var query =
                service.Tag.AddQueryOption("cs", "tag/id");
            return query.Count() != 0;
        }

        /// <summary>
        /// Marks every matching row deleted and sends them in one SaveChanges; no match means an
        /// empty save. InvalidOperationException is swallowed, but any other exception propagates
        /// and skips DetachTracking.
        /// </summary>
        public void DeleteCategory(int categoryId)
        {
   
            try
            {
                var query = serviceTracking.Category.AddQueryOption("cs", "category/category_id").Where(q => q.category.category_id == categoryId).ToList();
                foreach (var item in query)
                {
                    serviceTracking.DeleteObject(item);
                }
                serviceTracking.SaveChanges();
            }
            catch (InvalidOperationException)
            {}
            DetachTracking();
        }

        public void DeleteChangeLog()
        {

            try
            {
                // Loads every changelog row and deletes them one request at a time, since
                // SaveChanges runs inside the loop. If a save fails, the rows already deleted stay
                // deleted. DetachTracking is inside the try, so a swallowed
                // InvalidOperationException skips it.
                var query = serviceTracking.Changelog.AddQueryOption("cs", "changelog/change_id,changelog/resource_id,changelog/resource_type,changelog/change_type,changelog/changed,changelog/changed_by").ToList();
                foreach (var item in query)
                {
                    serviceTracking.DeleteObject(item);
                    serviceTracking.SaveChanges();
                }
                DetachTracking();
            }
            catch (InvalidOperationException)
            { }
        }

        public void DeleteConcept(int conceptId)
        {

            try
            {
                var query = serviceTracking.Konsept.AddQueryOption("cs", "konsept/kid").Where(q => q.konsept.kid == conceptId).ToList();
                foreach (var item in query)
                {
                    serviceTracking.DeleteObject(item);
                }
                serviceTracking.SaveChanges();
            }
            catch (InvalidOperationException)
            {}
            DetachTracking();
        }

        public void DeleteConfigParameter(string name)
        {
            try
            {
                var query = serviceTracking.VCPParameters.AddQueryOption("cs", "vcp_parameters/name").Where(q => q.vcp_parameters.name == name).ToList();
                foreach (var item in query)
                {
                    serviceTracking.DeleteObject(item);
                }
                serviceTracking.SaveChanges();
            }
            catch (InvalidOperationException)
            {}

            DetachTracking();
        }

        /// <summary>
        /// Runs in two phases. It first deletes the channel rows; a DataServiceRequestException
        /// detaches and rethrows, so no category is touched. Then every category that pointed to
        /// the channel gets channel_id 0, whereas AddCategory stores null for no channel.
        /// </summary>
        public void DeleteCustomChannel(int channelId)
        {
            try
            {
                var query = serviceTracking.OutputChannel.AddQueryOption("cs", "output_channel/channel_id").Where(q => q.output_channel.channel_id == channelId).ToList();
                foreach (var item in query)
                {
                    serviceTracking.DeleteObject(item);
                }
                serviceTracking.SaveChanges();
            }
            catch (DataServiceRequestException)
            {
                DetachTracking();
                throw;
            }
            catch (InvalidOperationException)
            {
            }

            try
            {
                var eQuery = from q in serviceTracking.Category.AddQueryOption("cs", "category/category_id,category/category_name,category/channel_id,category/created,category/created_by,category/modified,category/modified_by") where q.category.channel_id == channelId select q;
                var query = eQuery.ToList();
                foreach (var item in query)
                {
                    // The whole row is loaded in the select list so that the update sends complete
                    // category data, not only channel_id.
                    item.category.channel_id = 0;
                    serviceTracking.UpdateObject(item);
                }
                serviceTracking.SaveChanges();
            }
            catch (InvalidOperationException)
            {}
            DetachTracking();
        }

 
        /// <summary>
        /// The parent row must match exactly one row; every matching child row is deleted. Single
        /// throws InvalidOperationException on zero or several parent matches, and that exception is
        /// swallowed, so in that case nothing is saved.
        /// </summary>
        public void DeleteDataElement(int dataNumber)
        {

            try
            {
                //  Delete parent Database record 
                var query = serviceTracking.PlakatData.AddQueryOption("cs", "plakat_data/dnr").Where(q => q.plakat_data.dnr == dataNumber).Single();
                // The parent row is only marked here; children are marked next, and nothing
                // reaches the server until SaveChanges.
                serviceTracking.DeleteObject(query);

                // Delete all child database Records
                var query1 = serviceTracking.PlakatDataCmd.AddQueryOption("cs", "plakat_data_cmd/dnr").Where(q => q.plakat_data_cmd.dnr == dataNumber).ToList();
                foreach (var item in query1)
                {
                    serviceTracking.DeleteObject(item);
                }

                var query2 = serviceTracking.PlakatStops.AddQueryOption("cs", "plakat_stops/dnr").Where(q => q.plakat_stops.dnr == dataNumber).ToList();
                foreach (var item in query2)
                {
                    serviceTracking.DeleteObject(item);
                }

                var query3 = serviceTracking.PlakatDataStruct.AddQueryOption("cs", "plakat_data_struct/dnr").Where(q => q.plakat_data_struct.dnr == dataNumber).ToList();
                foreach (var item in query3)
                {
                    serviceTracking.DeleteObject(item);
                }
                // All the deletes go out in one SaveChanges.
                serviceTracking.SaveChanges();
                // The delete changelog entry passes Guid.Empty as its transaction id because this
                // method starts no transaction; it runs only after the save succeeds.
                PlakatDataChangelogTrg(query, ChangeType.Delete, Guid.Empty);

            }
            catch (InvalidOperationException)
            { }

            DetachTracking();
        }
    }
}

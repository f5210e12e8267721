/*
 * Wraps two IDatabaseConnection backends, a main and an other, behind the same interface, sending
 * each database call to both and throwing a VerifyingException when their answers differ. Reads go
 * through TryCallBoth, which calls main first and then other, and then through VerifySameResult or
 * a method-specific comparison that first sorts lists or normalizes XML. Apart from
 * GetDatabaseName, the value handed back is main's. Writes go through TryCallBothVoid, and when
 * other also ran the write, a verifying read follows so the state both backends ended up in is
 * compared. A NotImplementedException from other is traced and skips the comparison, while any
 * exception from main, or any other exception from other, reaches the caller. Mismatch checks live
 * in InnerConnections, which writes a full state report to a temp file before throwing;
 * enumerators are wrapped so their comparison runs when iteration ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Diagnostics;
using Selroto.Pilot.Database.Entities;
using Selroto.Pilot.Database.Boundary;

namespace Selroto.Pilot.Database
{
    /// <summary>
    /// Disposing this connection disposes both wrapped backends, so it owns them once constructed.
    /// </summary>
    internal sealed class VerifyingConnection : IDatabaseConnection, IDisposable
    {
        /// <summary>
        /// This field is static, so every instance shares it and each constructor call overwrites
        /// it for all of them. InnerConnections reads it and, when it is true, lets any pair of
        /// differing DateTime values pass without the five-second tolerance check.
        /// </summary>
        static bool doNotCompareTime;

        /// <summary>
        /// Shared helper holding both backends for mismatch reports. The same instance is handed to
        /// the verifying enumerators, so they can still compare results after the method that
        /// created them has returned.
        /// </summary>
        private readonly InnerConnections innerConnections;
        /// <summary>
        /// Backend whose results and out values are returned to callers. Its calls are never
        /// wrapped in a try block, so any exception it throws propagates before other is called.
        /// </summary>
        private readonly IDatabaseConnection main;
        /// <summary>
        /// Backend checked against main. Only a NotImplementedException from it is tolerated; that
        /// case is traced and turns verification off for that single call.
        /// </summary>
        private readonly IDatabaseConnection other;

        public VerifyingConnection(IDatabaseConnection main, IDatabaseConnection other, bool donotcomparetime = false)
        {
            // Timing stays off until a caller sets TimeExecution. The list is created here so that
            // later Add calls never see null.
            TimeExecution = false;
            TimedCallstack = new List<Tuple<TimedExecution, TimedExecution>>();

            this.main = main;
            this.other = other;
            doNotCompareTime = donotcomparetime;
            innerConnections = new InnerConnections(this.main, this.other);
        }

        /// <summary>
        /// When true, TryCallBoth and TryCallBothVoid append one timing pair per call, but only
        /// when other completed. Methods that call the backends directly because of out parameters
        /// never add entries.
        /// </summary>
        public bool TimeExecution { get; set; }
        /// <summary>
        /// Each tuple holds the main timing as Item1 and the other timing as Item2. ResetTiming
        /// swaps in a new list, so a reference taken earlier keeps the old entries.
        /// </summary>
        public List<Tuple<TimedExecution, TimedExecution>> TimedCallstack { get; private set; }

        /// <summary>
        /// Returns the raw main backend, so calls made on it skip both verification and timing.
        /// </summary>
        public IDatabaseConnection GetMainConnection()
        {
            return main;
        }

        /// <summary>
        /// Returns the raw other backend; calls made through it are neither compared nor timed.
        /// </summary>
        public IDatabaseConnection GetOtherConnection()
        {
            return other;
        }
        public void AddCategory(string categoryName, int channelId)
        {
            // A false return means other has no implementation for this call. The read-back is
            // then skipped, because it would only query main and prove nothing.
            if (!TryCallBothVoid(c => c.AddCategory(categoryName, channelId)))
                return;

            // Reads the list again only so both backends' sorted category lists are compared. A
            // write that left them different throws here rather than on some later unrelated read.
            GetCategoryList();
        }

        public void AddChangeLogItem(ChangeLogItem item)
        {
            // Only checks that both backends accept the item; nothing is read back afterwards, so
            // content differences in the change log are not caught at this point.
            TryCallBothVoid(c => c.AddChangeLogItem(item));
        }

        public void AddCustomChannel(string channelName)
        {
            if (!TryCallBothVoid(c => c.AddCustomChannel(channelName)))
                return;

            GetChannelList();
        }

        public void AddHostAuthentication(string uriPrefix, string username, string password)
        {
            if (!TryCallBothVoid(c => c.AddHostAuthentication(uriPrefix, username, password)))
                return;

            GetHostAuthenticationList();
        }

        public void AddSearchProvider(string uri, string name, string source, bool active)
        {
            if (!TryCallBothVoid(c => c.AddSearchProvider(uri, name, source, active)))
                return;

            GetSearchProviderList();
        }

        public void AddTLTemplateToNewConcept(int templateId, int conceptId, string scenePath, string backgroundScene, IControlSceneInfoList controlScenes, int categoryId)
        {
            // Nothing is read back after this write; the only thing checked is that both backends
            // complete it without throwing.
            TryCallBothVoid(c => c.AddTLTemplateToNewConcept(templateId, conceptId, scenePath, backgroundScene, controlScenes, categoryId));
        }

        public void AddTransitionLogicTemplateToNewConcept(int templateId, int conceptId, string scenePath, string backgroundScene, int categoryId)
        {
            TryCallBothVoid(c => c.AddTransitionLogicTemplateToNewConcept(templateId, conceptId, scenePath, backgroundScene, categoryId));
        }

        public bool CheckForStoredProcedure(string name)
        {
            // Both backends are queried and timed, but their answers are not compared here: main's
            // answer is returned even when other says otherwise.
            var result = TryCallBoth(c => c.CheckForStoredProcedure(name));
            return result.MainResult;
        }

        public bool CheckIfGeneratedTemplateTableHasGuidColumn()
        {
            // The label passed to VerifySameResult appears in the mismatch message and report
            // file; it does not have to match the method name.
            return VerifySameResult(c => c.CheckIfGeneratedTemplateTableHasGuidColumn(), "guidColumn");
        }

        public bool CheckIfTableExists(string tableName)
        {
            return VerifySameResult(c => c.CheckIfTableExists(tableName), "CheckIfTableExists");
        }

        public bool ConceptExists(string conceptName)
        {
            return VerifySameResult(c => c.ConceptExists(conceptName), "ConceptExists");
        }

        public void CopyTemplateToConcept(int templateId, int sourceConceptId, int destinationConceptId)
        {
            if (!TryCallBothVoid(c => c.CopyTemplateToConcept(templateId, sourceConceptId, destinationConceptId)))
                return;

            // Reads the template back under the destination concept, so a copy that landed
            // differently in the two backends is reported immediately.
            GetTemplate(templateId, destinationConceptId);
        }

        public int CountDataElements(int templateId, int conceptId, IDateRange dateRange, ElementFilter flags, int numberOfDays)
        {
            // Each count method compares plain integers, so for example 12 from main and 11 from
            // other throws with the label shown in the report.
            return VerifySameResult(c => c.CountDataElements(templateId, conceptId, dateRange, flags, numberOfDays), "count");
        }

        public int CountDistinctConceptsForTemplateScenes(int templateId)
        {
            return VerifySameResult(c => c.CountDistinctConceptsForTemplateScenes(templateId), "count");
        }

        public int CountTemplateControlsWithXml(int templateId)
        {
            return VerifySameResult(c => c.CountTemplateControlsWithXml(templateId), "count");
        }

        public int CountTemplatesForAllConcepts(bool generatedOnly)
        {
            return VerifySameResult(c => c.CountTemplatesForAllConcepts(generatedOnly), "count");
        }

        public int CountTemplatesForConcept(int conceptId, bool generatedOnly)
        {
            return VerifySameResult(c => c.CountTemplatesForConcept(conceptId, generatedOnly), "templateCount");
        }

        public int CreateConcept(string conceptName, string defaultMaterial, string defaultScene)
        {
            // The new concept id from each backend must be identical. When one backend uses a
            // different sequence of ids, this throws even though both creates succeeded.
            return VerifySameResult(c => c.CreateConcept(conceptName, defaultMaterial, defaultScene), "CreateConcept");
        }

        public bool DatabaseHasTags()
        {
            return VerifySameResult(c => c.DatabaseHasTags(), nameof(DatabaseHasTags));
        }

        public void DeleteCategory(int categoryId)
        {
            if (!TryCallBothVoid(c => c.DeleteCategory(categoryId)))
                return;
            // The read-back happens only after both deletes have succeeded, so a category that
            // still exists in one backend shows up as a list mismatch.
            GetCategoryList();
        }

        public void DeleteChangeLog()
        {
            if (!TryCallBothVoid(c => c.DeleteChangeLog()))
                return;
            // Fetches a change log fragment with page size 5 from both backends and compares the
            // two, so both must report the same remains after the delete.
            GetChangeLogFragment(-1, -1, 5);
        }

        public void SendMasterTemplateUpdate(int templateId)
        {
            // Sent to both backends with no read-back; the only check is that neither call throws.
            TryCallBothVoid(c => c.SendMasterTemplateUpdate(templateId));
        }
        public void DeleteConcept(int conceptId)
        {
            if (!TryCallBothVoid(c => c.DeleteConcept(conceptId)))
                return;
            GetConceptList();
        }

        public void DeleteConfigParameter(string name)
        {
            if (!TryCallBothVoid(c => c.DeleteConfigParameter(name)))
                return;
            // The single lookup and the full parameter list are both compared, so a leftover entry
            // is caught by name and also by list content.
            GetConfigParameterByName(name);
            GetConfigParameters();
        }

        public void DeleteCustomChannel(int channelId)
        {
            if (!TryCallBothVoid(c => c.DeleteCustomChannel(channelId)))
                return;
            GetChannelList();
        }

        public void DeleteDataElement(int dataNumber)
        {
            if (!TryCallBothVoid(c => c.DeleteDataElement(dataNumber)))
                return;

            // Three different read paths for the same data number are compared after the delete,
            // so each query must show the same outcome in both backends.
            GetDataElementById(dataNumber);
            LoadDataElement(dataNumber);
            LoadFormData(dataNumber);
        }

        public void DeleteDataElements(int templateId, int conceptId, DateTime savedBefore)
        {
            if (!TryCallBothVoid(c => c.DeleteDataElements(templateId, conceptId, savedBefore)))
                return;

            //Find out if data was deleted in both backends, if so it means " the correct data" was deleted since the bacckends were the same before.
            var countAfterDelete = GetAffectedByDeleteCount(templateId, conceptId, savedBefore);
            // GetAffectedByDeleteCount has already thrown if the backends disagree, so reaching
            // this line means they agree. An agreed non-zero count, say 3, is then reported as a
            // mismatch of 3 against the expected 0.
            if(countAfterDelete != 0)
                ThrowIfNotSame(countAfterDelete, 0, "countAfterDelete");
        }

        public void DeleteTemplate(int templateId)
        {
            TryCallBothVoid(c => c.DeleteTemplate(templateId));
        }

        public int DeleteGenTemplate(int templateId)
        {
            var result = TryCallBoth(c => c.DeleteGenTemplate(templateId));
            // The deleted count is compared first, and then the template list is re-read with
            // generatedOnly true so the remaining generated templates are compared.
            if (result.BothImplemented)
            {
                ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(DeleteGenTemplate));
                GetTemplateList(-1, true);
            }

            return result.MainResult;
        }

        public void DeleteHostAuthentication(int id)
        {
            if (!TryCallBothVoid(c => c.DeleteHostAuthentication(id)))
                return;

            GetHostAuthenticationList();
        }

        public void DeletePlaylist(int playlistId)
        {
            if (!TryCallBothVoid(c => c.DeletePlaylist(playlistId)))
                return;
            GetPlaylists();
        }

        public void DeleteScriptUnit(string unitName)
        {
            TryCallBothVoid(c => c.DeleteScriptUnit(unitName));
        }

        public void DeleteSearchProvider(int id)
        {
            if (!TryCallBothVoid(c => c.DeleteSearchProvider(id)))
                return;

            GetSearchProviderList();
        }

        public void DeleteTag(int id)
        {
            if (!TryCallBothVoid(c => c.DeleteTag(id)))
                return;

            GetTags();
        }

        public void DeleteTemplateFromConcept(int conceptId, int templateId)
        {
            TryCallBothVoid(c => c.DeleteTemplateFromConcept(conceptId, templateId));
        }

        public int DeleteTemplateTypes(int templateId)
        {
            // The number of removed types is treated as a result, so both backends must delete
            // exactly the same number of rows.
            return VerifySameResult(c => c.DeleteTemplateTypes(templateId), nameof(DeleteTemplateTypes));
        }

        public void DeleteUpdateScriptCommands(int templateId)
        {
            if (!TryCallBothVoid(c => c.DeleteUpdateScriptCommands(templateId)))
                return;
            GetTemplateUpdateScriptCommands(templateId);
        }

        public void DeleteVariant(int templateId, int conceptId, int variantId)
        {
            TryCallBothVoid(c => c.DeleteVariant(templateId, conceptId, variantId));
        }

        public void Dispose()
        {
            // Main is disposed before other, in the same order the backends are called everywhere
            // else.
            main.Dispose();
            other.Dispose();
        }

        public bool ElementExists(string name, int ignoreId)
        {
            return VerifySameResult(c => c.ElementExists(name, ignoreId), nameof(ElementExists));
        }

        public DataElement FindDataElement(string dataName, bool ignoreCase)
        {
            return VerifySameResult(c => c.FindDataElement(dataName, ignoreCase), nameof(FindDataElement));
        }

        public DataElement FindDataElementForExternalId(string dataName, int externalId, bool ignoreCase)
        {
            return VerifySameResult(c => c.FindDataElementForExternalId(dataName, externalId, ignoreCase), nameof(FindDataElementForExternalId));
        }

        public AdditionalElementInfo GetAdditionalElementInfo(int dataNumber)
        {
            return VerifySameResult(c => c.GetAdditionalElementInfo(dataNumber), "addtionalNames");
        }

        public int GetAffectedByDeleteCount(int templateId, int conceptId, DateTime savedBefore)
        {
            return VerifySameResult(c => c.GetAffectedByDeleteCount(templateId, conceptId, savedBefore), "affectedCount");
        }

        public IStringList GetAllScenesUsedByTLTemplate(int templateId)
        {
            var result = TryCallBoth(c => c.GetAllScenesUsedByTLTemplate(templateId));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetAllScenesUsedByTLTemplate));
            return result.MainResult;
        }

        public string GetBackgroundSceneName(int templateId, int conceptId, int variantId)
        {
            return VerifySameResult(c => c.GetBackgroundSceneName(templateId, conceptId, variantId), "scenePathAndName");
        }

        public ICategoryList GetCategoryList()
        {
            var result = TryCallBoth(c => c.GetCategoryList());
            // Sorting before the comparison makes ordering differences harmless; the caller still
            // receives main's list as it was returned.
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), "categoryList");
            return result.MainResult;
        }

        public ChangeLogFragment GetChangeLogFragment(long startId, long lastKnownId, int pageSize)
        {
            var result = TryCallBoth(c => c.GetChangeLogFragment(startId, lastKnownId, pageSize));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(GetChangeLogFragment));

            return result.MainResult;
        }

        public IOutputChannelList GetChannelList()
        {
            var result = TryCallBoth(c => c.GetChannelList());
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetChannelList));
            return result.MainResult;
        }

        public string GetChannelName(int templateId, int conceptId, int variantId)
        {
            var result = TryCallBoth(c => c.GetChannelName(templateId, conceptId, variantId));

            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(GetChannelName));
            return result.MainResult;
        }

        public Concept GetConcept(int conceptId)
        {
            return VerifySameResult(c => c.GetConcept(conceptId), nameof(GetConcept));
        }

        public bool GetConceptAndVariantId(int templateId, string conceptName, string variantName, out long conceptId, out long variantId)
        {
            // Out parameters cannot be used inside a lambda, so this repeats the TryCallBoth
            // pattern inline. The call is neither timed nor added to TimedCallstack.
            var mconcept = -1L;
            var mvariant = -1L;
            var moreCheck = false;
            // Main is called outside the try block, so its exceptions reach the caller before
            // other is tried.
            var mresult = main.GetConceptAndVariantId(templateId, conceptName, variantName, out mconcept, out mvariant);
            var oresult = false;
            var oconcept = -1L;
            var ovariant = -1L;
            try
            {
                oresult = other.GetConceptAndVariantId(templateId, conceptName, variantName, out oconcept, out ovariant);
                moreCheck = true;
            }
            catch (NotImplementedException nie)
            {
                WarnIncompleteBackend(nie);
            }
            if (moreCheck)
            {
                // Result, concept id and variant id are checked separately so the report names
                // which of the three differs.
                ThrowIfNotSame(mresult, oresult, nameof(GetConceptAndVariantId) + " - result");
                ThrowIfNotSame(mconcept, oconcept, nameof(GetConceptAndVariantId) + " - conceptId");
                ThrowIfNotSame(mvariant, ovariant, nameof(GetConceptAndVariantId) + " - variantId");
            }

            // The out values always come from main, even when other was not implemented.
            conceptId = mconcept;
            variantId = mvariant;

            return mresult;
        }

        public OptionalString GetConceptForElement(int dataNumber)
        {
            return VerifySameResult(c => c.GetConceptForElement(dataNumber), "conceptName");
        }

        public IIdentifiedTextList GetConceptList()
        {
            var result = TryCallBoth(c => c.GetConceptList());
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.SortByNameAndId(), result.OtherResult.SortByNameAndId(), "conceptList");
            return result.MainResult;
        }

        public IConceptList GetConcepts(bool includeScenesAndImagesConcept, bool onlyUsed)
        {
            var result = TryCallBoth(c => c.GetConcepts(includeScenesAndImagesConcept, onlyUsed));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), "concepts");
            return result.MainResult;
        }

        public IIdentifiedTextList GetConceptsForTemplate(int templateId, bool onlyGetUsed)
        {
            var result = TryCallBoth(c => c.GetConceptsForTemplate(templateId, onlyGetUsed));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), "concepts");
            return result.MainResult;
        }

        public OptionalString GetConfigParameterByName(string name)
        {
            return VerifySameResult(c => c.GetConfigParameterByName(name), "configParameter");
        }

        public IStringPairList GetConfigParameters()
        {
            var result = TryCallBoth(c => c.GetConfigParameters());
            if (result.BothImplemented)
            {
                // Converted to dictionaries so that parameter order does not matter in the
                // comparison; only names and values must agree.
                var first = result.MainResult.ToDictionary();
                var second = result.OtherResult.ToDictionary();
                ThrowIfNotSame(first, second, "configParameters");
            }
            return result.MainResult;
        }

        public OptionalString GetContentXml(int dataNumber)
        {
            return VerifySameResult(c => c.GetContentXml(dataNumber), "contentXml");
        }

        public DataElement GetContinueCount(int dataNumber)
        {
            return VerifySameResult(c => c.GetContinueCount(dataNumber), "continueCount");
        }

        public DataElement GetDataElement(int instanceId)
        {
            var result = TryCallBoth(c => c.GetDataElement(instanceId));
            // Compared without sorting, so the full DataElement state from both backends must
            // match, including timestamps, which get the five-second tolerance.
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(GetDataElement));
            return result.MainResult;
        }

        public DataElement GetDataElementById(int dataNumber)
        {
            return VerifySameResult(c => c.GetDataElementById(dataNumber), "dataElement");
        }

        public string GetDataElementXml(int elementId)
        {
            var result = TryCallBoth(c => c.GetDataElementXml(elementId));
            if (result.BothImplemented)
            {
                // Only main's XML goes through this step: it is loaded into an XmlDocument with no
                // resolver and rewritten with newlines written as character entities before being
                // parsed. Other's XML is parsed directly.
                var myXmlWriterSettings = new XmlWriterSettings();
                myXmlWriterSettings.NewLineHandling = NewLineHandling.Entitize;
                var docMe = new XmlDocument();
                docMe.XmlResolver = null;
                docMe.LoadXml(result.MainResult);

                var bufferMe = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(bufferMe, myXmlWriterSettings))
                {
                    docMe.WriteContentTo(writer);
                }
                
                var mResult = XDocument.Parse(bufferMe.ToString());
                var oResult = XDocument.Parse(result.OtherResult);

                //Remove thumbnail values from xml
                var ximage = ((IEnumerable)mResult.XPathEvaluate("//entry[@name='image']")).Cast<XElement>().FirstOrDefault();
                if (ximage != null)
                    ximage.Remove();
                ximage = ((IEnumerable)oResult.XPathEvaluate("//entry[@name='image']")).Cast<XElement>().FirstOrDefault();
                if (ximage != null)
                    ximage.Remove();
                //Remove dll_template values from Xml
                var dllTemplateValue = ((IEnumerable) mResult.XPathEvaluate("//entry[@name='dll_template']")).Cast<XElement>()
                    .FirstOrDefault();
                if (dllTemplateValue != null)
                    dllTemplateValue.Remove();
                dllTemplateValue = ((IEnumerable)oResult.XPathEvaluate("//entry[@name='dll_template']")).Cast<XElement>()
                    .FirstOrDefault();
                if (dllTemplateValue != null)
                    dllTemplateValue.Remove();

                //sort in order of variant and concept if these are in different orders in the other db, otherwise they wont be
                //recognized as equal
                var isConceptInFrontOfVariant = true;
                var defaultAlts = ((IEnumerable)mResult.XPathEvaluate("//entry[@name='default_alternatives']")).Cast<XElement>()
                    .FirstOrDefault();
                // Example: if main lists variant then concept under default_alternatives and other
                // lists concept then variant, other's second child is moved to the front so both
                // start with variant before the deep comparison.
                if (defaultAlts != null)
                {
                    var firstChild = (XElement)defaultAlts.FirstNode;
                    if (firstChild.Attribute("name").Value == "variant")
                        isConceptInFrontOfVariant = false;

                    defaultAlts = ((IEnumerable)oResult.XPathEvaluate("//entry[@name='default_alternatives']")).Cast<XElement>()
                        .FirstOrDefault();
                    firstChild = (XElement)defaultAlts.FirstNode;
                    if ((firstChild.Attribute("name").Value == "concept" && !isConceptInFrontOfVariant) ||
                        (firstChild.Attribute("name").Value == "variant" && isConceptInFrontOfVariant))
                    {
                        firstChild = (XElement)firstChild.NextNode;
                        firstChild.Remove();
                        defaultAlts.AddFirst(firstChild);
                    }
                }


                // The normalized documents decide equality; when they differ, the raw strings are
                // passed on so the report shows what each backend actually returned.
                if (!mResult.DeepEqualsWithNormalization(oResult))
                    ThrowIfNotSame(result.MainResult, result.OtherResult, "GetDataElementXml");
            }
            return result.MainResult;
        }

        public IDataElementEnumerator GetDataElements(int templateId, int conceptId, IDateRange dateRange, ElementFilter flags, int numberOfDays)
        {
            var result = TryCallBoth(c => c.GetDataElements(templateId, conceptId, dateRange, flags, numberOfDays));
            if (result.BothImplemented)
            {
                // Nothing is compared yet. The wrapper collects both sequences as the caller
                // iterates and compares them, ordered by DataNumber, when MoveNext returns false.
                return new VerifyingDataElementEnumerator(innerConnections, result.MainResult, result.OtherResult, "dataElements")
                {
                    SortMethod = elements => elements.OrderBy(el => el.DataNumber)
                };
            }

            // When other is not implemented, main's enumerator is returned unwrapped, so iteration
            // is not verified at all.
            return result.MainResult;
        }

        public IDataElementList GetDataElementsPaged(int conceptId, int templateId,
            DateTime fromDate, DateTime toDate, int pageNumber, int pageSize, out bool hasMorePages)
        {
            bool mhasMorePages = false, ohasMorePages = false;
            // Inline version of TryCallBoth because of the out parameter; this call is not timed
            // either.
            var mresult = main.GetDataElementsPaged(conceptId, templateId, fromDate, toDate, pageNumber, pageSize, out mhasMorePages);
            IDataElementList oresult = null;
            bool moreCheck = false;
            try
            {
                oresult = other.GetDataElementsPaged(conceptId, templateId, fromDate, toDate, pageNumber, pageSize,out ohasMorePages);
                moreCheck = true;
            }
            catch (NotImplementedException nie)
            {
                WarnIncompleteBackend(nie);
            }
            if(moreCheck)
            {
                ThrowIfNotSame(mresult, oresult, nameof(GetDataElementsPaged));
                // The pages and the has-more flag are checked separately, so the report makes
                // clear whether the page contents or the paging result differ.
                ThrowIfNotSame(mhasMorePages, ohasMorePages, nameof(GetDataElementsPaged) + " - morePages");
            }
            hasMorePages = mhasMorePages;
            return mresult;
        }

        public IDataElementList GetDataElementsUsingScriptUnit(string unitName)
        {
            var result = TryCallBoth(c => c.GetDataElementsUsingScriptUnit(unitName));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetDataElementsUsingScriptUnit));
            return result.MainResult;
        }

        public IDataElementList GetDataList(int templateId, int conceptId, IDateRange dateRange, ElementFilter flags, int numberOfDays)
        {
            //Only sort if OrderByDate isn't specified since in (some) backends you can't combine
            //order by date with distinct, and some always use distinct.
            var result = TryCallBoth(c => c.GetDataList(templateId, conceptId, dateRange, flags, numberOfDays));
            if (result.BothImplemented)
            {
                // With date ordering the lists are compared in the order returned, but only by
                // saved timestamp; otherwise whole elements are compared after sorting.
                if (flags.HasFlag(ElementFilter.OrderByDate))
                    ThrowIfNotSame(GetTimestamps(result.MainResult), GetTimestamps(result.OtherResult), "templatesTimestamps");
                else
                    ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), "templates");
            }

            return result.MainResult;
        }

        public string GetDatabaseEncoding()
        {
            var result = TryCallBoth(c => c.GetDatabaseEncoding());
            if (result.BothImplemented)
            {
                // Encodings count as equal when either string contains the other; for example
                // "UTF8" and "en_US.UTF8" pass, while "UTF8" and "LATIN1" throw.
                if (result.MainResult != result.OtherResult && !result.MainResult.Contains(result.OtherResult) && !result.OtherResult.Contains(result.MainResult))
                    ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(GetDatabaseEncoding));
            }

            return result.MainResult;
        }

        public string GetDatabaseName()
        {
            var result = TryCallBoth(c => c.GetDatabaseName());
            // Nothing is compared here: the result names both backends, for example "alpha and
            // beta", so callers see that two databases are in use.
            if (result.BothImplemented)
                return result.MainResult + " and " + result.OtherResult;
            else
                return result.MainResult;
        }

        public OptionalString GetDefaultBackground(int templateId, int conceptId)
        {
            return VerifySameResult(c => c.GetDefaultBackground(templateId, conceptId), "background");
        }

        public int GetDefaultConceptIdForTLTemplate(int templateId)
        {
            return VerifySameResult(c => c.GetDefaultConceptIdForTLTemplate(templateId), nameof(GetDefaultConceptIdForTLTemplate));
        }

        public int GetDescriptionColumnLength()
        {
            return VerifySameResult(c => c.GetDescriptionColumnLength(), "length");
        }

        public IVariantInfoList GetExternalIds()
        {
            var result = TryCallBoth(c => c.GetExternalIds());
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(GetExternalIds));
            return result.MainResult;
        }

        public IBlob GetFirstPlakatVariantThumbnail(int templateId)
        {
            return VerifySameResult(c => c.GetFirstPlakatVariantThumbnail(templateId), nameof(GetFirstPlakatVariantThumbnail));
        }

        public GeneratedTemplate GetGenTemplateInfo(int templateId)
        {
            return VerifySameResult(c => c.GetGenTemplateInfo(templateId), "genTemplate");
        }

        public GeneratedTemplate GetGeneratedTemplate(int templateId)
        {
            return VerifySameResult(c => c.GetGeneratedTemplate(templateId), nameof(GetGeneratedTemplate));
        }

        public IGeneratedTemplateList GetGeneratedTemplates(int conceptId, bool fetchImages)
        {
            var result = TryCallBoth(c => c.GetGeneratedTemplates(conceptId, fetchImages));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), "generatedTemplates");
            return result.MainResult;
        }

        public IConceptList GetGlobalConceptForTemplate(int templateId)
        {
            var result = TryCallBoth(c => c.GetGlobalConceptForTemplate(templateId));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetGlobalConceptForTemplate));
            return result.MainResult;
        }

        public IHostAuthenticationList GetHostAuthenticationList()
        {
            var result = TryCallBoth(c => c.GetHostAuthenticationList());
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetHostAuthenticationList));
            return result.MainResult;
        }

        public int GetLastSavedInstanceIdForTemplate(int templateId)
        {
            return VerifySameResult(c => c.GetLastSavedInstanceIdForTemplate(templateId), nameof(GetLastSavedInstanceIdForTemplate));
        }

        public string GetMSETemplateByExtId(int externalId)
        {
            var result = TryCallBoth(c => c.GetMSETemplateByExtId(externalId));
            if (result.BothImplemented)
            {
                // A null from main is compared directly with other's result, and the method
                // returns null without parsing any XML.
                if (result.MainResult == null)
                {
                    ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(GetMSETemplateByExtId));
                    return null;
                }

                // Both strings are parsed and compared structurally, so formatting differences
                // alone do not count as a mismatch.
                var mresult = XDocument.Parse(result.MainResult);
                var oresult = XDocument.Parse(result.OtherResult);

                if (!mresult.DeepEqualsWithNormalization(oresult))
                    ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(GetMSETemplateByExtId));
            }

            return result.MainResult;
        }

        public string GetMasterTemplate(int templateId)
        {
            var result = TryCallBoth(c => c.GetMasterTemplate(templateId));
            if (result.BothImplemented)
            {
                // Both documents are normalized and then have their first layers entry sorted
                // before the deep comparison, so only order differences in that entry are ignored.
                var mresult = XDocument.Parse(result.MainResult).Normalize();
                var oresult = XDocument.Parse(result.OtherResult).Normalize();
                NormalizeMasterTemplate(mresult);
                NormalizeMasterTemplate(oresult);
                if (!mresult.DeepEqualsWithNormalization(oresult))
                    ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(GetMasterTemplate));
            }
            return result.MainResult;
        }

        public string GetMaterial(int templateId, int conceptId, int variantId)
        {
            return VerifySameResult(c => c.GetMaterial(templateId, conceptId, variantId), "material");
        }

        public string GetMaterialPath(int conceptId)
        {
            return VerifySameResult(c => c.GetMaterialPath(conceptId), "materialPath");
        }

        public ITemplateInfoList GetNewTemplates(int conceptId)
        {
            var result = TryCallBoth(c => c.GetNewTemplates(conceptId));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetNewTemplates));
            return result.MainResult;
        }

        public IPlaylistList GetPlaylists()
        {
            var result = TryCallBoth(c => c.GetPlaylists());
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), "playlists");
            return result.MainResult;
        }

        public IHostAuthenticationList GetPreAuthenticatedHosts()
        {
            var result = TryCallBoth(c => c.GetPreAuthenticatedHosts());
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(GetPreAuthenticatedHosts));
            return result.MainResult;
        }

        public string GetSceneInfo(int controlSceneId)
        {
            var result = TryCallBoth(c => c.GetSceneInfo(controlSceneId));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(GetSceneInfo));
            return result.MainResult;
        }

        public IConceptVariantSceneInfoList GetSceneInfosForTemplate(int templateId)
        {
            var result = TryCallBoth(c => c.GetSceneInfosForTemplate(templateId));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetSceneInfosForTemplate));
            return result.MainResult;
        }

        public StringPair GetSceneLoadedSceneName(int templateId, int conceptId, int variantId)
        {
            return VerifySameResult(c => c.GetSceneLoadedSceneName(templateId, conceptId, variantId), "scenePathAndName");
        }

        public IControlSceneInfoList GetScenesForTLTemplateConcept(int conceptId, int templateId, out int variantId)
        {
            var result = main.GetScenesForTLTemplateConcept(conceptId, templateId, out variantId);
            int ovariantId = 0;
            IControlSceneInfoList oresult = null;
            bool moreVerify = false;
            try
            {
                oresult = other.GetScenesForTLTemplateConcept(conceptId, templateId, out ovariantId);
                moreVerify = true;
            }
            catch (NotImplementedException nie)
            {
                WarnIncompleteBackend(nie);
            }
            if (moreVerify)
            {
                ThrowIfNotSame(result.Sort(), oresult.Sort(), nameof(GetScenesForTLTemplateConcept));
                ThrowIfNotSame(variantId, ovariantId, nameof(GetScenesForTLTemplateConcept) + " - variantId");
            }
            return result;
        }

        public IScriptUnitList GetScriptUnits()
        {
            var result = TryCallBoth(c => c.GetScriptUnits());
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetScriptUnits));
            return result.MainResult;
        }

        public IScriptUnitList GetScripts(string unitName)
        {
            var result = TryCallBoth(c => c.GetScripts(unitName));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetScripts));
            return result.MainResult;
        }

        public IStringPairList GetSearchProviderList()
        {
            var result = TryCallBoth(c => c.GetSearchProviderList());
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetSearchProviderList));
            return result.MainResult;
        }

        public ISearchProviderList GetSearchProviders()
        {
            var result = TryCallBoth(c => c.GetSearchProviders());
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetSearchProviders));
            return result.MainResult;
        }

        public IStringPairList GetSectionsAndSKeysForGroupsAndProgram(IStringList userGroups, string accessProgram)
        {
            var result = TryCallBoth(c => c.GetSectionsAndSKeysForGroupsAndProgram(userGroups, accessProgram));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetSectionsAndSKeysForGroupsAndProgram));
            return result.MainResult;
        }

        public string GetServerEncoding()
        {
            var result = TryCallBoth(c => c.GetServerEncoding());
            if (result.BothImplemented)
            {
                // Only UTF8 support is compared: a mismatch is reported when exactly one of the
                // two encoding names contains "UTF8".
                if (result.MainResult.Contains("UTF8") != result.OtherResult.Contains("UTF8"))
                    ThrowIfNotSame(result.MainResult, result.OtherResult, "ServerEncoding");
            }

            return result.MainResult;
        }

        public ITableInfoList GetTableInfoList()
        {
            var result = TryCallBoth(c => c.GetTableInfoList());
            if (result.BothImplemented)
            {
                var mlist = result.MainResult;
                var olist = result.OtherResult;

                // Walks other's tables and, for each, compares every main table with the same
                // name. A table present only in main raises nothing here.
                for (var i = 0; i < olist.Count; i++)
                {
                    var otable = olist[i];
                    var found = false;
                    for (var m = 0; m < mlist.Count; m++)
                    {
                        var mtable = mlist[m];
                        if (otable.Name == mtable.Name)
                        {
                            found = true;
                            ThrowIfNotSame(mtable, otable, nameof(GetTableInfoList));
                        }
                    }

                    // Thrown directly, so no mismatch report file is written for a missing table.
                    if (!found)
                        throw new VerifyingException("Database backend mismatch. Table found in" +
                                                     " other that is not in main: " + otable.Name);
                }
            }

            return result.MainResult;
        }

        public Tag GetTag(string tagId)
        {
            var result = TryCallBoth(c => c.GetTag(tagId));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(GetTag));
            return result.MainResult;
        }

        public IdentifiedText GetTagForTemplate(int templateId)
        {
            return VerifySameResult(c => c.GetTagForTemplate(templateId), nameof(GetTagForTemplate));
        }

        public IIdentifiedTextList GetTagList()
        {
            var result = TryCallBoth(c => c.GetTagList());
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetTagList));
            return result.MainResult;
        }

        public ITagList GetTags()
        {
            var result = TryCallBoth(c => c.GetTags());
            // Compared without sorting, so the tag order must also agree.
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(GetTags));
            return result.MainResult;
        }

        public TemplateConceptInfo GetTemplate(int templateId, int conceptId)
        {
            return VerifySameResult(c => c.GetTemplate(templateId, conceptId), nameof(GetTemplate));
        }

        public string GetTemplateControlLoadMethod(int templateId)
        {
            return VerifySameResult(c => c.GetTemplateControlLoadMethod(templateId), "loadMethod");
        }

        public IControlSceneInfoList GetTemplateControlScenes(int templateId, int conceptId)
        {
            // Converted to arrays without sorting, so the scenes must come back in the same order
            // from both backends.
            return VerifySameLists(c => c.GetTemplateControlScenes(templateId, conceptId), nameof(GetTemplateControlScenes));
        }

        public OptionalString GetTemplateControlXml(int templateId)
        {
            return VerifySameResult(c => c.GetTemplateControlXml(templateId), "controlXml");
        }

        public TemplateControls GetTemplateControls(int templateId)
        {
            return VerifySameResult(c => c.GetTemplateControls(templateId), "controls");
        }

        public ITemplateLayerList GetTemplateLayers(int templateId)
        {
            var result = TryCallBoth(c => c.GetTemplateLayers(templateId));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetTemplateLayers));
            return result.MainResult;
        }

        public ITemplateInfoList GetTemplateList(int conceptId, bool generatedOnly)
        {
            var result = TryCallBoth(c => c.GetTemplateList(conceptId, generatedOnly));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), "templates");

            return result.MainResult;
        }

        public string GetTemplateNameById(int templateId)
        {
            return VerifySameResult(c => c.GetTemplateNameById(templateId), nameof(GetTemplateNameById));
        }

        public IIdentifiedTextList GetTemplatePage(int templateId)
        {
            var result = TryCallBoth(c => c.GetTemplatePage(templateId));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), "templatePage");
            return result.MainResult;
        }

        public IBlob GetTemplateThumb(int templateId)
        {
            return VerifySameResult(c => c.GetTemplateThumb(templateId), "templateThumbnail");
        }

        public IBlob GetTemplateThumbConcept(int templateId, int conceptId)
        {
            return VerifySameResult(c => c.GetTemplateThumbConcept(templateId, conceptId), "templateThumbnail");
        }

        public ITemplateInfoList GetTemplateTypes()
        {
            var result = TryCallBoth(c => c.GetTemplateTypes());
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetTemplateTypes));

            return result.MainResult;
        }

        public IUpdateActionList GetTemplateUpdateScriptCommands(int templateId)
        {
            var result = TryCallBoth(c => c.GetTemplateUpdateScriptCommands(templateId));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetTemplateUpdateScriptCommands));
            return result.MainResult;
        }

        public UpdateInfo GetTemplateUpdateScriptInfo(int templateId)
        {
            return VerifySameResult(c => c.GetTemplateUpdateScriptInfo(templateId), "updateScript");
        }

        public TemplateInfo GetTemplateWithXmlTags(int templateId)
        {
            var result = TryCallBoth(c => c.GetTemplateWithXmlTags(templateId));
            if(result.BothImplemented)
            {
                // Copies with TagsXml blanked so the remaining fields can be compared as objects;
                // the tags XML is compared separately as parsed documents.
                var copyMain = new TemplateInfo {
                    HasUpdateScript = result.MainResult.HasUpdateScript, 
                    Identity = result.MainResult.Identity, 
                    IsObjectBased = result.MainResult.IsObjectBased, 
                    LastModified = result.MainResult.LastModified, 
                    Tag = result.MainResult.Tag, 
                    TagsXml = string.Empty, 
                    Thumbnail = result.MainResult.Thumbnail, 
                    Used = result.MainResult.Used
                };
                var copyOther = new TemplateInfo
                {
                    HasUpdateScript = result.OtherResult.HasUpdateScript,
                    Identity = result.OtherResult.Identity,
                    IsObjectBased = result.OtherResult.IsObjectBased,
                    LastModified = result.OtherResult.LastModified,
                    Tag = result.OtherResult.Tag,
                    TagsXml = string.Empty,
                    Thumbnail = result.OtherResult.Thumbnail,
                    Used = result.OtherResult.Used
                };

                // The XML comparison runs only when at least one backend returned tags XML; when
                // both strings are empty, only the copies are compared.
                if (!string.IsNullOrEmpty(result.MainResult.TagsXml) || !string.IsNullOrEmpty(result.OtherResult.TagsXml))
                {
                    var xmlMain = XDocument.Parse(result.MainResult.TagsXml).Normalize();
                    var xmlOther = XDocument.Parse(result.OtherResult.TagsXml).Normalize();
                    if (!xmlMain.DeepEqualsWithNormalization(xmlOther))
                        ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(GetTemplateWithXmlTags));
                }
                // The blanked copies are compared last, so a tags XML mismatch is reported before
                // any field mismatch.
                ThrowIfNotSame(copyMain, copyOther, nameof(GetTemplateWithXmlTags));
            }
            return result.MainResult;
        }

        public ITemplateInfoList GetTemplates(int conceptId)
        {
            var result = TryCallBoth(c => c.GetTemplates(conceptId));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetTemplates));
            return result.MainResult;
        }

        public ITemplateInfoEnumerator GetTemplatesAndTagsForAllConcepts(bool generatedOnly)
        {
            var result = TryCallBoth(c => c.GetTemplatesAndTagsForAllConcepts(generatedOnly));
            if (result.BothImplemented)
            {
                // The enumerators are compared lazily, ordered by template identifier, once the
                // caller has iterated to the end.
                return new VerifyingTemplateInfoEnumerator(innerConnections, result.MainResult, result.OtherResult,
                    "templatesForAllConcepts")
                {
                    SortMethod = infos => infos.OrderBy(el => el.Identity.Identifier)
                };
            }

            return result.MainResult;
        }

        public ITemplateInfoEnumerator GetTemplatesAndTagsForConcept(int conceptId, bool generatedOnly)
        {
            var result = TryCallBoth(c => c.GetTemplatesAndTagsForConcept(conceptId, generatedOnly));
            if (result.BothImplemented)
            {
                return new VerifyingTemplateInfoEnumerator(innerConnections, result.MainResult, result.OtherResult,
                    "templatesForConcept")
                {
                    SortMethod = infos => infos.OrderBy(el => el.Identity.Identifier)
                };
            }

            return result.MainResult;
        }

        public ITemplateInfoList GetTemplatesUsingScriptUnit(string unitName)
        {
            var result = TryCallBoth(c => c.GetTemplatesUsingScriptUnit(unitName));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetTemplatesUsingScriptUnit));
            return result.MainResult;
        }

        public ITemplateInfoList GetTemplatesWithXmlTags(int conceptId)
        {
            var result = TryCallBoth(c => c.GetTemplatesWithXmlTags(conceptId));
            if (result.BothImplemented)
            {
                // The copy lists start empty, so when the counts differ the final copy comparison
                // has nothing in it to compare.
                var mainCopyList = ListTypes.Create<ITemplateInfoList>();
                var otherCopyList = ListTypes.Create<ITemplateInfoList>();
                // Per-item comparison only happens when the counts match. Otherwise the sorted
                // lists are compared directly, which reports the mismatch.
                if (result.MainResult.Count == result.OtherResult.Count)
                {
                    // Both lists are sorted so the item at index i in one corresponds to the same
                    // template in the other before the per-item checks run.
                    var mainList = result.MainResult.Sort();
                    var otherList = result.OtherResult.Sort();
                    
                    //Remove tagsXml until it is normalized
                    for (int i = 0; i < result.MainResult.Count; i++)
                    {
                        mainCopyList.Add(new TemplateInfo {
                            HasUpdateScript = mainList[i].HasUpdateScript, 
                            Identity = mainList[i].Identity, 
                            IsObjectBased = mainList[i].IsObjectBased, 
                            LastModified = mainList[i].LastModified, 
                            Tag = mainList[i].Tag, 
                            TagsXml = string.Empty, 
                            Thumbnail = mainList[i].Thumbnail, 
                            Used = mainList[i].Used
                        });
                        otherCopyList.Add(new TemplateInfo
                        {
                            HasUpdateScript = otherList[i].HasUpdateScript,
                            Identity = otherList[i].Identity,
                            IsObjectBased = otherList[i].IsObjectBased,
                            LastModified = otherList[i].LastModified,
                            Tag = otherList[i].Tag,
                            TagsXml = string.Empty,
                            Thumbnail = otherList[i].Thumbnail,
                            Used = otherList[i].Used
                        });

                        // Tags XML is compared as normalized documents. On a difference the whole
                        // sorted lists are passed on, so the report shows the full state.
                        if (!string.IsNullOrEmpty(mainList[i].TagsXml) || !string.IsNullOrEmpty(otherList[i].TagsXml))
                        {
                            var m1 = XDocument.Parse(mainList[i].TagsXml).Normalize();
                            var m2 = XDocument.Parse(otherList[i].TagsXml).Normalize();
                            if (!m1.DeepEqualsWithNormalization(m2))
                                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetTemplatesWithXmlTags));
                        }
                    }
                }
                else
                {
                    ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetTemplatesWithXmlTags));
                }

                // The copies with blanked tags XML are compared as whole lists, covering every
                // field except the tags.
                ThrowIfNotSame(mainCopyList, otherCopyList, nameof(GetTemplatesWithXmlTags));
            }

            return result.MainResult;
        }

        public int GetUniqueVariantIndex()
        {
            return VerifySameResult(c => c.GetUniqueVariantIndex(), nameof(GetUniqueVariantIndex));
        }

        public VariantInfo GetVariantDetails(int templateId, int conceptId, int variantId)
        {
            return VerifySameResult(c => c.GetVariantDetails(templateId, conceptId, variantId), nameof(GetVariantDetails));
        }

        public IVariantInfoList GetVariantDetailsForTemplate(int templateId, int conceptId)
        {
            var result = TryCallBoth(c => c.GetVariantDetailsForTemplate(templateId, conceptId));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetVariantDetailsForTemplate));
            return result.MainResult;
        }

        public VariantInfo GetVariantDetailsFromExternalId(int externalId)
        {
            return VerifySameResult(c => c.GetVariantDetailsFromExternalId(externalId), nameof(GetVariantDetailsFromExternalId));
        }

        public IVariantInfoList GetVariantsForTemplateInConcept(int templateId, int conceptId, bool onlyUsed)
        {
            var result = TryCallBoth(c => c.GetVariantsForTemplateInConcept(templateId, conceptId, onlyUsed));
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), "variants");

            return result.MainResult;
        }

        public IVariantInfoList GetVariantsWithExternalId()
        {
            // Compared in returned order, without sorting.
            return VerifySameLists(c => c.GetVariantsWithExternalId(), nameof(GetVariantsWithExternalId));
        }

        public IConfigParameterList GetVcpParameters()
        {
            var result = TryCallBoth(c => c.GetVcpParameters());
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult.Sort(), result.OtherResult.Sort(), nameof(GetVcpParameters));
            return result.MainResult;
        }

        public string GetVizCommands(int dataNumber)
        {
            return VerifySameResult(c => c.GetVizCommands(dataNumber), nameof(GetVizCommands));
        }

        public StringPair GetVizPathVariant(int templateId, int conceptId, int variantId)
        {
            return VerifySameResult(c => c.GetVizPathVariant(templateId, conceptId, variantId), "scenePathAndSubPath");
        }

        public bool HasAssetSearchConfigFromSource(string source)
        {
            var result = TryCallBoth(c => c.HasAssetSearchConfigFromSource(source));
            if (result.BothImplemented)
            {
                // The explicit inequality check means ThrowIfNotSame runs only when the two
                // booleans actually differ.
                if (result.MainResult != result.OtherResult)
                    ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(HasAssetSearchConfigFromSource));
            }

            return result.MainResult;
        }

        public void InsertScript(string unitName, IBlob content, IBlob hash)
        {
            if (!TryCallBothVoid(c => c.InsertScript(unitName, content, hash)))
                return;
            // Reads the unit's scripts back so the stored content in both backends is compared
            // after the insert.
            GetScripts(unitName);
        }

        public void InsertTemplateControlScene(int templateId, int controlSceneId)
        {
            TryCallBothVoid(c => c.InsertTemplateControlScene(templateId, controlSceneId));
        }

        public void InsertTemplateUpdateScriptCommand(int templateId, string commandName, int timeout)
        {
            TryCallBothVoid(c => c.InsertTemplateUpdateScriptCommand(templateId, commandName, timeout));
        }

        public void InsertVariantControlScene(int templateId, int controlSceneId, int conceptId, int variantId)
        {
            TryCallBothVoid(c => c.InsertVariantControlScene(templateId, controlSceneId, conceptId, variantId));
        }

        public bool IsTemplateInConcept(int templateId, int conceptId)
        {
            return VerifySameResult(c => c.IsTemplateInConcept(templateId, conceptId), "IsTemplateInConcept");
        }

        public DataElement LoadDataElement(int dataNumber)
        {
            return VerifySameResult(c => c.LoadDataElement(dataNumber), "dataElement");
        }

        public IBlob LoadFormData(int dataNumber)
        {
            return VerifySameResult(c => c.LoadFormData(dataNumber), "formData");
        }

        public Playlist LoadPlaylist(int playlistId)
        {
            return VerifySameResult(c => c.LoadPlaylist(playlistId), "playlist");
        }

        public GeneratedTemplate LoadTemplateDesign(int templateId)
        {
            return VerifySameResult(c => c.LoadTemplateDesign(templateId), "loadTemplateDesign");
        }

        public void OverwriteElement(DataElement element)
        {
            if (!TryCallBothVoid(c => c.OverwriteElement(element)))
                return;

            // The same three read paths used after a delete are compared after an overwrite, so
            // each view of the element must match in both backends.
            GetDataElementById(element.DataNumber);
            LoadDataElement(element.DataNumber);
            LoadFormData(element.DataNumber);
        }

        public void OverwritePlaylist(int playlistId, string description, string content)
        {
            if (!TryCallBothVoid(c => c.OverwritePlaylist(playlistId, description, content)))
                return;
            LoadPlaylist(playlistId);
        }

        public void RenameTag(int tagId, string name)
        {
            if (!TryCallBothVoid(c => c.RenameTag(tagId, name)))
                return;
            GetTags();
        }

        public void RenameTemplate(int templateId, string newTemplateName)
        {
            if (!TryCallBothVoid(c => c.RenameTemplate(templateId, newTemplateName)))
                return;
            // The template list is re-read across concepts with generatedOnly false so the new
            // name is compared in both backends.
            GetTemplateList(-1, false);
        }

        public void ResetTiming()
        {
            // Replaces the list instead of clearing it, so timings collected so far stay available
            // to whoever still holds the old list.
            TimedCallstack = new List<Tuple<TimedExecution, TimedExecution>>();
        }

        public int SaveConcept(string conceptName, int used, int conceptId, string material, string defaultScene)
        {
            return VerifySameResult(c => c.SaveConcept(conceptName, used, conceptId, material, defaultScene), nameof(SaveConcept));
        }

        public void SaveEditedVariant(VariantInfo variantInfo)
        {
            if (!TryCallBothVoid(c => c.SaveEditedVariant(variantInfo)))
                return;
            GetVariantDetails(variantInfo.TemplateId, variantInfo.ConceptId, variantInfo.Identity.Identifier);
        }

        public int SaveElement(DataElement element)
        {
            var result = TryCallBoth(c => c.SaveElement(element));
            if (result.BothImplemented)
            {
                // The returned data numbers must be identical, so both backends must assign the
                // same id to a new element.
                ThrowIfNotSame(result.MainResult, result.OtherResult, "dataNumber"); //I expect exceptions to be different, too hard to compare maybe not worth it.
                try
                {
                    // LoadDataElement is itself verified, so the read-back compares both backends
                    // again; the content read back must also equal the content that was passed in.
                    var readback = LoadDataElement(result.MainResult);
                    ThrowIfNotSame(element.Content, readback.Content, "readback content");
                }
                catch (QueryFailsInException) { }//Happens for control data saves since they aren't retrievable by load element
            }

            return result.MainResult;
        }

        public void SaveNewVariant(VariantInfo variantInfo)
        {
            TryCallBothVoid(c => c.SaveNewVariant(variantInfo));
        }

        public int SavePlaylist(string description, string content)
        {
            var result = TryCallBoth(c => c.SavePlaylist(description, content));
            if (result.BothImplemented)
            {
                ThrowIfNotSame(result.MainResult, result.OtherResult, "playlistId");
                // The saved playlist is loaded again by main's id, which has already been checked
                // to be equal in both backends.
                LoadPlaylist(result.MainResult);
            }

            return result.MainResult;
        }

        public int SaveTag(string tagName)
        {
            var result = TryCallBoth(c => c.SaveTag(tagName));
            if (result.BothImplemented)
            {
                ThrowIfNotSame(result.MainResult, result.OtherResult, nameof(SaveTag));
                // GetTag takes a string id, so the numeric id is converted before the read-back
                // comparison.
                GetTag(result.MainResult.ToString());
            }

            return result.MainResult;
        }

        public void SaveTemplate(int templateId, int conceptId, bool used, string scenePath, string background)
        {
            if (!TryCallBothVoid(c => c.SaveTemplate(templateId, conceptId, used, scenePath, background)))
                return;
            GetTemplate(templateId, conceptId);
        }

        public int SaveTemplateDesign(bool createNew, GeneratedTemplate template, int conceptId, 
            IControlSceneInfoList controlScenes, IScriptUnitList scriptUnits, UpdateInfo updateScript, int tagId)
        {
            // The id or count returned by the save must be identical in both backends.
            return VerifySameResult(c => c.SaveTemplateDesign(createNew, template, conceptId, controlScenes, scriptUnits, updateScript,
                tagId), nameof(SaveTemplateDesign));
        }

        public void SaveTemplateToDefaultConcept(GeneratedTemplate template, int conceptId)
        {
            TryCallBothVoid(c => c.SaveTemplateToDefaultConcept(template, conceptId));
        }

        public void SaveTemplateUpdateScriptCommands(int templateId, IUpdateActionList actions)
        {
            if (!TryCallBothVoid(c => c.SaveTemplateUpdateScriptCommands(templateId, actions)))
                return;
            GetTemplateUpdateScriptCommands(templateId);
        }

        public bool SupportsCopyTemplate()
        {
            return VerifySameResult(c => c.SupportsCopyTemplate(), nameof(SupportsCopyTemplate));
        }

        public void TestConnection()
        {
            TryCallBothVoid(c => c.TestConnection());
        }

        public void UpdateCategory(int categoryId, string categoryName, int channelId)
        {
            if (!TryCallBothVoid(c => c.UpdateCategory(categoryId, categoryName, channelId)))
                return;

            GetCategoryList();
        }

        public void UpdateCategoryChannel(int categoryId, int channelId)
        {
            if (!TryCallBothVoid(c => c.UpdateCategoryChannel(categoryId, channelId)))
                return;
            GetCategoryList();
        }

        public void UpdateCheckedConcept(int conceptId, bool active)
        {
            if (!TryCallBothVoid(c => c.UpdateCheckedConcept(conceptId, active)))
                return;
            GetConcepts(false, false);
        }

        public void UpdateCheckedTemplate(int templateId, int conceptId, bool active)
        {
            if (!TryCallBothVoid(c => c.UpdateCheckedTemplate(templateId, conceptId, active)))
                return;
            GetTemplate(templateId, conceptId);
        }
        public void UpdateCheckedVariant(int templateId, int conceptId, int variantId, bool active)
        {
            if (!TryCallBothVoid(c => c.UpdateCheckedVariant(templateId, conceptId, variantId, active)))
                return;
            GetVariantDetails(templateId, conceptId, variantId);
        }

        public void UpdateCustomChannel(int channelId, string channelName)
        {
            if (!TryCallBothVoid(c => c.UpdateCustomChannel(channelId, channelName)))
                return;
            GetChannelList();
        }

        public void UpdateHostAuthentication(int id, string uriPrefix, string username, string password)
        {
            if (!TryCallBothVoid(c => c.UpdateHostAuthentication(id, uriPrefix, username, password)))
                return;

            GetHostAuthenticationList();
        }

        public void UpdateScript(string unitName, IBlob content, IBlob hash)
        {
            if (!TryCallBothVoid(c => c.UpdateScript(unitName, content, hash)))
                return;
            GetScripts(unitName);
        }

        public void UpdateSearchProvider(int id, string uri, string name, string source, bool active)
        {
            if (!TryCallBothVoid(c => c.UpdateSearchProvider(id, uri, name, source, active)))
                return;

            GetSearchProviderList();
        }

        public void UpdateSearchProviderFromSource(string source, string uri)
        {
            if (!TryCallBothVoid(c => c.UpdateSearchProviderFromSource(source, uri)))
                return;

            GetSearchProviderList();
        }

        public void UpdateTagData(int templateId, int tagId)
        {
            TryCallBothVoid(c => c.UpdateTagData(templateId, tagId));
        }

        public void UpdateTemplateThumbnailForConcept(GeneratedTemplate template, int conceptId)
        {
            if (!TryCallBothVoid(c => c.UpdateTemplateThumbnailForConcept(template, conceptId)))
                return; //Ignore failures in second backend.

            // Compares the stored thumbnail with the caller's input rather than with the other
            // backend; GetTemplateThumbConcept has already compared the two backends.
            var storedThumb = GetTemplateThumbConcept(template.Id, conceptId);
            ThrowIfNotSame(storedThumb, template.Thumbnail, "UpdateTemplateThumbnailForConcept_compare_with_input");
        }

        public void UpsertConfigParameter(string name, string value)
        {
            if (!TryCallBothVoid(c => c.UpsertConfigParameter(name, value)))
                return;

            GetConfigParameterByName(name);
            GetConfigParameters();
        }

        public void UpsertConfigParameterAndDescription(string name, string value, string description, string xsdtype)
        {
            if (!TryCallBothVoid(c => c.UpsertConfigParameterAndDescription(name, value, description, xsdtype)))
                return;
            // The stored value is checked against the input, and the VCP parameter list from both
            // backends is compared afterwards.
            var retrievedParameter = GetConfigParameterByName(name);
            ThrowIfNotSame(retrievedParameter.Value, value, nameof(UpsertConfigParameterAndDescription) + " - "
                + "value retrieved after upsert doesn't match what was given");
            GetVcpParameters();
        }

        public int UpsertControlScene(string sceneXml, string sceneName, string backgroundScene)
        {
            // Both backends must return the same control scene id for the upsert.
            return VerifySameResult(c => c.UpsertControlScene(sceneXml, sceneName, backgroundScene), nameof(UpsertControlScene));
        }

        public void UpsertTemplateUpdateScript(int templateId, UpdateInfo updateScriptInfo)
        {
            if (!TryCallBothVoid(c => c.UpsertTemplateUpdateScript(templateId, updateScriptInfo)))
                return;
            // Both the script info and its command list are read back and compared after the
            // upsert.
            GetTemplateUpdateScriptInfo(templateId);
            GetTemplateUpdateScriptCommands(templateId);
        }

        public void UpsertUsedTemplateScripts(int templateId, IScriptUnitList usedScripts)
        {
            TryCallBothVoid(c => c.UpsertUsedTemplateScripts(templateId, usedScripts));
        }

        public void ValidateTLTemplate(int templateId)
        {
            TryCallBothVoid(c => c.ValidateTLTemplate(templateId));
        }

        private static IList<string> GetDescriptions(IDataElementList mresult)
        {
            return EntityLists.ToArray(mresult).Cast<DataElement>().Select(d => d.Description).ToArray();
        }

        private static IList<DateTime> GetTimestamps(IDataElementList mresult)
        {
            // Timestamps are kept in returned order, for the date-ordered comparison in
            // GetDataList.
            return EntityLists.ToArray(mresult).Cast<DataElement>().Select(d => d.SavedDate).ToArray();
        }

        private static string ToString(StatePart expPart)
        {
            return expPart.What + ": " + (expPart.Value == null ? "<null>" : expPart.Value.ToString());
        }

        private static void WarnIncompleteBackend(NotImplementedException exception)
        {
            // A missing implementation is only written to Trace, so the call carries on with
            // main's result.
            Trace.WriteLine(exception.ToString());
        }

        /// <summary>
        /// Only the first layers entry is sorted. If the document has none, nothing is sorted.
        /// </summary>
        private void NormalizeMasterTemplate(XDocument doc)
        {
            // The XPath query returns matches in document order, so the first layers entry found
            // is the one sorted. Sort works recursively, so everything beneath that entry is
            // reordered too.
            var layers = ((IEnumerable)doc.XPathEvaluate("//entry[@name='layers']")).Cast<XElement>()
                .FirstOrDefault();
            if (layers != null)
                Sort(layers);
        }

        /// <summary>
        /// Reorders an element's attributes and children into a deterministic order so two
        /// documents can be compared regardless of the order each backend emitted.
        /// </summary>
        private void Sort(XElement source, bool bSortAttributes = true)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (bSortAttributes)
            {
                // Attributes are ordered by their serialized form, name then value, so for example
                // a="2" comes before b="1".
                var orderedAttributes = from attribute in source.Attributes()
                    orderby attribute.ToString()
                    select attribute;
                var sortedAttributes = orderedAttributes.ToList();
                // Removing and re-adding every attribute is how the new order is applied, because
                // XElement keeps attributes in insertion order.
                sortedAttributes.ForEach(a => a.Remove());
                sortedAttributes.ForEach(a => source.Add(a));
            }

            IEnumerable<XElement> orderedElements;
            if (source.Name == "one_of")
            {
                // A one_of element's children are ordered by their concept and then their variant
                // attribute values, so each child needs both attributes.
                IOrderedEnumerable<XElement> temp = from element in source.Elements()
                    orderby element.Attribute("concept").Value, element.Attribute("variant").Value
                    select element;
                if (source.Attribute("layer_alternative") != null)
                {
                    var layerName = source.Attribute("layer_alternative").Value;
                    // OrderBy is stable, so the attribute named by layer_alternative becomes the
                    // main key and concept then variant become tie-breakers. For example, with
                    // layer_alternative="L", children with L="b" and L="a" end up with "a" first.
                    temp = temp.OrderBy(e => e.Attribute(layerName).Value);
                }

                orderedElements = temp;
            }
            else if (source.Name == "entry" && source.Attribute("name") != null &&
                     source.Attribute("name").Value == "layers")
            {
                // The children of a layers entry are ordered by their layer_alternative value;
                // children without that attribute sort as an empty string and so come first.
                orderedElements = from element in source.Elements()
                    orderby element.Attribute("layer_alternative") != null
                        ? element.Attribute("layer_alternative").Value
                        : string.Empty
                    select element;
            }
            else
            {
                orderedElements = source.Elements();
            }

            // The ordering is turned into a list before RemoveNodes, because the queries read the
            // live children.
            var sortedElements = orderedElements.ToList();

            // Leaf elements return here before RemoveNodes, so their text content is kept.
            if (!source.HasElements)
            {
                return;
            }
            // RemoveNodes clears every child node, and only the sorted elements are added back, so
            // non-element content sitting among child elements is not restored.
            source.RemoveNodes();
            
            // Each child is sorted recursively before being added back in the new order.
            sortedElements.ForEach(c => Sort(c, bSortAttributes));
            sortedElements.ForEach(c => source.Add(c));
        }

        /// <summary>
        /// Forwards to InnerConnections so the class and its enumerators share one comparison path.
        /// </summary>
        private void ThrowIfNotSame(object expected, object got, string what)
        {
            innerConnections.ThrowIfNotSame(expected, got, what);
        }

        /// <summary>
        /// The timing record is created only after the call returns. When the call throws, no
        /// record is produced and the exception propagates.
        /// </summary>
        private TResult TimeResultCall<TResult>(Func<IDatabaseConnection, TResult> callFunc, IDatabaseConnection connection, out TimedExecution timedExecution)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            var mresult = callFunc(connection);
            stopwatch.Stop();
            timedExecution = new TimedExecution();
            timedExecution.ImplementingClass = connection.GetType().Name;
            // Uses the name of the delegate's method, which is not necessarily the interface
            // method's name, and the runtime type name of the backend.
            timedExecution.MethodName = callFunc.Method.Name;
            timedExecution.Duration = stopwatch.ElapsedMilliseconds;

            return mresult;
        }

        private TimedExecution TimeVoidCall(Action<IDatabaseConnection> callFunc, IDatabaseConnection connection)
        {
            // The names are filled in before the call, but the record is returned only after the
            // call succeeds.
            var timedExec = new TimedExecution { MethodName = callFunc.Method.Name, ImplementingClass = connection.GetType().Name };
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            callFunc(connection);
            stopwatch.Stop();
            timedExec.Duration = stopwatch.ElapsedMilliseconds;

            return timedExec;
        }

        /// <summary>
        /// The core of every verified read: main runs first, then other; the result pairs both
        /// values with a flag telling whether other ran.
        /// </summary>
        private DualCallResult<TResult> TryCallBoth<TResult>(Func<IDatabaseConnection, TResult> callFunc)
        {
            var mreturned = false;
            TimedExecution timedMain;
            // Main is called outside the try block, so any exception from main propagates and
            // other is never called.
            var mresult = TimeResultCall(callFunc, main, out timedMain);
            var oresult = default(TResult);
            TimedExecution timedOther = null;
            try
            {
                // If other throws anything other than NotImplementedException, the exception
                // reaches the caller after main has already executed.
                oresult = TimeResultCall(callFunc, other, out timedOther);
                mreturned = true;
            }
            catch (NotImplementedException nie)
            {
                WarnIncompleteBackend(nie);
            }

            // Timing is recorded only when other also returned, so every pair in TimedCallstack
            // has both entries filled.
            if (TimeExecution && mreturned)
            {
                TimedCallstack.Add(new Tuple<TimedExecution, TimedExecution>(timedMain, timedOther));
            }
            // When other was not implemented, OtherResult holds default(TResult) and
            // BothImplemented is false.
            return new DualCallResult<TResult>(mreturned, mresult, oresult);
        }

        private bool TryCallBothVoid(Action<IDatabaseConnection> callFunc)
        {
            // Main runs first and outside the try, so a failing main write is never sent to other.
            var timedMain = TimeVoidCall(callFunc, main);
            TimedExecution timedOther;
            try
            {
                timedOther = TimeVoidCall(callFunc, other);
            }
            catch (NotImplementedException nie)
            {
                WarnIncompleteBackend(nie);
                //Unable to compare results
                return false;
            }

            if (TimeExecution)
            {
                TimedCallstack.Add(new Tuple<TimedExecution, TimedExecution>(timedMain, timedOther));    
            }
            return true;
        }

        /// <summary>
        /// Converts both results with EntityLists.ToArray and compares them element by element
        /// without sorting, so order matters.
        /// </summary>
        private T VerifySameLists<T>(Func<IDatabaseConnection, T> callFunc, string what)
        {
            var result = TryCallBoth(callFunc);

            if (result.BothImplemented)
                ThrowIfNotSame(EntityLists.ToArray(result.MainResult), EntityLists.ToArray(result.OtherResult), what);

            return result.MainResult;
        }

        /// <summary>
        /// Compares main and other directly; the label is used in the message and the report file.
        /// </summary>
        private T VerifySameResult<T>(Func<IDatabaseConnection, T> methodFunc, string what)
        {
            var result = TryCallBoth(methodFunc);
            if (result.BothImplemented)
                ThrowIfNotSame(result.MainResult, result.OtherResult, what);

            return result.MainResult;
        }

        /// <summary>
        /// Signals a difference between the backends; it is nested and public so callers can catch
        /// mismatches separately from backend errors.
        /// </summary>
        public class VerifyingException : Exception
        {
            public VerifyingException()
            {
            }

            public VerifyingException(string message) : base(message)
            {
            }

            public VerifyingException(string message, Exception inner) : base(message, inner)
            {
            }
        }

        /// <summary>
        /// Carries both results from one TryCallBoth; BothImplemented decides whether callers may
        /// look at OtherResult.
        /// </summary>
        private class DualCallResult<T>
        {
            public DualCallResult(bool bothCalled, T mresult, T oresult)
            {
                BothImplemented = bothCalled;
                MainResult = mresult;
                OtherResult = oresult;
            }

            public bool BothImplemented { get; private set; }
            public T MainResult { get; private set; }
            public T OtherResult { get; private set; }
        }

        /// <summary>
        /// Holds both backends so a mismatch message can include each one's string form, and
        /// performs the field-by-field comparison.
        /// </summary>
        private class InnerConnections {
            private readonly IDatabaseConnection main;
            private readonly IDatabaseConnection other;

            public InnerConnections(IDatabaseConnection main, IDatabaseConnection other)
            {
                this.main = main;
                this.other = other;
            }

            internal void ThrowIfNotSame(object expected, object got, string what)
            {
                // Both values are flattened into StatePart sequences labeled with what, and those
                // sequences are then compared pair by pair.
                var expectedStateParts = ObjectState.GetStateParts(expected, what).ToArray();
                var gotStateParts = ObjectState.GetStateParts(got, what).ToArray();

                foreach (var o in expectedStateParts.Zip(gotStateParts, (expPart, gotPart) => new {Exp = expPart, Got = gotPart}))
                {
                    var expPart = o.Exp;
                    var gotPart = o.Got;

                    // True when both values are null or both are non-null; a null on only one side
                    // is always a mismatch.
                    var notnull = (expPart.Value == null) == (gotPart.Value == null);
                    // A difference is either a null on one side only, or a CompareTo result other
                    // than zero.
                    if (!notnull || (expPart.Value != null && expPart.Value.CompareTo(gotPart.Value) != 0))
                    {
                        if ((expPart.Value is DateTime) && (gotPart.Value is DateTime))
                        {
                            // With time comparison turned off, a differing DateTime part is
                            // skipped and the check moves on to the next part.
                            if (VerifyingConnection.doNotCompareTime)
                                continue;
                            var expT = (DateTime)expPart.Value;
                            var gotT = (DateTime)gotPart.Value;
                            // Unlike the tolerance checks, this case returns, so no further parts
                            // of this value are compared at all.
                            if (expT.Ticks == 599264352000000000 && gotT.Ticks == 0)
                                return; //Postgres doest allow this date as minimum ... so this is okay
                            var timeSpan = gotT - expT;
                            // Differences under five seconds either way are accepted; for example
                            // 10:00:03 against 10:00:06 passes, while a six-second gap throws.
                            if (Math.Abs(timeSpan.TotalSeconds) < 5)
                                continue; //Tolerate time differences in db-server and vcp
                        }

                        // Any mismatch that no exception case caught ends the comparison by
                        // throwing.
                        ThrowNotSame(expPart, gotPart, expectedStateParts, gotStateParts);
                    }
                }
            }

            /// <summary>
            /// Writes each state part on its own indented line under a heading naming the side.
            /// </summary>
            private static void WriteFullState(TextWriter writer, IEnumerable<StatePart> expectedParts, string what)
            {
                writer.WriteLine();
                writer.WriteLine("Full " + what + " state:");
                
                foreach(var statePart in expectedParts)
                {
                    writer.Write("  ");
                    writer.WriteLine(statePart);
                }
            }

            private void ThrowNotSame(StatePart expPart, StatePart gotPart, IEnumerable<StatePart> expectedParts, StatePart[] gotParts)
            {
                // The message includes the first differing part and the string form of both
                // backends.
                var exceptionMessage = "Database backend mismatch.\r\n Expected " + expPart + "\nGot: " + gotPart +
                    "\n-\nMain backend: " + main + "\n-\nOther backend: " + other + "\n-\n";
                // Every mismatch writes to the same file name in the temp folder, and CreateText
                // overwrites earlier reports.
                var fileInfo = new System.IO.FileInfo(Path.Combine(Path.GetTempPath(), "mismatch.txt"));
                using(var writer = fileInfo.CreateText())
                {
                    writer.Write(exceptionMessage);
                    WriteFullState(writer, expectedParts, "expected");
                    WriteFullState(writer, gotParts, "got");
                    writer.WriteLine();
                    writer.WriteLine("Stack trace:");
                    writer.WriteLine(Environment.StackTrace);
                }
                // The exception is thrown after the file has been written, so the report exists
                // whenever the exception is seen.
                throw new VerifyingException(exceptionMessage + "A full state report has been written to " + fileInfo.FullName);
            }
        }

        /// <summary>
        /// Exposes the shared verifying logic through IDataElementEnumerator; the base class
        /// provides the members the interface requires.
        /// </summary>
        private class VerifyingDataElementEnumerator :
            VerifyingEnumeratorBase<IDataElementEnumerator, DataElement>, IDataElementEnumerator
        {
            public VerifyingDataElementEnumerator(InnerConnections innerConnections, IDataElementEnumerator menum,
                IDataElementEnumerator oenum, string what)
                : base(innerConnections, menum, oenum, what)
            {
            }
        }

        /// <summary>
        /// Steps two enumerators of the same interface in lockstep, collecting elements from each,
        /// and compares the collected lists when iteration ends.
        /// </summary>
        private class VerifyingEnumeratorBase<TInterface, TElement>
        {
            private readonly InnerConnections innerConnections;
            private readonly List<TElement> mainList;
            private readonly TInterface menum;
            private readonly TInterface oenum;
            private readonly List<TElement> otherList;
            private readonly string what;


            protected VerifyingEnumeratorBase(InnerConnections innerConnections, TInterface menum, TInterface oenum,
                string what)
            {
                this.innerConnections = innerConnections;
                this.menum = menum;
                this.oenum = oenum;
                mainList = new List<TElement>();
                otherList = new List<TElement>();
                this.what = what;
            }

            /// <summary>
            /// Callers only see main's current element; other's elements are used only for the
            /// comparison.
            /// </summary>
            public TElement Current
            {
                get { return DynamicGetCurrent(menum); }
            }

            /// <summary>
            /// Set through an object initializer by the factory methods. When it is left null, the
            /// lists are compared in the order they were received.
            /// </summary>
            internal Func<IEnumerable<TElement>, IEnumerable<TElement>> SortMethod { private get; set; }

            public void Dispose()
            {
                DynamicDispose(menum);
                DynamicDispose(oenum);
            }

            /// <summary>
            /// Example: if main yields three elements and other only two, the third call returns
            /// true and false, and the MoveNext check throws there.
            /// </summary>
            public bool MoveNext()
            {
                var mhasNext = DynamicMoveNext(menum);
                var ohasNext = DynamicMoveNext(oenum);
                // The has-next flags are compared before anything is collected, so sequences of
                // different length fail as soon as one ends.
                innerConnections.ThrowIfNotSame(mhasNext, ohasNext, "MoveNext");
                if (mhasNext)
                {
                    mainList.Add(DynamicGetCurrent(menum));
                    otherList.Add(DynamicGetCurrent(oenum));
                }
                else
                {
                    // The full comparison runs only when iteration reaches the end; a caller that
                    // stops early never triggers it.
                    VerifyCollectedLists();
                }
                return mhasNext;
            }

            private static void DynamicDispose(TInterface obj)
            {
                // Reflection on TInterface lets one base class drive both enumerator interfaces
                // without a shared interface constraint.
                var method = typeof (TInterface).GetMethod("Dispose");
                method.Invoke(obj, new object[0]);
            }

            private static TElement DynamicGetCurrent(TInterface obj)
            {
                var getter = typeof (TInterface).GetProperty("Current");
                // Reads Current through reflection and casts it to the element type.
                return (TElement) getter.GetValue(obj, new object[0]);
            }

            private static bool DynamicMoveNext(TInterface obj)
            {
                var method = typeof (TInterface).GetMethod("MoveNext");
                return (bool) method.Invoke(obj, new object[0]);
            }

            private void VerifyCollectedLists()
            {
                // The collected lists are optionally reordered with SortMethod, then compared as
                // arrays.
                IEnumerable<TElement> mlist = mainList, olist = otherList;
                if (SortMethod != null)
                {
                    mlist = SortMethod(mlist);
                    olist = SortMethod(olist);
                }
                innerConnections.ThrowIfNotSame(mlist.ToArray(), olist.ToArray(), what);
            }
        }

        /// <summary>
        /// Exposes the shared verifying logic through ITemplateInfoEnumerator for the template
        /// enumeration methods.
        /// </summary>
        private class VerifyingTemplateInfoEnumerator :
            VerifyingEnumeratorBase<ITemplateInfoEnumerator, TemplateInfo>, ITemplateInfoEnumerator
        {
            public VerifyingTemplateInfoEnumerator(InnerConnections innerConnections, ITemplateInfoEnumerator menum,
                ITemplateInfoEnumerator oenum, string what)
                : base(innerConnections, menum, oenum, what)
            {
            }
        }

    }
}

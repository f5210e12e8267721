/*
 * Holds the fixed data an importer works from: default rows that ship with each database, the
 * vcp_parameters setting names, sequence reset values, source-read filters, logical-to-schema
 * table and GUID maps, cleanup table orders and SQL count queries to run after an import. Private
 * Create methods fill the static readonly fields once, when the class is first used. Most public
 * members hand out those same shared instances, so a change made by one caller is seen by all
 * later callers. DefaultVCP and DefaultRowIdList instead build new Guid-keyed collections on each
 * read, by stripping braces and hyphens from stored strings and parsing them. No member here opens
 * a database; SQL is only stored as text for callers to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selroto.GH.Importer.Library
{
    public static class ImporterDataDefinitions
    {
        /// <summary>
        /// Static initializers run in textual order. Each Create method builds its data on its own
        /// without reading another field, so this order has no effect on the results.
        /// </summary>
        private static readonly Dictionary<string, List<KeyValuePair<string, string>>> _defaultValuesDictionary = CreateDefaultValueDictionary();
        /// <summary>
        /// Built once and handed out unchanged by VcpParameterList. Nothing in this class reads it,
        /// so its order and spelling matter only to callers.
        /// </summary>
        private static readonly List<string> _vcpParameterList = CreateParameterList();
        /// <summary>
        /// Raw GUID strings kept in text form. They are parsed only inside DefaultRowIdList, so a
        /// malformed entry would throw FormatException on each read of that property rather than
        /// when the class loads.
        /// </summary>
        private static readonly List<string> _defaultRowIdList = CreateDefaultRowIdList();
        /// <summary>
        /// Reset values for sequences, returned as this same instance by SequenceDefaultValueMap.
        /// Keys line up with SequenceNameMap where that map has an entry.
        /// </summary>
        private static readonly Dictionary<string, string> _sequenceDefaultValueMap = CreateSeqDefaultValueMap();
        /// <summary>
        /// General source filters. The map starts empty and nothing in this class adds to it.
        /// SourceWhereClauseMap returns it directly when onlyLibTemplates is false, and merges it
        /// into the library map when that flag is true.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _sourceWhereClauseMap = CreateSourceWhereClauseMap();
        /// <summary>
        /// Library-only filters keyed by physical table name. SourceWhereClauseMap returns this
        /// very instance when onlyLibTemplates is true, after merging the general map into it in
        /// place.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _sourceWhereClauseMapOnlyLibraryElements = CreateSourceWhereClauseMapOnlyLibraryElements();
        /// <summary>
        /// Post-import count queries, exposed unchanged through IntegrityChecks. Each query returns
        /// one scalar row.
        /// </summary>
        private static readonly List<string> _integrityChecks = CreateIntegrityCheckCommands();

        /// <summary>
        /// Each query counts orphaned rows after an import. A result of 0 means the pair of tables
        /// is consistent, and any other count is the number of rows without a partner.
        /// </summary>
        private static List<string> CreateIntegrityCheckCommands()
        {
            // Queries are appended in a fixed order, and callers that run them one by one see them
            // in this order: first the two template directions, then the three plakat_data
            // children.
            List<string> result = new List<string>();
            // Template info and generated templates are checked in both directions. Here only pid
            // values above 12 are counted, so rows up to that id are not reported when they lack a
            // generated template.
            result.Add("SELECT COUNT(*) FROM plakat_info pi WHERE pi.pid NOT IN (SELECT gt.gid FROM generated_templates gt) AND pi.pid > 12");
            // The reverse check counts generated_templates rows whose gid has no matching
            // plakat_info pid. It has no id threshold, so every orphan counts. Under standard SQL,
            // if the inner column returns any NULL, NOT IN matches no row and the count is 0.
            result.Add("SELECT COUNT(*) FROM generated_templates gt WHERE gt.gid NOT IN (SELECT pi.pid FROM plakat_info pi)");
            // The three plakat_data child tables are checked against the dnr column of
            // plakat_data. These are the same tables the library-only filter restricts by dnr.
            result.Add("SELECT COUNT(*) FROM plakat_data_cmd WHERE dnr NOT IN (SELECT dnr FROM plakat_data)");
            // Counts plakat_data_struct rows whose dnr is missing from plakat_data. A result of 3
            // means three structure rows point at elements that are not there.
            result.Add("SELECT COUNT(*) FROM plakat_data_struct WHERE dnr NOT IN (SELECT dnr FROM plakat_data)");
            // The same dnr check for thumbnail variants. It uses the physical table name, which
            // the Tables map lists under the logical key element_thumbnails.
            result.Add("SELECT COUNT(*) FROM plakat_data_thumbnail_variants WHERE dnr NOT IN (SELECT dnr FROM plakat_data)");
            // A new list is returned, but the method runs only once, from the static field
            // initializer.
            return result;
        }

        /// <summary>
        /// Returns the shared list itself, not a copy. Add or Remove on the result changes what
        /// every later reader gets.
        /// </summary>
        public static List<string> VcpParameterList { get { return _vcpParameterList; } }

        /// <summary>
        /// Shared instance. A caller that appends a query here makes every later caller run it too.
        /// </summary>
        public static List<string> IntegrityChecks { get { return _integrityChecks; } }

        /// <summary>
        /// Shared instance, and also the source that DefaultVCP parses on each read. Editing the
        /// vcp_parameters list here therefore changes the rows that DefaultVCP returns afterwards.
        /// </summary>
        public static Dictionary<string, List<KeyValuePair<string, string>>> DefaultValuesDictionary { get { return _defaultValuesDictionary; } }

        /// <summary>
        /// Default rows for vcp_parameters, keyed by row GUID. Each entry holds the (column GUID,
        /// SQL literal) pairs parsed from the string table below.
        /// </summary>
        public static Dictionary<Guid, List<Tuple<string, string>>> DefaultVCP
        {
            // For each vcp_parameters entry, the row key is stripped to bare hex and parsed as a
            // Guid. The packed value is then split into (column, literal) tuples. Example: key
            // "{A6671103-40F2-41A6-B8B6-6B1009F179EE}" becomes "A667110340F241A6B8B66B1009F179EE",
            // which Guid(string) reads as 32 digits with no separators. The value becomes three
            // tuples whose second items are "'n'", the quoted description and "'boolean'".
            get
            {
                // The map is rebuilt on every read, so callers get their own copy and can modify
                // it freely. Reading the property throws KeyNotFoundException if "vcp_parameters"
                // is absent from the default value dictionary.
                Dictionary<Guid, List<Tuple<string, string>>> result = new Dictionary<Guid, List<Tuple<string, string>>>();
                _defaultValuesDictionary.ContainsKey("vcp_parameters");
                // Walks the list in the order the entries were written. Each entry produces one
                // dictionary key, so the result holds as many rows as this list has entries.
                foreach (KeyValuePair<string, string> vcpParam in _defaultValuesDictionary["vcp_parameters"])
                {
                    // Impexp data definitions need to have '{' and '-' removed to find the correct guid.
                    string guidString = vcpParam.Key.Replace("{", "").Replace("}", "").Replace("-", "");
                    // A fresh list for each row, so the tuples of one setting are never shared
                    // with another. Every shown value has three '&'-separated pieces, each naming
                    // the same three column GUIDs in the same order, so each list ends with three
                    // tuples.
                    List<Tuple<string, string>> parameterList = new List<Tuple<string, string>>();
                    // Each value is a list of "subkey;value" pairs joined by '&'. A text
                    // containing '&' would be cut into extra pieces, and a text containing ';'
                    // would keep only the part before it. So value strings added here must not
                    // contain either character.
                    string[] paramArr = vcpParam.Value.Split('&');
                    // Pieces are handled in their written order, so the tuple order in
                    // parameterList follows the column order in the packed string.
                    foreach (string child in paramArr)
                    {
                        // A piece such as "{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};'integer'" splits
                        // into exactly two parts. A piece with more than one ';' gives more parts,
                        // and only the first two are used below.
                        string[] splitChild = child.Split(';');
                        // Pieces without a ';' are dropped rather than failing. Only the first two
                        // parts are kept, so "{9AEE...};'n'" gives the tuple ("{9AEE...}", "'n'"),
                        // with the quotes left in. An unquoted NULL stays as the literal text
                        // NULL.
                        if (splitChild.Length >= 2)
                        {
                            // The column GUID stays a string with its braces and its own hyphen
                            // layout, unlike the row key, which becomes a Guid. Callers comparing
                            // column ids must therefore use this exact text, or parse it
                            // themselves.
                            parameterList.Add(new Tuple<string, string>(splitChild[0], splitChild[1]));
                        }
                    }
                    // Dictionary.Add throws on a repeated key, so each setting GUID may appear
                    // only once in the "vcp_parameters" list.
                    result.Add(new Guid(guidString), parameterList);
                }
                // The new dictionary belongs to the caller alone. Changing it does not affect the
                // stored strings or later reads.
                return result;
            }
        }

        /// <summary>
        /// GUIDs of rows that ship with every database. The list is rebuilt on each read using the
        /// same brace and hyphen stripping as DefaultVCP.
        /// </summary>
        public static List<Guid> DefaultRowIdList
        {
            // Each read allocates a new list from the raw strings, so the caller may change it
            // freely. Example: "{CF50BDDC-D6C3-41D3-A9630D794CAEBF0C}" becomes
            // "CF50BDDCD6C341D3A9630D794CAEBF0C". The dictionary key
            // "{CF50BDDC-D6C3-41D3-A963-0D794CAEBF0C}" strips to the same text, so both yield the
            // same Guid despite the different hyphen layout.
            get
            {
                // A List rather than a set, so a repeated id would appear twice. The method does
                // no duplicate check.
                List<Guid> result = new List<Guid>();
                // Output order matches the written order of the raw list: the seven concept,
                // template and variant rows first, then the vcp_parameters rows.
                foreach (string id in _defaultRowIdList)
                {
                    // Impexp data definitions need to have '{' and '-' removed to find the correct guid.
                    string guidString = id.Replace("{", "").Replace("}", "").Replace("-", "");
                    // Guid(string) accepts the 32-digit form made above. Any string that is not 32
                    // hex digits after stripping throws FormatException and aborts the whole read.
                    result.Add(new Guid(guidString));
                }
                // Returns the caller-owned list. The stored strings remain unchanged.
                return result;
            }
        }

        /// <summary>
        /// Default rows per logical table, keyed by row GUID. For concepts, templates,
        /// template_concepts and variant the value is empty, so only the id matters. For
        /// vcp_parameters the value is the packed column list that DefaultVCP parses.
        /// </summary>
        private static Dictionary<string, List<KeyValuePair<string, string>>> CreateDefaultValueDictionary()
        {
            // A new dictionary is built, but only once, from the static initializer. Keys are
            // logical table names. This map uses "variant", while Tables and the cleanup lists use
            // "variants", so a lookup must use the exact spelling of the map it reads. The early
            // keys use an 8-4-4-16 hyphen layout and the vcp_parameters keys use 8-4-4-4-12. Both
            // parse to the same Guid shape once stripped. Each value uses single-quoted SQL
            // literals or a bare NULL, kept as text for callers to place into SQL.
            return new Dictionary<string, List<KeyValuePair<string, string>>>()
            {
                {"concepts", new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string,string>("{CC8E3A1B-2974-40C5-A89879E9AB11A0D7}", "")
                    }
                },
                {"templates", new List<KeyValuePair<string,string>>() {
                new KeyValuePair<string,string>("{BC659A5E-C485-475D-B486F12232372CDF}",""),
                new KeyValuePair<string,string>("{628F1C9F-31C0-4B97-9242D037660784AE}","")
                    }
                },
                {"template_concepts", new List<KeyValuePair<string,string>>() {
                new KeyValuePair<string,string>("{D719182F-CE09-468D-954AC670258FC9E8}",""),
                new KeyValuePair<string,string>("{85BBF4EF-5FCD-4752-A00F146EC332CBFE}","")
                    }
                },
                {"variant", new List<KeyValuePair<string,string>>() {
                new KeyValuePair<string,string>("{44EE641D-3195-4B09-BE9BDEFB1C4B5BA4}",""),
                new KeyValuePair<string,string>("{9694215A-6DB2-44DD-84CE58E77C5A6F1B}","")
                    }
                },
                {"vcp_parameters", new List<KeyValuePair<string,string>>()
                    {
                        new KeyValuePair<string,string>("{A6671103-40F2-41A6-B8B6-6B1009F179EE}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Disables dragdrop in Viz Pilot News. Useful when using a newsroom system that does not facilitate dragdrop interaction with plugins.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{1E909904-0BEE-42B7-8AA2-44AA686E3F00}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'50008\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Port of the Viz Engine used to generate snapshot-preview images, and fetch icons of Viz resources (images/geoms/materials etc). Also used as fallback vizhost for the ThumbnailGenerator.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'integer\'"),
                        new KeyValuePair<string,string>("{52F1F70D-635C-4E15-AD9D-F7D02FC2AE13}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Preview will send values to legacy transition logic location ($other$object) in addition to normal behavior.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{61894F0E-F962-47E5-84C9-779180F2421F}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Path to where the crop tool will save the cropped images.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{8688561C-0593-4B2D-822C-71136BCF170B}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'The service document URL for the Timeline Update Service.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{5D7D902F-CCB3-4AB7-A9A5-B6A220A6BECC}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Setting to disable showing of the media tab inside Viz Pilot News.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{5B10F02F-D6CA-4B0D-9219-78A106A36DC1}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'10000\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Timeout waiting for Viz Preview Engine to signal the host application that it is up and running.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'integer\'"),
                        new KeyValuePair<string,string>("{8908AF31-353E-4BE3-8329-C42B6739C244}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Add default channel for data elements to the generated MOS xml.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{63CFCE3C-4F0B-4CF5-ACC9-A65BC83E898A}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Enables the \"Add to Rundown\" option in the media search.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{72B5813F-3D9F-4A9C-AE1B-A93EED4B43A1}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'\"Toggle*continue_noanim\" command will be used when previewing transition logic.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{FA702142-4264-4E1F-978D-F35B218C8772}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'0\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'The maximum area of a cropped image in pixels. 0 = disabled\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'integer\'"),
                        new KeyValuePair<string,string>("{953E1145-0528-4BE2-8ADD-A0C68B433056}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'en_US\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Setting language and path to ISpell\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{DAA1C84D-B0E8-4533-A5BB-E9764D069828}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Disables the save button in Viz Pilot News, so the user can only use save-as.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{A6D81E59-324D-4A33-B078-2A51CCEE91EA}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Removes objSlug from the generated mos xml. This is needed when Viz Pilot News is hosted in AvidCommand.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{277D9961-B609-4E99-BD1E-D9AE265D66D0}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'/dataelements/{id}/payload\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'URL template for use with the Pilot Data Server to get the payload document for a data element given by its database id. It is used by the timeline editor in Viz Pilot News, as well as certain external systems. Do not change this value.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{C2621C63-3A70-4A1B-A491-530C7CC7624F}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'localhost\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Viz World Server IP or hostname for maps. In a multi-server setup use comma separated IP/hostnames.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{9D466764-0F7E-4543-B875-7509B383D550}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Disable saving of overlay timelines for clip assets that has an overlay_timeline link.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{95217664-E15E-485F-BAF7-5581886138C0}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'The URL to the script runner that will execute \"update scripts\" to data/payloads.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{A689C477-7AB4-4E55-AEB4-95353D7FC55F}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Turn on this setting to automatically return to the template list after editing a mos item.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{4AA6647A-9346-4A98-BFEB-741556FA6770}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'y\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Disable the built in VOS search. This should be used to prevent duplicate hits when moving to the new RESTVOS search.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{067A4C7B-FA97-4322-86A8-5109BA8E1C6F}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Base URL to the Preview Server to be used when requesting preview images in the timeline editor (eg http://exampleserver.com:54000). This value will be read by the Pilot Data Server and published in its service document.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{CFA84680-E3D9-4735-9E7E-E6E20ECF76C6}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'RAW\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Ability to request snapshots in different image formats.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{34468880-5C5B-4D97-9A56-94A2471677C2}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'x\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Minor build version of the database schema. Do not modify!\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{947F4183-A167-4BFB-92D9-428D41393E39}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'y\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Turn off to disable all tooltips in Viz Pilot News. Tooltips can make Dalet newsroom system crash.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{907B5483-6C82-43AA-94BC-2177D4DF1A29}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'The URL to the image crop service (eg http://<cropservice>:8178/).\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{FAB90A8A-C388-4610-A575-34F7E062CBA4}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'To embed the Viz World editor inside the same window as Viz Pilot News.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{85F5DF8F-373D-4913-A471-D25E66742BA6}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Disable dragging of media search results from Viz Pilot News.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{C7BDA393-4774-48E5-9AE9-8DFD1F6F96D2}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Uri template used to invoke the order management order form\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{22B655A0-6468-4722-8819-3E871A2BA2BD}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Force detached snapshot-preview window in Viz Pilot News/Director\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{EEF85FA7-8176-4F32-9CDE-C8601289FDE2}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'If this setting is enabled, users will be asked if they want to save the currently open data element or template when opening a new one.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{5FB26FAF-4554-4771-A782-2F638A1B48DB}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Setting language and path to ISpell\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{34AFDEBC-CDA1-4C2A-9BF9-E73D3D799125}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'6.0.0\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Some version number\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{11E078C5-B760-4D4A-9FBE-55A860AF6DD5}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Turning on this settings will hide the data element list in Viz Pilot News\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{7A1956C6-E845-4872-82B0-68C9EFD8B8C2}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Default behavior is when you edit an item already in a script, then click \"Save As New\" the item in the script is replaced by the new item. Enabling this setting still creates a new graphic but does not replace the original item in the script.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{7C2693C6-6DD4-4E3C-AC41-35A0B6A15305}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Hostname:port of server running the Selroto Pilot Data Server\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{0A230FC8-567A-4424-85B9-8F78E010A46C}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'If enabled, shows a column in the Director playlist that displays each items index in the list\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{AF721BC9-8384-46D5-AB80-708DA46E9C3E}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Setting to disable the sending of continueCount in mosExternalMetadata\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{EA67F7CA-4D57-43B2-9484-F5379CD6CBE2}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Show the refresh button in the Viz Pilot News external preview form. Will refresh the preview without resending the data to the preview server\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{213E3BCB-1A5E-4A71-B029-65ADC014D913}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Will add a mosobj node to the generated MOS xml. Needed for some (Dalet) newsroom integrations.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{2887CCCD-9334-4845-BF34-F4B13A6AC72B}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'PAL\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Video mode for channel. PAL or NTSC\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{C21BFCD2-A886-4853-9D33-7D25FE77772B}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'eng\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Set the language to use for the country list. By default only English is supported.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{09B7F0DA-E17E-45FF-A899-3E8D8FE91965}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Password protection of data element deletion in the Director client. If empty, the delete data elements dialog will not be password protected\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{D218C1DB-DC00-4E8F-B946-844F54E7A4D0}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Setting to disable the clearing of all layers as the first commands sent when sending to preview\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{C08CF8DB-A161-4B3B-9FBC-EBF1C9F1B5D3}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'15\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'MediaSearch Items per page.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'integer\'"),
                        new KeyValuePair<string,string>("{CF50BDDC-D6C3-41D3-A963-0D794CAEBF0C}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'PILOT\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'e.g. PILOT\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{5A0235E0-D180-4382-A0F3-0274F9AD24BB}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Placeholder URL template for image orders.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{B80431E9-3ED3-40E8-957F-FF80B8859443}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Sets the default behavior for showing or hiding the graphic event timing options in Viz Pilot News when saving a data element. When enabled it will show the timing editor, and when disabled it will hide the timing editor. This setting can be overridden by enbabling the ShowGraphicEventTiming setting for the Template Info component in Viz Template Wizard on a template by template basis.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{6FAA10F1-5936-498A-8AF6-2569C14C8211}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'/templates/{id}/model\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'URL template for use with the Pilot Data Server to get the model document for a template given by its database id. It is used by the Maps Preview Server, as well as certain external systems. Do not change this value.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{0BD05FF3-CA03-4963-801C-6A98B3768760}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Turn on this setting to allow two or more templates to have the same name.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{2B7934F4-D21F-4976-8A19-6B96CDDCD66C}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Parameter can be used to set a different script runner for the MSE. Normally not needed. Default value is blank\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{2A887CF4-CF26-484E-91E7-31685AAC2A0E}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Required version of the Viz Pilot News. If the Viz Pilot News version is lower then this, a warning will be presented to the user.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{059529F5-6961-4CE2-84AD-CCDA5FC72983}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'If turned on, Viz Pilot News will not fetch thumbnails for the templates and data elements when in list view mode, only if in \"show icons\" view.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{F0E1A9F5-3E07-461E-8772-4A8DF66618CF}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'localhost\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Hostname of the Viz Engine generates snapshot-preview images and fetch icons of Viz resources (images/geoms/materials etc). Also used as fallback vizhost for the ThumbnailGenerator.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{873DCAF5-B835-4C74-8F71-E84BAD3066CD}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Contains the encrypted version of the VOS password. As this setting contains the encrypted version, it should not be set here, but using the VOS change password dialog. Setting this to blank will disable password protection of VOS settings\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{3F90F9F7-EBBE-46F2-A51A-01CB3C367F04}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'y\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Enable to allow users to delete data elements from Viz Pilot News\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{F3DB675D-8B22-473F-82E8-BD00D0D73E7A}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Slim down MOS XML by removing optional tags.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{FBF10053-5EA6-4B6F-A195-9D19934E1E51}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'n\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Adds extra information about the data in the element to the mos item\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'boolean\'"),
                        new KeyValuePair<string,string>("{5E238FD3-446E-42CF-BDAF-20532F089B1D}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Default channel for videos that will be added to the generated MOS xml if not empty.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'"),
                        new KeyValuePair<string,string>("{F9D87237-EC83-44D7-BB6E-9EEE253010DA}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};\'2\'&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Update service poll interval in seconds. If the \"Update at regular intervals while on air\" option is enabled for a template with an update script or external update service, the Media Sequencer will invoke the update service repeatedly using the interval specified here. The minimum value is 2 seconds.\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'integer\'"),
                        new KeyValuePair<string,string>("{113068F3-B8A9-4F2B-8EE3-B6BC4FA40135}","{9AEE0745-4D0F-A742-85216E6F65AA22F5};NULL&{9AD3207A-7086-1041-8DFBFCCC3D36A86D};\'Hosting URL of Selroto Pilot Data Server (eg http://exampleserver.com:8177 ) or the reverse proxy server pointing to Selroto Pilot Data Server. May contain base path prefix in the end of the base URL (eg http://exampleserver.com:8177/pds).\'&{9AAA50F6-AE5B-3645-86E6C68FC6A6A08E};\'string\'")
                }
                }
            };
        }

        /// <summary>
        /// Returns the shared dictionary. Values are strings such as "10000", not numbers, so a
        /// caller must parse them or embed them as text.
        /// </summary>
        public static Dictionary<string, string> SequenceDefaultValueMap { get { return _sequenceDefaultValueMap; } }

        /// <summary>
        /// Returns null when fromImportTool is true, so callers on that path must handle a null
        /// map. Otherwise the result maps table names to extra WHERE conditions for reading the
        /// source database.
        /// </summary>
        public static Dictionary<string, List<string>> SourceWhereClauseMap(bool fromImportTool, bool onlyLibTemplates)
        {
            // fromImportTool is tested first, so when it is true, onlyLibTemplates has no effect
            // and the result is null whatever that flag holds.
            if (fromImportTool) // Import tool does not use any of that
                return null;

            // The returned dictionary is the shared static instance, not a copy. Lists appended to
            // it here, or by callers, remain for every later call. Because the general map is
            // currently empty, the merge leaves only the library filters.
            if (onlyLibTemplates) {
            // resultMap is another reference to the stored library map, not a copy. Every change
            // the loop makes lands in the static field.
            Dictionary<string, List<string>> resultMap = _sourceWhereClauseMapOnlyLibraryElements;
                // The general map is empty, so this loop runs zero times and the library map comes
                // back exactly as built: four entries, one condition each.
                foreach (var item in _sourceWhereClauseMap) {
                // For a table in both maps, AddRange appends the general conditions to the library
                // map's own list in place. For a table only in the general map, that map's list
                // object itself is inserted, so both maps would then share one list.
                if (resultMap.ContainsKey(item.Key))
                        resultMap[item.Key].AddRange(item.Value);
                else
                    resultMap.Add(item.Key, item.Value);
            }
                // Returns the library map, with keys plakat_data, plakat_data_cmd,
                // plakat_data_struct and plakat_data_thumbnail_variants. A caller that holds this
                // result holds the static instance.
                return resultMap;
            }
            // This map is always empty, so without the library flag no table is filtered.
            return _sourceWhereClauseMap;
        }

        /// <summary>
        /// Names of the vcp_parameters settings this library handles. The list is returned as the
        /// same shared instance on every read, so changes made by one caller are seen by all.
        /// </summary>
        private static List<string> CreateParameterList()
        {
            // Names keep their stored case, such as DELETE_DATA_PASSWORD, VOS_PASSWORD and
            // MediaSearch_ItemPerPage. List<string>.Contains uses case-sensitive equality, so a
            // lookup needs the exact spelling. The list is built once, and VcpParameterList hands
            // out this same object.
            return new List<string>()
                {
                    // Cannot be changed
                    "vcp_schema_name",
                    "schema_build",
                    "schema_version",
                    "compatible",
                    "activex_preview_timeout",
                    "app_server",
                    "ax_dataelement_timer_enabled",
                    "ax_disable_clear_layers",
                    "ax_disable_data_overwrite",
                    "ax_dont_fetch_thumbnails",
                    "ax_enable_refresh_button",
                    "ax_enableMediaSendToRundown",
                    "ax_force_detached_pvw",
                    "ax_hide_data_elements",
                    "ax_hide_media_tab",
                    "ax_mos_edit_save_returns",
                    "ax_preview_host",
                    "ax_preview_img_protocol",
                    "ax_preview_port",
                    "ax_preview_tl_legacy_support",
                    "ax_preview_tl_show_next_sub",
                    "ax_remove_continue_count",
                    "ax_required_version",
                    "ax_saveas_cancels_edit",
                    "ax_show_hints",
                    "ax_show_savechanges_dlg",
                    "ax_use_custom_gui_dlg",
                    "country_language",
                    "delete_data_from_activex",
                    "DELETE_DATA_PASSWORD",
                    "image_share",
                    "mse_script_runner",
                    "payload_uri_template",
                    "model_uri_template",
                    "preview_server_uri",
                    "script_runner_uri",
                    "shared_curious_server",
                    "show_playlist_element_index",
                    "spellcheck_dict_filename",
                    "spellcheck_dict_path",
                    "video_mode",
                    "timeline_update_service",
                    "VOS_PASSWORD",
                    "vtw_disable_unique_name_check",
                    "ax_disable_dragdrop",
                    "ax_remove_objSlug",
                    "ax_include_mosobj_tag",
                    "MediaSearch_ItemPerPage",
                    "crop_service_uri",
                    "disable_built_in_vos_search",
                    "ax_add_itemchannel",
                    "croptool_max_image_area",
                    "order_mgt_uri_template",
                    "image_order_uri_template",
                    "ax_disable_overlay_saving",
                    "ax_disable_media_drag",
                    "slim_mos_xml",
                    "ax_add_dbdata_to_mosexternal",
                    "clip_default_itemchannel",
                    "live_update_interval",
                    "data_server_url"
                };
        }

        /// <summary>
        /// These strings must match the keys in the default value dictionary, with hyphen layout
        /// ignored, because both are compared only after conversion to Guid. The first seven are
        /// the concept, template, template-concept and variant defaults. The rest are
        /// vcp_parameters rows.
        /// </summary>
        private static List<string> CreateDefaultRowIdList()
        {
            // Strings use a brace-wrapped 8-4-4-16 layout, while the vcp_parameters keys in the
            // default value dictionary may use 8-4-4-4-12. DefaultRowIdList removes all braces and
            // hyphens before parsing, so only the 32 hex digits have to agree. Example:
            // "{A6671103-40F2-41A6-B8B66B1009F179EE}" and the dictionary key
            // "{A6671103-40F2-41A6-B8B6-6B1009F179EE}" give one Guid.
            List<string> result = new List<string>()
            {
                "{CC8E3A1B-2974-40C5-A89879E9AB11A0D7}", //concept
                "{BC659A5E-C485-475D-B486F12232372CDF}", //template 1
                "{628F1C9F-31C0-4B97-9242D037660784AE}", //template 2
                "{D719182F-CE09-468D-954AC670258FC9E8}", //concept 1
                "{85BBF4EF-5FCD-4752-A00F146EC332CBFE}", //concept 2
                "{44EE641D-3195-4B09-BE9BDEFB1C4B5BA4}", //variant 1
                "{9694215A-6DB2-44DD-84CE58E77C5A6F1B}", //variant 2
                "{CF50BDDC-D6C3-41D3-A9630D794CAEBF0C}",
                "{34468880-5C5B-4D97-9A5694A2471677C2}",
                "{7EC2EB8B-ED45-43AE-821B2925AABAE60D}",
                "{34AFDEBC-CDA1-4C2A-9BF9E73D3D799125}",
                "{5B10F02F-D6CA-4B0D-921978A106A36DC1}",
                "{7C2693C6-6DD4-4E3C-AC4135A0B6A15305}",
                "{B80431E9-3ED3-40E8-957FFF80B8859443}",
                "{D218C1DB-DC00-4E8F-B946844F54E7A4D0}",
                "{DAA1C84D-B0E8-4533-A5BBE9764D069828}",
                "{059529F5-6961-4CE2-84ADCCDA5FC72983}",
                "{EA67F7CA-4D57-43B2-9484F5379CD6CBE2}",
                "{63CFCE3C-4F0B-4CF5-ACC9A65BC83E898A}",
                "{22B655A0-6468-4722-88193E871A2BA2BD}",
                "{11E078C5-B760-4D4A-9FBE55A860AF6DD5}",
                "{5D7D902F-CCB3-4AB7-A9A5B6A220A6BECC}",
                "{A689C477-7AB4-4E55-AEB495353D7FC55F}",
                "{F0E1A9F5-3E07-461E-87724A8DF66618CF}",
                "{CFA84680-E3D9-4735-9E7EE6E20ECF76C6}",
                "{1E909904-0BEE-42B7-8AA244AA686E3F00}",
                "{52F1F70D-635C-4E15-AD9DF7D02FC2AE13}",
                "{72B5813F-3D9F-4A9C-AE1BA93EED4B43A1}",
                "{AF721BC9-8384-46D5-AB80708DA46E9C3E}",
                "{2A887CF4-CF26-484E-91E731685AAC2A0E}",
                "{7A1956C6-E845-4872-82B068C9EFD8B8C2}",
                "{947F4183-A167-4BFB-92D9428D41393E39}",
                "{EEF85FA7-8176-4F32-9CDEC8601289FDE2}",
                "{FAB90A8A-C388-4610-A57534F7E062CBA4}",
                "{C21BFCD2-A886-4853-9D337D25FE77772B}",
                "{3F90F9F7-EBBE-46F2-A51A01CB3C367F04}",
                "{09B7F0DA-E17E-45FF-A8993E8D8FE91965}",
                "{61894F0E-F962-47E5-84C9779180F2421F}",
                "{2B7934F4-D21F-4976-8A196B96CDDCD66C}",
                "{277D9961-B609-4E99-BD1ED9AE265D66D0}",
                "{6FAA10F1-5936-498A-8AF62569C14C8211}",
                "{067A4C7B-FA97-4322-86A85109BA8E1C6F}",
                "{95217664-E15E-485F-BAF75581886138C0}",
                "{C2621C63-3A70-4A1B-A491530C7CC7624F}",
                "{0A230FC8-567A-4424-85B98F78E010A46C}",
                "{953E1145-0528-4BE2-8ADDA0C68B433056}",
                "{5FB26FAF-4554-4771-A7822F638A1B48DB}",
                "{2887CCCD-9334-4845-BF34F4B13A6AC72B}",
                "{8688561C-0593-4B2D-822C71136BCF170B}",
                "{873DCAF5-B835-4C74-8F71E84BAD3066CD}",
                "{0BD05FF3-CA03-4963-801C6A98B3768760}",
                "{A6671103-40F2-41A6-B8B66B1009F179EE}",
                "{A6D81E59-324D-4A33-B0782A51CCEE91EA}",
                "{213E3BCB-1A5E-4A71-B02965ADC014D913}",
                "{C08CF8DB-A161-4B3B-9FBCEBF1C9F1B5D3}",
                "{907B5483-6C82-43AA-94BC2177D4DF1A29}",
                "{4AA6647A-9346-4A98-BFEB741556FA6770}",
                "{8908AF31-353E-4BE3-8329C42B6739C244}",
                "{FA702142-4264-4E1F-978DF35B218C8772}",
                "{C7BDA393-4774-48E5-9AE98DFD1F6F96D2}",
                "{5A0235E0-D180-4382-A0F30274F9AD24BB}",
                "{9D466764-0F7E-4543-B8757509B383D550}",
                "{85F5DF8F-373D-4913-A471D25E66742BA6}",
                "{F3DB675D-8B22-473F-82E8BD00D0D73E7A}",
                "{FBF10053-5EA6-4B6F-A1959D19934E1E51}",
                "{5E238FD3-446E-42CF-BDAF20532F089B1D}",
                "{F9D87237-EC83-44D7-BB6E9EEE253010DA}",
                "{113068F3-B8A9-4F2B-8EE3B6BC4FA40135}"
            };

            // Returned once to the static initializer. DefaultRowIdList reads this stored list on
            // every call.
            return result;
        }

        /// <summary>
        /// Values to reset each sequence to, keyed by the same logical names as SequenceNameMap.
        /// seq_template_id and seq_variant_id use different start values from the rest, and any new
        /// entry needs an explicit value.
        /// </summary>
        private static Dictionary<string, string> CreateSeqDefaultValueMap()
        {
            // Twelve entries. Seven of them, for tag, pre-authenticated host, concept, template,
            // element, search provider and variant, have a schema name in SequenceNameMap. The
            // other five, category, changelog, control scene, MSE playlist and output channel,
            // have a reset value here but no mapped sequence name.
            return new Dictionary<string, string>()
            {
                {"seq_category_id", "0"},
                {"seq_changelog_id", "0"},
                {"seq_concept_id", "0"},
                {"seq_control_scene_id", "0"},
                {"seq_template_id", "10000"},
                {"seq_mse_playlist_id", "0"},
                {"seq_output_channel_id", "0"},
                {"seq_element_id", "0"},
                {"seq_pre_authenticated_host_id", "0"},
                {"seq_search_provider_id", "0"},
                {"seq_tag_id", "0"},
                {"seq_variant_id", "1"}
            };
        }

        /// <summary>
        /// Restricts export to library elements. The child tables are filtered through the dnr of
        /// plakat_data rows with LIB_TEMPLATE = 1, so commands, structures and thumbnails are never
        /// taken for elements that are left out.
        /// </summary>
        private static Dictionary<string, List<string>> CreateSourceWhereClauseMapOnlyLibraryElements()
        {
            // Each value is a bare SQL condition with no leading WHERE or AND, so the caller must
            // join it into a query. Keys are physical names such as plakat_data, not logical keys
            // such as "elements" from Tables. Example: reading plakat_data_cmd with this filter
            // keeps only rows whose dnr belongs to a plakat_data row with LIB_TEMPLATE = 1.
            return new Dictionary<string, List<string>>()
            {
                {"plakat_data", new List<string>() { "lib_template = 1" } },
                {"plakat_data_cmd", new List<string>() { "dnr in (select dnr from PLAKAT_DATA where LIB_TEMPLATE = 1)" } },
                {"plakat_data_struct", new List<string>() { "dnr in (select dnr from PLAKAT_DATA where LIB_TEMPLATE = 1)" } },
                {"plakat_data_thumbnail_variants", new List<string>() { "dnr in (select dnr from PLAKAT_DATA where LIB_TEMPLATE = 1)" } }
            };
        }

        /// <summary>
        /// Returns an empty map. Any table key added here would be merged into the library map by
        /// SourceWhereClauseMap and returned alone when onlyLibTemplates is false.
        /// </summary>
        private static Dictionary<string, List<string>> CreateSourceWhereClauseMap()
        {
            // A new empty dictionary, created once for the static field.
            return new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Maps logical sequence keys to the sequence names in the schema. Only seven of the twelve
        /// keys in the default value map appear here, so a lookup for the others must tolerate a
        /// missing key.
        /// </summary>
        public static readonly Dictionary<string, string> SequenceNameMap = new Dictionary<string, string>()
        {
            {"seq_tag_id", "SEQ_TAG_ID"},
            {"seq_pre_authenticated_host_id", "PRE_AUTHENTICATED_HOSTS_SEQ"},
            {"seq_concept_id", "seq_concept"},
            {"seq_template_id", "seq_gen_template_id"},
            {"seq_element_id", "seq_plakat_data"},
            {"seq_search_provider_id", "seq_search_providers_id"},
            {"seq_variant_id", "seq_variant"}
        };

        /// <summary>
        /// Dictionary with UUID for each table.
        /// </summary>
        public static readonly Dictionary<string, string> TableUuiDictionary = new Dictionary<string, string>()
        {
            {"changelog", "{81D026DA-8BE5-4BCF-82739BD93CB121AC}"},
            {"vcp_parameters", "{9B7427B4-83DE-0245-88F24D6E6022484C}"},
            {"mse_playlists_xml", "{AFD14BCF-D70C-1646-AF09EA448CBF46AE}"},
            {"search_providers", "{C91FB09B-01EC-2C4A-B30DAC0AC91CB9CD}"},
            {"pre_authenticated_hosts", "{D0DD6B7B-0CEA-9F4D-9CDCA326BF2831CB}"},
            {"element_thumbnails", "{EC7B5FC7-15E7-534A-804D9B71F337F1C8}"},
            {"elements", "{EB678DC0-7934-0844-8079AE12CFEAC765}"},
            {"variant_control_scenes", "{9D6E2B75-4A82-A445-B19AD9ED6D3E10AC}"},
            {"variants", "{A03B940E-BD7E-9D43-95A6FA1B34216747}"},
            {"categories", "{C74DA56C-B474-E347-97BA19FEFFF52DFC}"},
            {"output_channels", "{4F2D1F03-3190-0D42-B5A8D6FC989DB34A}"},
            {"tag_templates", "{A6B93C5D-72BA-8D4E-BDEF716971624FDD}"},
            {"template_scripts", "{A8EDEE5E-A987-884D-973CFA8ACABEAD6B}"},
            {"template_updatescript_commands", "{A110927F-D3D2-D543-98082AB18FEA7297}"},
            {"template_control_scenes", "{A5909324-7CA2-7641-A8D67A3F653BA422}"},
            {"template_concepts", "{A705D954-49DE-2C4D-9BB44732F0263699}"},
            {"templates", "{14C18955-2627-E341-918C0136B8276716}"},
            {"script_units", "{AFD60D07-087D-F34E-8205989C660086CE}"},
            {"tags", "{A78AE35A-4F7F-A341-95348B37869C9A6B}"},
            {"control_scenes", "{9AD8F071-9FAF-4745-97C2023CCA5735A1} "},
            {"concepts", "{95A5222F-A0F9-CD42-A0CDCBF8C46C4D22}"}
        };

        /// <summary>
        /// Dictonary that maps all tables to their tables names in the schema
        /// </summary>
        public static readonly Dictionary<string, string> Tables = new Dictionary<string, string>()
        {
            {"concepts", "konsept"},
            {"control_scenes", "control_scenes"},
            {"tags", "tag"},
            {"script_units", "t_script_units"},
            {"templates", "generated_templates"},
            {"plakat_info", "plakat_info"},
            {"template_controls", "template_controls"},
            {"template_updatescript", "template_updatescript"},
            {"template_concepts", "plakat_variants"},
            {"template_control_scenes", "template_control_scenes"},
            {"template_updatescript_commands", "template_updatescript_command"},
            {"template_scripts", "t_template_scripts"},
            {"tag_templates", "tag_template"},
            {"output_channels", "output_channel"},
            {"categories", "category"},
            {"variants", "variant"},
            {"variant_control_scenes", "variant_control_scenes"},
            {"elements", "plakat_data"},
            {"plakat_data_cmd", "plakat_data_cmd"},
            {"plakat_data_struct", "plakat_data_struct"},
            {"element_thumbnails", "plakat_data_thumbnail_variants"},
            {"pre_authenticated_hosts", "pre_authenticated_hosts"},
            {"search_providers", "search_providers"},
            {"mse_playlists_xml", "t_mse_playlist_xml"},
            {"vcp_parameters", "vcp_parameters"}
        };

        /// <summary>
        /// Tables to clear when a template id is removed. Across all cleanup lists,
        /// element_thumbnails comes before elements, elements before variants, and variants before
        /// template_concepts. Keep that relative order when adding tables.
        /// </summary>
        public static readonly List<string> TemplateIdCleanupList = new List<string>()
        {
            "tag_templates",
            "template_scripts",
            "template_updatescript_commands",
            "template_control_scenes",
            "variant_control_scenes",
            "element_thumbnails",
            "elements",
            "variants",
            "template_concepts",
        };

        /// <summary>
        /// The same tail as the template list, without the template-only tables at the front.
        /// </summary>
        public static readonly List<string> ConceptIdCleanupList = new List<string>()
        {
            "variant_control_scenes",
            "element_thumbnails",
            "elements",
            "variants",
            "template_concepts",
        };

        /// <summary>
        /// Matches ConceptIdCleanupList without template_concepts itself, keeping the order
        /// thumbnails, elements, variants. This keeps the cross-list order that the
        /// TemplateIdCleanupList summary sets out.
        /// </summary>
        public static readonly List<string> TemplateConceptsCleanupList = new List<string>()
        {
            "variant_control_scenes",
            "element_thumbnails",
            "elements",
            "variants",
        };

        /// <summary>
        /// Drops variants from the template-concept list and keeps variant_control_scenes,
        /// element_thumbnails and elements in the same relative order.
        /// </summary>
        public static readonly List<string> VariantsCleanupList = new List<string>()
        {
            "variant_control_scenes",
            "element_thumbnails",
            "elements",
        };

        /// <summary>
        /// Only the two control-scene link tables, variant side first. Neither table takes part in
        /// the thumbnail, element, variant and template_concepts ordering of the other lists.
        /// </summary>
        public static readonly List<string> ControlSceneIdCleanupList = new List<string>()
        {
            "variant_control_scenes",
            "template_control_scenes",
        };

        /// <summary>
        /// Element removal touches only the thumbnail table, in line with the dnr-based integrity
        /// checks on plakat_data children.
        /// </summary>
        public static readonly List<string> ElementIdCleanupList = new List<string>()
        {
            "element_thumbnails",
        };

        /// <summary>
        /// Category removal lists only variants. The same table key appears in
        /// CategoryIdColumnSetNullGuids, which names one column of variants by GUID.
        /// </summary>
        public static readonly List<string> CategoryIdCleanupList = new List<string>()
        {
            "variants",
        };

        /// <summary>
        /// Channel removal lists only categories. The same key appears in
        /// ChannelIdColumnSetNullGuids, which names one column of categories by GUID.
        /// </summary>
        public static readonly List<string> ChannelIdCleanupList = new List<string>()
        {
            "categories",
        };

        /// <summary>
        /// GUID of the column in variants that is set to null when a category is removed, instead
        /// of deleting the row. The 32-digit string parses without braces or hyphens.
        /// </summary>
        public static readonly Dictionary<string, Guid> CategoryIdColumnSetNullGuids = new Dictionary<string, Guid>()
        {
            { "variants", new Guid("9DFB2196333A6949BFE6A0C57A930F94") }
        };

        /// <summary>
        /// GUID of the column in categories that is set to null when an output channel is removed.
        /// </summary>
        public static readonly Dictionary<string, Guid> ChannelIdColumnSetNullGuids = new Dictionary<string, Guid>()
        {
            { "categories", new Guid("A4B0549FAC3BB9488CC343F64C4605F3") }
        };

        public static readonly Dictionary<string, Tuple<string, string>> IntegrityQueries = new Dictionary<string, Tuple<string, string>>()
        {
            {
                "tag_templates", new Tuple<string, string>(
                    "SELECT [tags].[tag_name], [tags].[modified] FROM [tags], [tag_templates] WHERE @WHERE AND [tag_templates].[tag_id] = [tags].[tag_id]",
                    "NAME:@1;UDPATED:@2")
            },
            {
                "template_scripts", new Tuple<string, string>(
                    "SELECT [template_scripts].[unit_name] FROM [template_scripts] WHERE @WHERE",
                    "UNIT_NAME:@1;-")
            },
            {
                "template_updatescript_commands", new Tuple<string, string>(
                    "SELECT [template_updatescript_commands].[command_id] FROM [template_updatescript_commands] WHERE @WHERE",
                    "-;COMMAND_ID:@1")
            },
            {
                "element_thumbnails", new Tuple<string, string>(
                    "SELECT HQL_DATALEN ([element_thumbnails].[thumbnail]) FROM [element_thumbnails] WHERE @WHERE",
                    "-;SIZE:@1 Bytes")
            },
            {
                "elements", new Tuple<string, string>(
                    "SELECT [elements].[description], [elements].[modified], [elements].[element_id] FROM [elements] WHERE @WHERE",
                    "DESCRIPTION:@1;SAVED:@2,ELEMENT_ID:@3")
            },
            {
                "variants", new Tuple<string, string>(
                    "SELECT [variants].[variant_name], [variants].[scene_name], [variants].[modified] FROM [variants] WHERE @WHERE",
                    "VARIANT_NAME:@1;SCENE_NAME:@2,MODIFIED:@3")
            },
            {
                "template_concepts", new Tuple<string, string>(
                    "SELECT [template_concepts].[scene_path] FROM [template_concepts] WHERE @WHERE",
                    "-;SCENE_PATH:@1")
            },
            {
                "variant_control_scenes", new Tuple<string, string>(
                    "SELECT [variant_control_scenes].[control_scene_id] FROM [variant_control_scenes] WHERE @WHERE",
                    "-;SCENE_ID:@1")
            },
            {
                "template_control_scenes", new Tuple<string, string>(
                    "SELECT [template_control_scenes].[control_scene_id] FROM [template_control_scenes] WHERE @WHERE",
                    "-;SCENE_ID:@1")
            },
        };
    }
}

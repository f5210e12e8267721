/*
 * Builds two results in client code rather than reading finished text from the database.
 * GetDataElementXml reads one row of GetDataElementXmlNoSP and assembles the element XML with LINQ
 * to XML, parsing two stored fragments into it. GetMasterTemplate asks
 * GetTemplateControlLoadMethod how the template is stored and hands off to one of three inherited
 * builders. Both time themselves and print the elapsed milliseconds from a finally block, so the
 * line appears on every exit, including empty results and exceptions.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Xml.Linq;
using Selroto.Pilot.Database.Boundary;

namespace Selroto.Pilot.Database
{
    internal class  OracleSqlNoSPCon: OracleSqlCon
    { public OracleSqlNoSPCon(string connectString): base(connectString)
        {  }

       public override string GetDataElementXml(int elementId)
        {
            var watch = new Stopwatch();
            watch.Start();

            try
            {
                using (var command = CreateNamedCommand("GetDataElementXmlNoSP"))
                {
                    var cmdParams = command.Parameters;
                    cmdParams.AddWithValue("@elementId", elementId);
                using (var reader = ExecuteReader(command))
                {
                    if (reader.Read())
                    {
                        var instanceId = ToInt32(reader["INSTANCE_ID"]);
                        var templateId = ToInt32(reader["PID"]);
                        var description = CastToString(reader["DESCRIPTION"]);
                        var category = CastToString(reader["CATEGORY_NAME"]);
                        var programName = CastToString(reader["CHANNEL_NAME"]);
                        var customStops = ToInt32(reader["CUSTOM_STOPS"]);
                        // CUSTOM_STOPS -1 falls back to STOP_POINTS: -1 with STOP_POINTS 3 gives
                        // continue_count 3, while CUSTOM_STOPS 2 gives 2 whatever STOP_POINTS
                        // holds.
                        if (customStops == -1)
                        {
                            customStops = ToInt32(reader["STOP_POINTS"]);
                        }
                        var templateName = CastToString(reader["TEMPLATE_NAME"]);
                        var liveUpdate = ToInt32(reader["LIVE_UPDATE"]);
                        var status = ToInt32(reader["STATUS"]);
                        var content = CastToString(reader["CONTENT"]);
                        var contentData = CastToString(reader["CONTENT_DATA"]);
                        var strData = CastToString(reader["STRDATA"]);
                        var defaultFields = CastToString(reader["default_alternatives"]);
                        // XAttribute throws on a null value, so description and template_name must
                        // be non-null. Subcategory and viz_program are added only when non-null.
                        var result = new XElement("element",
                            new XAttribute("InstanceID", instanceId),
                            new XAttribute("description", description),
                            new XAttribute("template_name", templateName),
                            new XAttribute("category", "pilot"));
                        if (category != null)
                        {
                            result.Add(new XAttribute("subcategory", category));
                        }
                        if (programName != null)
                        {
                            result.Add(new XAttribute("viz_program", programName));
                        }

                        // One pilot entry holds six child entries whose values are their element
                        // text; dll_template is always 0.
                        var entry = new XElement("entry",
                            new XAttribute("name", "pilot"),
                            new XElement("entry",
                                new XAttribute("name", "template_id"),
                                templateId),
                            new XElement("entry",
                                new XAttribute("name", "continue_count"),
                                customStops),
                            new XElement("entry",
                                new XAttribute("name", "template_name"),
                                templateName),
                            new XElement("entry",
                                new XAttribute("name", "live_update"),
                                liveUpdate),
                            new XElement("entry",
                                new XAttribute("name", "dll_template"),
                                "0"),
                            new XElement("entry",
                                new XAttribute("name", "status"),
                                status));

                        result.Add(entry);
                        // The reference path is the fixed prefix plus the id, so template 42 gives
                        // /external/pilotdb/master_templates/42.
                        result.Add(new XElement("ref",
                                             new XAttribute("name", "master_template"),
                                             "/external/pilotdb/master_templates/" + templateId));
                        // default_alternatives must hold exactly one well-formed element, because
                        // XElement.Parse throws on null, empty or malformed text.
                        result.Add(XElement.Parse(defaultFields));

                        // CONTENT only chooses the branch. When it is null or empty, STRDATA
                        // becomes a pilot_command_string entry; otherwise CONTENT_DATA, not
                        // CONTENT, is parsed and added.
                        if (string.IsNullOrEmpty(content))
                        {
                            result.Add(new XElement("entry",
                                new XAttribute("name", "pilot_command_string"),
                                strData));

                        }
                        else
                        {
                            result.Add(XElement.Parse(contentData));
                        }

                        return result.ToString();   
                    }
                }
                }
                return string.Empty;

            }
            finally
            {
                watch.Stop();
                Console.WriteLine("******************* Oracle No SP - GetDataElementXml(" + elementId + "): " + watch.ElapsedMilliseconds);
            }
        }



        public override string GetMasterTemplate(int templateId)
        {
            var watch = new Stopwatch();
            watch.Start();

            try
            {
                var templateLoadMethod = GetTemplateControlLoadMethod(templateId);
                // Compared exactly, case included. "object" throws unless the template has
                // control-scene rows, "scene" picks the scene-based builder, and any other value,
                // null included, falls through to the old-style builder.
                if (templateLoadMethod == "object")
                {
                    var controlScenesCount = GetVariantControlScenesCountNoConcept(templateId);
                    if (controlScenesCount == 0)
                    {
                        throw new Exception("Transition logic template with no records in the VARIANT_CONTROL_SCENES table!");                      
                    }                   
                    return GetMasterTemplateFromVariantControlScenes(templateId);                        
                }

                if (templateLoadMethod == "scene")
                {
                    return GetMasterTemplateForSceneBasedTemplate(templateId);
                }

                return GetMasterTemplateForOldStyleTemplate(templateId);
            }
            finally
            {
                watch.Stop();
                Console.WriteLine("******************* NO SP GetMasterTemplate(" + templateId + "): " + watch.ElapsedMilliseconds);
            }
        }
    }
}

/*
 * Reads concepts, data elements, generated templates, configuration values and host credentials
 * from the database and maps each result row into the entity types. Each method builds a command,
 * either by name, with preprocessing flags or as inline SQL, then binds parameters, runs it and
 * copies columns into objects or lists. Most lookups report a miss with a sentinel instead of an
 * exception: an id of -1, an OptionalString whose HasValue is false, null, or an empty string.
 * Some methods build on others: GetGeneratedTemplates loads thumbnails through
 * GetFirstPlakatVariantThumbnail, and GetMasterTemplate picks a builder based on the template's
 * control load method.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
  internal abstract partial class ConnectionBase : IDatabaseConnection
  {
    public bool GetConceptAndVariantId(int templateId, string conceptName, string variantName, out long conceptId, out long variantId)
    {
      // Both outputs start at -1 and keep that value when no row matches, so callers can rely on
      // them even when the method returns false.
      conceptId = variantId = -1;

      using (var cmd = CreateNamedCommand("GetConceptAndVariantId"))
      {
        cmd.Parameters.AddWithValue("@templateId", templateId);
        cmd.Parameters.AddWithValue("@conceptName", conceptName);
        cmd.Parameters.AddWithValue("@variantName", variantName);
        using (var reader = ExecuteReader(cmd))
        {
          if (reader.Read())
          {
            // The direct casts to long need KID and VID to arrive as 64-bit integers; a DBNull or
            // narrower type in either column throws InvalidCastException.
            conceptId = (long)reader["KID"];
            variantId = (long)reader["VID"];
            return true;
          }
        }
      }

      return false;
    }

    public OptionalString GetConceptForElement(int dataNumber)
    {
      var cmd = CreateNamedCommand("GetConceptForElement");
      cmd.Parameters.AddWithValue("@dataNumber", dataNumber);
      return ReadOptionalString(cmd);
    }

    public IIdentifiedTextList GetConceptList()
    {
      using (var cmd = Connection.CreateCommand())
      {
        // Upper-casing the name in the ORDER BY sorts concepts without regard to case, so "alpha"
        // and "Alpha" end up next to each other. Only concepts flagged both used and active are
        // listed.
        cmd.CommandText = @"select navn, kid from konsept where used = 1 and active = 1 order by upper(navn) asc";
        return ReadIdentifiedTexts(cmd);
      }
    }

    public IConceptList GetConcepts(bool includeScenesAndImagesConcept, bool onlyUsed)
    {
      var concepts = ListTypes.Create<IConceptList>();
      var cmd = CreateNamedCommand("GetConcepts");

      using (var reader = ExecuteReader(cmd))
      {
        while (reader.Read())
        {
          var concept = new Concept();
          FillConcept(ref concept, reader);
          // Concept 0 is the scenes-and-images concept. When callers want it and do not restrict
          // to used concepts, every row is kept with no further checks.
          if (includeScenesAndImagesConcept && !onlyUsed)
          {
            concepts.Add(concept);
          }
          else
          {
            // Otherwise concept 0 is kept only if includeScenesAndImagesConcept is set, and its
            // Used flag is ignored. Every other concept must be used when onlyUsed is set.
            // Example: include=true, onlyUsed=true keeps concept 0 and the used concepts and drops
            // the unused ones.
            if (concept.Id == 0)
            {
              if (includeScenesAndImagesConcept)
              {
                concepts.Add(concept);
              }
            }
            else if (!onlyUsed || concept.Used)
            {
              concepts.Add(concept);
            }
          }
        }
      }
      return concepts;
    }

    public IIdentifiedTextList GetConceptsForTemplate(int templateId, bool onlyGetUsed)
    {
      var cmd = CreateNamedCommand("GetConceptsForTemplate");
      var parameters = cmd.Parameters;
      parameters.AddWithValue("@templateId", templateId);
      // The flag is passed to the query as 1 or 0, not as a boolean.
      parameters.AddWithValue("@onlyGetUsed", onlyGetUsed ? 1 : 0);
      return ReadIdentifiedTexts(cmd);
    }

    public OptionalString GetConfigParameterByName(string name)
    {
      var cmd = CreateNamedCommand("GetConfigParameterByName");
      cmd.Parameters.AddWithValue("@name", name);
      using (var reader = ExecuteReader(cmd))
      {
        if (reader.Read())
        {
          // HasValue is true whenever a row exists, even if its VALUE column is null. This lets
          // callers tell an absent parameter apart from one stored without a value.
          return new OptionalString {Value = CastToString(reader["VALUE"]), HasValue = true};
        }

        return new OptionalString { HasValue = false };
      }
    }

    public IStringPairList GetConfigParameters()
    {
      var cmd = CreateNamedCommand("GetConfigParameters");
      return ReadStringPairs(cmd);
    }

    public OptionalString GetContentXml(int dataNumber)
    {
      var cmd = CreateNamedCommand("GetContentXml");
      cmd.Parameters.AddWithValue("dataNumber", dataNumber);
      // A fresh OptionalString starts with HasValue false, so it is returned as a miss when the
      // reader yields no row.
      var result = new OptionalString();

      using (var reader = ExecuteReader(cmd))
      {
        if (reader.Read())
        {
          result.HasValue = true;
          result.Value = CastToString(reader[0]);
        }
      }

      return result;
    }

    public DataElement GetContinueCount(int dataNumber)
    {
      var cmd = CreateDataElementCommand(dataNumber, "GetContinueCount");
      // DataNumber -1 means no row was found. When a row exists but a column is null, that count
      // is set to -2, so the two cases stay distinct.
      var element = new DataElement { DataNumber = -1 };

      using (var reader = ExecuteReader(cmd))
      {
        if (reader.Read())
        {
          element.DataNumber = dataNumber;
          element.CustomStops = ToOptionalInt32(reader[0]) ?? -2;
          element.StopPoints = ToOptionalInt32(reader[1]) ?? -2;
        }
      }

      return element;
    }

    public DataElement GetDataElement(int instanceId)
    {
      // Stays at DataNumber -1 when the instance is not found. Callers should test that before
      // reading any other field.
      var element = new DataElement {DataNumber = -1};
      using (var cmd = CreateNamedCommand("GetDataElement"))
      {
        cmd.Parameters.AddWithValue("@instanceId", instanceId);

        using (var reader = ExecuteReader(cmd))
        {
          if (reader.Read())
          {
            element.DataNumber = instanceId;
            element.TemplateIdentifier.Text = CastToString(reader["NAME"]);
            element.TemplateIdentifier.Identifier = ToInt32(reader["PID"]);
            // A null TEMPLATE column is read as template 1.
            element.Template = reader["TEMPLATE"] == DBNull.Value ? 1 : ToInt32(reader["TEMPLATE"]);
            element.SavedDate = (DateTime)reader["SAVED_DATE"];
            element.Description = CastToString(reader["DESCRIPTION"]);
            element.LibraryElement = ToInt32(reader["LIB_TEMPLATE"]);
            // Content.HasValue mirrors whether CONTENT is DBNull, so an empty stored content is
            // different from an absent one.
            element.Content.HasValue = !(reader["CONTENT"] == DBNull.Value);
            if (element.Content.HasValue)
            {
              element.Content.Value = CastToString(reader["CONTENT"]);
            }
            element.ConceptName = CastToString(reader["CONCEPT_NAME"]);
            element.VariantName = CastToString(reader["VARIANT_NAME"]);
          }
        }
      }
      return element;
    }

    public DataElement GetDataElementById(int dataNumber)
    {
      // Reads the same core fields as GetDataElement, but by column position (0 to 5), so the
      // GetDataElementById query must return columns in this order.
      var cmd = CreateDataElementCommand(dataNumber, "GetDataElementById");
      var element = new DataElement { DataNumber = -1 };
      using (var reader = ExecuteReader(cmd))
      {
        if (reader.Read())
        {
          element.DataNumber = dataNumber;
          element.TemplateIdentifier.Text = CastToString(reader[0]);
          element.TemplateIdentifier.Identifier = ToInt32(reader[1]);
          element.Template = reader[2] == DBNull.Value ? 1 : ToInt32(reader[2]);
          element.SavedDate = (DateTime)reader[3];
          element.Description = CastToString(reader[4]);
          element.LibraryElement = ToInt32(reader[5]);
        }
      }

      return element;
    }

    public virtual string GetDataElementXml(int elementId)
    {
      using (var command = CreateNamedCommand("GetDataElementXml"))
      {
        command.Parameters.AddWithValue("@elementId", elementId);

        using (var reader = ExecuteReader(command))
        {
          if (reader.Read())
          {
            var instanceId = ToInt32(reader["INSTANCE_ID"]);
            var pid = ToInt32(reader["PID"]);
            var description = CastToString(reader["DESCRIPTION"]);
            var categoryName = CastToString(reader["CATEGORY_NAME"]);
            var channelName = CastToString(reader["CHANNEL_NAME"]);
            // CUSTOM_STOPS takes precedence, and a value of -1 means no custom count was set, so
            // STOP_POINTS is used instead. Example: CUSTOM_STOPS=-1 and STOP_POINTS=3 give a
            // continue_count of 3.
            var continueCount = ToInt32(reader["CUSTOM_STOPS"]);
            if (continueCount == -1)
              continueCount = ToInt32(reader["STOP_POINTS"]);
            var templateName = CastToString(reader["TEMPLATE_NAME"]);
            var liveUpdate = ToInt32(reader["LIVE_UPDATE"]);
            var status = ToInt32(reader["STATUS"]);
            var template = CastToString(reader["CONTENT"]);
            var content = CastToString(reader["CONTENT_DATA"]);
            var strData = CastToString(reader["STRDATA"]);
            var defaultAlternativesXml = CastToString(reader["default_alternatives"]);

            var element = new XElement("element",
              new XAttribute("InstanceID", instanceId),
              new XAttribute("description", description),
              new XAttribute("template_name", templateName),
              new XAttribute("category", "pilot")
              );

            // These attributes are added only for non-null names, because an XAttribute cannot be
            // built with a null value.
            if (categoryName != null)
              element.Add(new XAttribute("subcategory", categoryName));
            if (channelName != null)
              element.Add(new XAttribute("viz_program", channelName));

            // Builds a nested "pilot" entry holding one child entry per setting; dll_template is
            // always "0".
            var settings = new XElement("entry", new XAttribute("name", "pilot"),
              new XElement("entry", new XAttribute("name", "template_id"), pid),
              new XElement("entry", new XAttribute("name", "continue_count"), continueCount),
              new XElement("entry", new XAttribute("name", "template_name"), templateName),
              new XElement("entry", new XAttribute("name", "live_update"), liveUpdate),
              new XElement("entry", new XAttribute("name", "dll_template"), "0"),
              new XElement("entry", new XAttribute("name", "status"), status)
              );
            element.Add(settings);
            element.Add(new XElement("ref", new XAttribute("name", "master_template"),
              "/external/pilotdb/master_templates/" + pid));
            // Stored XML fragments are parsed into child elements. A null or malformed
            // default_alternatives or CONTENT_DATA value makes XElement.Parse throw instead of
            // returning.
            element.Add(XElement.Parse(defaultAlternativesXml));

            // When the stored template text is empty, the raw command string is added as a
            // pilot_command_string entry. Otherwise the parsed CONTENT_DATA element is added.
            if (string.IsNullOrEmpty(template))
            {
              element.Add(new XElement("entry", new XAttribute("name", "pilot_command_string"), strData));
            }
            else
            {
              element.Add(XElement.Parse(content));
            }
            return element.ToString();
          }
        }
      }

      // An empty string, not null, tells the caller that no element row matched.
      return string.Empty;
    }

    public IDataElementEnumerator GetDataElements(int templateId, int conceptId, IDateRange dateRange, ElementFilter flags, int numberOfDays)
    {
      // The orderByDate flag is handed to the command preprocessor, which is what lets the shared
      // GetDataList query be sorted by date.
      var cmd = CreatePreprocessedCommand(new Dictionary<string, bool>
      {
        { "orderByDate", flags.HasFlag(ElementFilter.OrderByDate) },
      }, "GetDataList");
      AddDataListParameters(cmd, templateId, conceptId, dateRange, flags, numberOfDays);
      // Neither the command nor the open reader is disposed here. Both go to the
      // DataElementEnumerator and stay open after this method returns, so rows are read lazily as
      // the caller enumerates.
      var reader = ExecuteReader(cmd);
      return new DataElementEnumerator(cmd, reader);
    }

    public IDataElementList GetDataElementsPaged(int conceptId, int templateId, DateTime fromDate, DateTime toDate, int pageNumber,
      int pageSize, out bool hasMorePages)
    {
      var ret = ListTypes.Create<IDataElementList>();
      using (var cmd = CreateNamedCommand("GetDataElementsPaged"))
      {
        var parameters = cmd.Parameters;
        parameters.AddWithValue("@templateId", templateId);
        parameters.AddWithValue("@conceptId", conceptId);
        // The window asks for one row beyond the page so a following page can be detected.
        // Example: pageSize 20 and pageNumber 2 give startIndex 40 and endIndex 61. pageNumber
        // counts from 0.
        var first = pageSize*(pageNumber);
        var last = first + pageSize + 1;
        parameters.AddWithValue("@startIndex", first);
        parameters.AddWithValue("@endIndex", last);
        var index = 0;
        hasMorePages = false;
        using (var reader = ExecuteReader(cmd))
        {
          while (reader.Read())
          {
            index++;
            var element = new DataElement();
            element.SavedDate = (DateTime) reader["SAVED_DATE"];
            element.DataNumber = ToInt32(reader["INSTANCE_ID"]);
            element.Description = CastToString(reader["DESCRIPTION"]);
            element.TemplateIdentifier.Identifier = ToInt32(reader["TEMPLATE_ID"]);
            // The extra row (index pageSize+1) is read but never added. It only sets hasMorePages,
            // and the loop stops there.
            if (index > pageSize)
            {
              hasMorePages = true;
              break;
            }

            ret.Add(element);
          }
        }
      }
      return ret;
    }

    public IDataElementList GetDataElementsUsingScriptUnit(string unitName)
    {
      var ret = ListTypes.Create<IDataElementList>();
      using (var cmd = CreateNamedCommand("GetDataElementsUsingScriptUnit"))
      {
        cmd.Parameters.AddWithValue("@unitName", unitName);

        using (var reader = ExecuteReader(cmd))
        {
          while (reader.Read())
          {
            var element = new DataElement();
            element.DataNumber = ToInt32(reader["DNR"]);
            element.Description = CastToString(reader["DESCRIPTION"]);
            ret.Add(element);
          }
        }
      }

      return ret;
    }

    public IDataElementList GetDataList(int templateId, int conceptId, IDateRange dateRange, ElementFilter flags, int numberOfDays)
    {
      // Runs the same preprocessed query as GetDataElements but materialises every row at once,
      // and it disposes the command and reader before returning.
      var cmd = CreatePreprocessedCommand(new Dictionary<string, bool>
      {
        { "orderByDate", flags.HasFlag(ElementFilter.OrderByDate) },
      },
        "GetDataList");

      using (cmd)
      {
        AddDataListParameters(cmd, templateId, conceptId, dateRange, flags, numberOfDays);
        using (var reader = ExecuteReader(cmd))
        {
          var ret = ListTypes.Create<IDataElementList>();
          while (reader.Read())
          {
            // Columns are read by position 0 to 7. Positions 3 and 6 are read as strings directly,
            // so those columns must not be null.
            var element = new DataElement
            {
              DataNumber = ToInt32(reader[0]),
              Thumbnail = ToBlob(reader[1]),
              TemplateIdentifier = {Identifier = ToInt32(reader[2]), Text = (string) reader[3]},
              LibraryElement = ToInt32(reader[4]),
              SavedDate = reader.GetDateTime(5),
              Description = reader.GetString(6),
              Template = ToInt32(reader[7])
            };
            ret.Add(element);
          }
          return ret;
        }
      }
    }

    public string GetDatabaseEncoding()
    {
      using (var cmd = CreateNamedCommand("GetDatabaseEncoding"))
      {
        return CastToString(ExecuteScalar(cmd));
      }
    }

    public string GetDatabaseName()
    {
      string cmdName;
      using (var cmd = CreateNamedCommand("GetDatabaseName"))
      {
        cmdName = (string) ExecuteScalar(cmd);
      }
      // Combines the connection's database name with the scalar returned by the query, separated
      // by a slash.
      return Connection.Database + "/" + cmdName;
    }

    public OptionalString GetDefaultBackground(int templateId, int conceptId)
    {
      var cmd = CreateNamedCommand("GetDefaultBackground");
      var parameters = cmd.Parameters;
      parameters.AddWithValue("@templateId", templateId);
      parameters.AddWithValue("@conceptId", conceptId);
      return ReadOptionalString(cmd);
    }

    public int GetDefaultConceptIdForTLTemplate(int templateId)
    {
      var cmd = CreateNamedCommand("GetDefaultConceptIdForTLTemplate");
      cmd.Parameters.AddWithValue("templateId", templateId);

      using (var reader = ExecuteReader(cmd))
      {
        if (reader.Read())
        {
          return ToInt32(reader["Id"]);
        }
      }
      return -1;
    }

    public int GetDescriptionColumnLength()
    {
      int count;
      using (var cmd = CreateNamedCommand("GetDescriptionColumnLength"))
      {
        // The null-coalescing default turns a query that returns no result into a length of 0.
        count = ToInt32(ExecuteScalar(cmd) ?? 0);
      }
      return count;
    }

    public IVariantInfoList GetExternalIds()
    {
      var extIds = ListTypes.Create<IVariantInfoList>();
      using (var cmd = CreateNamedCommand("GetExternalIds"))
      {
        using (var reader = ExecuteReader(cmd))
        {
          while (reader.Read())
          {
            var external = new VariantInfo();
            FillVariantDetails(ref external, reader);
            // FillVariantDetails fills the shared variant fields; the concept name is an extra
            // column that only this query supplies.
            external.ConceptName = CastToString(reader["CONCEPTNAME"]);
            extIds.Add(external);
          }
        }
      }

      return extIds;
    }

    public IBlob GetFirstPlakatVariantThumbnail(int templateId)
    {
      var cmd = CreateNamedCommand("GetFirstPlakatVariantThumbnail");
      cmd.Parameters.AddWithValue("templateId", templateId);
      using (var reader = ExecuteReader(cmd))
      {
        if (reader.Read())
        {
          return ToBlob(reader["THUMBNAIL"]);
        }
      }
      // Null means the template has no plakat variant thumbnail. GetGeneratedTemplates stores this
      // value as is.
      return null;
    }

    public GeneratedTemplate GetGenTemplateInfo(int templateId)
    {
      var cmd = CreateTemplateQuery(templateId, "GetGenTemplateInfo");
      using (var reader = ExecuteReader(cmd))
      {
        // Unlike GetGeneratedTemplate, a miss returns a default GeneratedTemplate without an Id
        // sentinel, and only the name, project, scene and live-update fields are filled.
        var template = new GeneratedTemplate();
        if (reader.Read())
        {
          template.TemplateName = (string)reader[0];
          template.Project = CastToString(reader[1]);
          template.SceneName = CastToString(reader[2]);
          template.LiveUpdate = ToInt32(reader[3]);
        }
        return template;
      }
    }

    public GeneratedTemplate GetGeneratedTemplate(int templateId)
    {
      var cmd = CreateNamedCommand("GetGeneratedTemplate");
      cmd.Parameters.AddWithValue("@templateId", templateId);
      using (var reader = ExecuteReader(cmd))
      {
        // Id -1 marks a template that was not found. On a match, Id is set from the argument
        // rather than read from a column.
        var template = new GeneratedTemplate {Id = -1};
        if (reader.Read())
        {
          template.Id = templateId;
          template.TemplateName = CastToString(reader["NAVN"]);
          template.Project = CastToString(reader["PROJECT"]);
          template.SceneName = CastToString(reader["SCENE_NAME"]);
          template.LiveUpdate = ToInt32(reader["LIVE_UPDATE"]);
          template.GUID = CastToString(reader["GUID"]);
          template.Created = (DateTime) reader["CREATED"];
          template.Modified = (DateTime) reader["MODIFIED"];
          template.CreatedBy = CastToString(reader["CREATED_BY"]);
          template.ModifiedBy = CastToString(reader["MODIFIED_BY"]);
          template.CustomLogic = CastToString(reader["CUSTOM_LOGIC"]);
        }
        return template;
      }
    }

    public IGeneratedTemplateList GetGeneratedTemplates(int conceptId, bool fetchImages)
    {
      // Two negative ids select special queries. -2 lists templates with no concept, -1 lists
      // templates for all concepts, and any other value filters by that concept.
      const int clientAreaConceptId = -2;
      const int allConceptsId = -1;

      DbCommand cmd;
      switch (conceptId)
      {
        case clientAreaConceptId:
          cmd = CreateNamedCommand("GetGeneratedTemplates_NoConcept");
          break;
        case allConceptsId:
          cmd = CreateNamedCommand("GetGeneratedTemplates_AllConcepts");
          break;
        default:
          cmd = CreateNamedCommand("GetGeneratedTemplates_WithConcept");
          cmd.Parameters.AddWithValue("@conceptId", conceptId);
          break;
      }

      using (var reader = ExecuteReader(cmd))
      {
        var list = new List<GeneratedTemplate>();
        while (reader.Read())
        {
          var template = new GeneratedTemplate
          {
            Id = ToInt32(reader["GID"]),
            TemplateName = CastToString(reader["NAVN"]),
            Project = CastToString(reader["PROJECT"]),
            SceneName = CastToString(reader["SCENE_NAME"]),
            LiveUpdate = ToInt32(reader["LIVE_UPDATE"]),
            GUID = CastToString(reader["GUID"]),
            Created = (DateTime) reader["CREATED"],
            CreatedBy = CastToString(reader["CREATED_BY"]),
            Size = (int)Math.Round(ToInt32(reader["LENGTH"]) / 1024f),
            Modified = (DateTime)reader["MODIFIED"],
            ModifiedBy = CastToString(reader["MODIFIED_BY"])
          };
          list.Add(template);
        }
        // Each thumbnail is fetched with its own query, after the outer reader is closed: a
        // PostgreSQL connection runs one command at a time. Elements are copied out, updated and
        // stored back, which suggests GeneratedTemplate is a value type.
        reader.Close();
        if (fetchImages)
        {
          for (var i = 0; i < list.Count; i++)
          {
            var template = list[i];
            template.Thumbnail = GetFirstPlakatVariantThumbnail(template.Id);
            list[i] = template;
          }
        }

        var ret = ListTypes.Create<IGeneratedTemplateList>();
        foreach (var generatedTemplate in list)
        {
          ret.Add(generatedTemplate);
        }
        return ret;
      }
    }

    public IConceptList GetGlobalConceptForTemplate(int templateId)
    {
      var concepts = ListTypes.Create<IConceptList>();
      var cmd = CreateNamedCommand("GetGlobalConceptForTemplate");
      cmd.Parameters.AddWithValue("@templateId", templateId);
      using (var reader = ExecuteReader(cmd))
      {
        while (reader.Read())
        {
          var concept = new Concept();
          FillConcept(ref concept, reader);
          concepts.Add(concept);
        }
      }
      return concepts;
    }

    public IHostAuthenticationList GetHostAuthenticationList()
    {
      var cmd = CreateNamedCommand("GetHostAuthenticationList");

      using (var reader = ExecuteReader(cmd))
      {
        var ret = ListTypes.Create<IHostAuthenticationList>();
        while (reader.Read())
        {
          var item = new HostAuthentication
          {
            Uri = (string) reader[0],
            UserName = (string) (reader[1] == DBNull.Value ? null : reader[1]),
            Password = (string) (reader[2] == DBNull.Value ? null : reader[2])
          };
          ret.Add(item);
        }
        return ret;
      }
    }

    public int GetLastSavedInstanceIdForTemplate(int templateId)
    {
      using (var cmd = CreateNamedCommand("GetLastSavedInstanceIdForTemplate"))
      {
        cmd.Parameters.AddWithValue("@templateId", templateId);
        using (var reader = ExecuteReader(cmd))
        {
          if (reader.Read())
          {
            // Returns the DNR of the first row, so the query's ordering decides which instance
            // counts as last saved. -1 means the template has no saved instance.
            return ToInt32(reader["DNR"]);
          }
        }
      }
      return -1;
    }

    public virtual string GetMasterTemplate(int templateId)
    {
      Stopwatch watch = new Stopwatch();
      watch.Start();
      try
      {
        var templateControlLoadMethod = GetTemplateControlLoadMethod(templateId);
        // The load method selects the builder. "object" requires at least one
        // VARIANT_CONTROL_SCENES row and throws otherwise, "scene" uses the scene-based builder,
        // and any other value, including null, uses the old-style builder.
        if (templateControlLoadMethod == "object")
        {
          if (GetVariantControlScenesCountNoConcept(templateId) == 0)
          {
            throw new Exception("Transition logic template with no records in the VARIANT_CONTROL_SCENES table!");
          }
          return GetMasterTemplateFromVariantControlScenes(templateId);
        }

        if (templateControlLoadMethod == "scene")
        {
          return GetMasterTemplateForSceneBasedTemplate(templateId);
        }

        return GetMasterTemplateForOldStyleTemplate(templateId);
      }
      finally
      {
        watch.Stop();
        Console.WriteLine("******************* TIME: " + watch.ElapsedMilliseconds);
      }
    }

    public virtual string GetMSETemplateByExtId(int externalId)
    {
      var xmlOut = new XElement("entry", new XAttribute("name", "templates"));

      var variantInfo = GetVariantDetailsFromExternalId(externalId);
      var sceneInfos = GetSceneInfosForExternalId(externalId);

      // Each scene linked to the external id adds one template ref. Only when there are none does
      // the method fall back to finding a single control scene by path.
      if (sceneInfos.Any())
      {
        foreach (var scene in sceneInfos)
        {
          xmlOut.Add(new XElement("ref", "/external/pilotdb/templates/" + scene.Id));
        }
      }
      else
      {
        var searchScenePath = GetSceneNameWithoutPrefix(variantInfo.ScenePath, variantInfo.SceneName);
        var databaseScene = GetControlSceneFromScenePath(searchScenePath);
        if (databaseScene.Id != -1)
        {
          xmlOut.Add(new XElement("ref", "/external/pilotdb/templates/" + databaseScene.Id));
        }
        else
        {
          xmlOut.Add(new XAttribute("db_error",
            "control_scene not found. Searched for: " + searchScenePath));
          // Returns null when no control scene matches the stripped path, so callers must handle a
          // null result as well as XML.
          return null;
        }
      }

      // Only variants with a positive category get a viz_program attribute, and only when a
      // non-empty channel name is found.
      if (variantInfo.CategoryId > 0) // then it's also a channel template
      {
        var channelName = GetChannelName(variantInfo.TemplateId, variantInfo.ConceptId, variantInfo.Identity.Identifier);
        if (!string.IsNullOrEmpty(channelName))
        {
          xmlOut.Add(new XAttribute("viz_program", channelName));
        }
      }
      // continue_count always comes from the variant's StopPoints and is added on every successful
      // path.
      xmlOut.Add(new XAttribute("continue_count", variantInfo.StopPoints));
      return xmlOut.ToString();
    }

    public string GetMaterial(int templateId, int conceptId, int variantId)
    {
      // The lookup is keyed on the template, concept and variant ids together, and the scalar is
      // converted to a string.
      var cmd = CreateTcvCommand("GetMaterial", templateId, conceptId, variantId);
      return CastToString(ExecuteScalar(cmd));
    }

    public string GetMaterialPath(int conceptId)
    {
      var cmd = CreateNamedCommand("GetMaterialPath");
      cmd.Parameters.AddWithValue("@conceptId", conceptId);
      return CastToString(ExecuteScalar(cmd));
    }

    public ITemplateInfoList GetNewTemplates(int conceptId)
    {
      using (var cmd = CreateNamedCommand("GetNewTemplates"))
      {
        cmd.Parameters.AddWithValue("@conceptId", conceptId);
        // isTemplate is fixed to 1, so this query only ever returns template rows for the concept.
        cmd.Parameters.AddWithValue("@isTemplate", 1);
        using (var reader = ExecuteReader(cmd))
        {
          var ret = ListTypes.Create<ITemplateInfoList>();
          while (reader.Read())
          {
            var templateInfo = new TemplateInfo
            {
              Identity = {Identifier = ToInt32(reader["PID"]), Text = CastToString(reader["NAVN"])}
            };
            ret.Add(templateInfo);
          }

          return ret;
        }
      }
    }
  }
}

using System;
using System.Collections.Generic;
using System.IO;
using Npgsql;
using Selroto.GH.Importer.Library;
using Selroto.GH.SQL;
using Selroto.Tests.PilotDatabase;
using Xunit;

namespace Selroto.Tests.GHImporter
{
  /// <summary>
  /// The importer tests share static state (DataMigration's cancel flag, the integrity lists), so
  /// they run on their own.
  /// </summary>
  [CollectionDefinition("GH importer", DisableParallelization = true)]
  public class GhImporterCollection
  {
  }

  /// <summary>
  /// Two databases of their own (PilotDb): a Pilot database (Selroto's schema and a few rows) that the
  /// Oracle stand-in reads, and an empty one that the GH.SQL stand-in sets up as the GH store on
  /// first connect. Dropped on Dispose.
  /// </summary>
  public sealed class GhStores : IDisposable
  {
    /// <summary>
    /// Concepts 0 and 1, template 10001 (with info, controls, one concept and variant 2 in category
    /// 1 on channel 1), elements 1 (with form data and commands) and 2 (library), three parameters,
    /// sequences moved on. The Oracle schema names plakat_info's flag "template" (the importer's
    /// column map says so), where the PostgreSQL one says has_template.
    /// </summary>
    public const string PilotRows = @"
alter table plakat_info rename column has_template to template;
insert into vcp_parameters (name, value, description, xsdtype) values ('schema_version', '6.1.0', 'v', 'string'),
  ('ax_disable_dragdrop', 'y', 'd', 'boolean'), ('custom_param', 'x', 'Custom', 'string');
insert into konsept (kid, navn) values (0, 'Scenes and images'), (1, 'News');
insert into generated_templates (gid, navn, project, scene_name, guid) values (10001, 'Lower third', 'News', 'LowerThird', 'G-1');
insert into plakat_info (pid, navn, info, icon_no, used, template) values (10001, 'Lower third', 'info', 2, 1, 1);
insert into template_controls (gid, controls, template_xml) values (10001, '\x0102', '<t/>');
insert into plakat_variants (pid, kid, scene_path, used, variant) values (10001, 1, 'News/LowerThird', 1, 1);
insert into output_channel (channel_id, channel_name) values (1, 'A');
insert into category (category_id, category_name, channel_id) values (1, 'Sports', 1);
insert into variant (pid, kid, vid, name, everest_scene, category_id) values (10001, 1, 2, 'Default', 'LowerThird', 1);
insert into plakat_data (dnr, pid, konsept, variant, description, lib_template, content, saved_date)
  values (1, 10001, 1, 2, 'Element one', 0, 'c1', '2024-01-01 10:00'), (2, 10001, 1, 2, 'Library', 1, 'c2', '2024-03-01 10:00');
insert into plakat_data_struct (dnr, data) values (1, '\x0a0b');
insert into plakat_data_cmd (dnr, strdata) values (1, 'SET x');
select setval('seq_concept', 5), setval('seq_plakat_data', 2), setval('seq_gen_template_id', 10001), setval('seq_variant', 2);
";

    private readonly PilotDb pilot = new PilotDb(false);
    private readonly PilotDb gh = new PilotDb(false, false);

    public GhStores()
    {
      pilot.Exec(PilotRows);
      var pg = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("SELROTO_PG"));
      Gh = "Host=" + pg.Host + ";Port=" + pg.Port + ";Database=" + gh.Name + ";UserName=" + pg.Username;
    }

    /// <summary>
    /// The connect string of the Pilot database (for the Oracle stand-in).
    /// </summary>
    public string Oracle
    {
      get { return pilot.ConnectString; }
    }

    /// <summary>
    /// The GH connect string of the store.
    /// </summary>
    public string Gh { get; private set; }

    public ImporterSettings Settings(ImporterSettings.ImportMode mode)
    {
      return new ImporterSettings(Gh, Oracle, null, mode, false, Path.GetTempPath() + "/");
    }

    /// <summary>
    /// Runs SQL on the GH store itself, which a first GH connection sets up.
    /// </summary>
    public void GhExec(string sql)
    {
      using (var connection = new GhsqlConnection(Gh, "test"))
      {
        connection.Open();
      }
      gh.Exec(sql);
    }

    public object GhScalar(string sql)
    {
      return gh.Scalar(sql);
    }

    public void Dispose()
    {
      pilot.Dispose();
      gh.Dispose();
    }
  }

  /// <summary>
  /// The importer with its log kept in memory, and the status events it raised.
  /// </summary>
  public sealed class LoggingImporter : Importer
  {
    public readonly List<string> Lines = new List<string>();
    public readonly List<ImporterEvents.StatusEvent> Statuses = new List<ImporterEvents.StatusEvent>();

    public LoggingImporter()
    {
      UpdateStatusInfo += (sender, e) => Statuses.Add(e.GetStatusEvent());
    }

    public override void Log(string strToPrint, LogLevel lvl)
    {
      lock (Lines)
      {
        Lines.Add(strToPrint);
      }
    }
  }
}

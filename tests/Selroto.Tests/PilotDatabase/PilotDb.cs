/*
 * Builds a database of its own per test. The constructor creates it under a unique name through
 * the server's connection string, then runs the schema script from the test's base directory and
 * the seed rows. Dispose drops it again. Tests reach the database through Connect, the same
 * factory path the host uses. They use Exec and Scalar for raw SQL that sets up or inspects rows
 * directly. TestConfiguration hands the connect string to the factory under the DATABASE section.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Npgsql;
using Selroto.Pilot.Database;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Tests.PilotDatabase
{
  /// <summary>
  /// A database of its own on the PostgreSQL server that SELROTO_PG names (.ci/postgres starts one),
  /// loaded with the schema the main code ships and, optionally, a few rows. Dropped on Dispose.
  /// </summary>
  public sealed class PilotDb : IDisposable
  {
    /// <summary>
    /// Concept 0 (scenes and images), 1 News (used), 2 Old (unused); template 100 (scene based, in
    /// News, variant 1 with external id 500 in category Breaking on channel A, control scene
    /// Shows/Intro) and old-style template 200 (no concept); two data elements of template 100.
    /// </summary>
    public const string Seed = @"
insert into konsept (kid, navn, used, active) values (0, 'Scenes and images', 1, 1), (1, 'News', 1, 1), (2, 'Old', 0, 1);
insert into output_channel (channel_id, channel_name) values (1, 'A');
insert into category (category_id, category_name, channel_id) values (1, 'Breaking', 1);
insert into plakat_info (pid, navn, used, has_template) values (100, 'Lower third', 1, 1), (200, 'Old style', 1, 0);
insert into generated_templates (gid, navn, project, scene_name, live_update, guid, custom_logic)
  values (100, 'Lower third', 'Shows', 'Intro', 1, 'G-100', '<entry name=""logic""/>');
insert into template_controls (gid, controls, template_xml)
  values (100, 'abc'::bytea, '<element><entry name=""viz""><entry name=""load"">scene</entry></entry></element>');
insert into plakat_variants (pid, kid, scene_path, default_background, used, variant, thumbnail) values (100, 1, 'SCENE*Shows/', 'Bg', 1, 1, 'png'::bytea);
insert into variant (pid, kid, vid, name, everest_scene, used, externalid, stop_points, category_id, material)
  values (100, 1, 1, 'Default', 'Intro', 1, 500, 2, 1, 'M1');
insert into control_scenes (cid, scene_name, template_xml, background_scene, layer_name, layer_value)
  values (7, 'Shows/Intro', '<entry name=""scene""/>', 'Bg', 'main', '100');
insert into variant_control_scenes (template_id, concept_id, variant_id, cid) values (100, 1, 1, 7);
insert into plakat_data (dnr, pid, konsept, variant, description, status, lib_template, custom_stops, content, content_data, default_alternatives, saved_date)
  values (1, 100, 1, 1, 'First', 0, 0, -1, '<entry/>', '<entry name=""data""/>', '<entry name=""default_alternatives""><entry name=""concept"">News</entry><entry name=""variant"">Default</entry></entry>', '2024-01-01 10:00'),
         (2, 100, 1, 1, 'Second', 1, 0, 3, null, null, '<entry name=""default_alternatives""><entry name=""concept"">News</entry><entry name=""variant"">Default</entry></entry>', '2024-01-02 10:00');
insert into plakat_data_cmd (dnr, strdata) values (2, 'RENDERER SET');
insert into tag (id, name) values (1, 'Sport');
insert into tag_template (template_id, tag_id) values (100, 1);
insert into t_mse_playlist_xml (sid, description, content, saved_date) values (1, 'Morning', '<playlist/>', '2024-01-01');
insert into t_script_units (unitname, content, file_hash, created_by, modified_by) values ('util', 'x'::bytea, 'h'::bytea, 'me', 'me');
insert into t_template_scripts (template_id, unitname) values (100, 'util');
insert into vcp_parameters (name, value) values ('a', '1'), ('b', null);
insert into search_providers (id, name, uri, source, active) values (1, 'Images', 'http://127.0.0.1/s', 'configui', 'Y');
select setval('seq_concept', 2), setval('seq_plakat_data', 2), setval('seq_control_scene_id', 7), setval('seq_tag_id', 1),
  setval('seq_category_id', 1), setval('seq_output_channel_id', 1), setval('seq_playlist_id', 1), setval('seq_search_providers_id', 1);
";

    /// <summary>
    /// Without schema the database is left empty.
    /// </summary>
    public PilotDb(bool seed = true, bool schema = true)
    {
      // The server's connect string is taken from the environment, and no default is assumed.
      var server = Environment.GetEnvironmentVariable("SELROTO_PG");
      if (string.IsNullOrEmpty(server))
      {
        throw new InvalidOperationException("SELROTO_PG is not set: these tests need a PostgreSQL server (source .ci/postgres).");
      }
      // The "N" format gives 32 hex digits without hyphens, so the name is a valid unquoted
      // lowercase identifier.
      Name = "pilot_" + Guid.NewGuid().ToString("N");
      // Admin keeps the server's own database, because the new database is created and dropped
      // from a connection outside it.
      Admin = new NpgsqlConnectionStringBuilder(server).ConnectionString;
      Run(Admin, "create database " + Name);
      // Pooling is off, so closing a connection really ends its session and leaves no idle
      // sessions on the database that Dispose drops.
      ConnectString = new NpgsqlConnectionStringBuilder(server) { Database = Name, Pooling = false }.ConnectionString;
      if (schema)
      {
        // The whole script runs as one command text, so it may hold many statements.
        Run(ConnectString, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PilotSchema.pgsql")));
      }
      if (seed)
      {
        // The seed ends by setting each sequence to its largest seeded id, so the first row a
        // connection creates gets the next one, for example concept 3.
        Run(ConnectString, Seed);
      }
    }

    public string Name { get; private set; }
    public string Admin { get; private set; }
    public string ConnectString { get; private set; }

    /// <summary>
    /// Each read builds a new configuration holding only postgresql_connect, which the factory
    /// turns into a PostgresqlConnection.
    /// </summary>
    public IApplicationConfiguration Config
    {
      get { return new TestConfiguration { { "postgresql_connect", ConnectString } }; }
    }

    /// <summary>
    /// The connection the host gets from the factory for this database.
    /// </summary>
    public IDatabaseConnection Connect()
    {
      return DatabaseBoundaryFactory.CreateConnection(Config);
    }

    /// <summary>
    /// Uses its own connection, not the IDatabaseConnection, so it can change rows between calls of
    /// the code under test.
    /// </summary>
    public void Exec(string sql)
    {
      Run(ConnectString, sql);
    }

    /// <summary>
    /// Returns the first column of the first row. This is null when there are no rows and DBNull
    /// when the value is SQL null.
    /// </summary>
    public object Scalar(string sql)
    {
      using (var c = new NpgsqlConnection(ConnectString))
      {
        c.Open();
        using (var cmd = new NpgsqlCommand(sql, c))
        {
          return cmd.ExecuteScalar();
        }
      }
    }

    /// <summary>
    /// Encoding.ASCII turns any non-ASCII character into '?'. CopyFrom is given the byte count
    /// explicitly.
    /// </summary>
    public static IBlob Blob(string text)
    {
      var blob = new Blob();
      var bytes = Encoding.ASCII.GetBytes(text);
      blob.CopyFrom(bytes, bytes.Length);
      return blob;
    }

    /// <summary>
    /// The cast happens lazily, so an entry of another type throws InvalidCastException only when
    /// it is enumerated.
    /// </summary>
    public static IEnumerable<T> All<T>(object list)
    {
      return ((IEnumerable)list).Cast<T>();
    }

    public void Dispose()
    {
      // "if exists" lets a second Dispose pass. "with (force)" ends sessions still open on the
      // database so the drop is not refused.
      Run(Admin, "drop database if exists " + Name + " with (force)");
    }

    /// <summary>
    /// Opens and closes a fresh connection for each statement batch.
    /// </summary>
    private static void Run(string connectString, string sql)
    {
      using (var c = new NpgsqlConnection(connectString))
      {
        c.Open();
        using (var cmd = new NpgsqlCommand(sql, c))
        {
          cmd.ExecuteNonQuery();
        }
      }
    }
  }

  /// <summary>
  /// Application settings over a dictionary: the DATABASE section only.
  /// </summary>
  public sealed class TestConfiguration : Dictionary<string, string>, IApplicationConfiguration
  {
    public string GetString(string section, string key)
    {
      string value;
      // Any other section, or a missing key, gives null.
      return section == "DATABASE" && TryGetValue(key, out value) ? value : null;
    }
  }
}

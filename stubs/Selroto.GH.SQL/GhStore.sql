-- Stand-in for the GH server's SQL store of the Pilot tables, kept in a PostgreSQL database. The
-- connection runs this once on an empty database. Every table ends with the GH row id (last, so
-- positional INSERTs still line up); gh_catalog holds the GH ids of the tables and columns (the ids
-- the importer names are fixed, the others are made here); gh_server holds the server's state.
create table gh_catalog (id uuid primary key, table_name text not null, column_name text);
create table gh_server (key text primary key, value text);
insert into gh_server (key, value) values ('version', '3.8.0'), ('plt_lock', null), ('notifications', 'running');

create table concepts (concept_id bigint, concept_name text, used smallint, active smallint, default_material text,
  default_scene text, audit_date timestamp, gh_row_id uuid not null unique default gen_random_uuid());
create table control_scenes (control_scene_id bigint, scene_name text, description text, background_scene text,
  template_xml text, layer_name text, layer_value text, load_method text,
  gh_row_id uuid not null unique default gen_random_uuid());
create table tags (tag_id bigint, tag_name text, modified timestamp, gh_row_id uuid not null unique default gen_random_uuid());
create table script_units (unit_name text, content bytea, file_hash bytea, created_by text, created timestamp,
  modified_by text, modified timestamp, gh_row_id uuid not null unique default gen_random_uuid());
create table templates (template_id bigint, template_name text, scene_path text, scene_name text, live_update smallint,
  archive_id text, thumbnail bytea, created timestamp, created_by text, modified timestamp, modified_by text,
  custom_logic text, controls bytea, template_xml text, update_script text, update_uri text, run_mode smallint,
  info text, icon_no smallint, used smallint, has_template smallint,
  gh_row_id uuid not null unique default gen_random_uuid());
create table template_concepts (template_id bigint, concept_id bigint, scene_path text, default_background text,
  used smallint, has_variant smallint, thumbnail bytea, gh_row_id uuid not null unique default gen_random_uuid());
create table template_control_scenes (template_id bigint, control_scene_id bigint,
  gh_row_id uuid not null unique default gen_random_uuid());
create table template_updatescript_commands (template_id bigint, command_id bigint, timeout integer,
  gh_row_id uuid not null unique default gen_random_uuid());
create table template_scripts (template_id bigint, unit_name text, gh_row_id uuid not null unique default gen_random_uuid());
create table tag_templates (tag_id bigint, template_id bigint, gh_row_id uuid not null unique default gen_random_uuid());
create table output_channels (channel_id bigint, channel_name text, gh_row_id uuid not null unique default gen_random_uuid());
create table categories (category_id bigint, category_name text, channel_id bigint, created timestamp, created_by text,
  modified timestamp, modified_by text, gh_row_id uuid not null unique default gen_random_uuid());
create table variants (template_id bigint, concept_id bigint, variant_id bigint, scene_name text, variant_name text,
  used smallint, material text, external_id bigint, external_name text, stop_points integer, custom_commands text,
  custom_id integer, category_id bigint, modified timestamp, gh_row_id uuid not null unique default gen_random_uuid());
create table variant_control_scenes (template_id bigint, concept_id bigint, variant_id bigint, control_scene_id bigint,
  gh_row_id uuid not null unique default gen_random_uuid());
create table elements (element_id bigint, template_id bigint, concept_id bigint, gruppe integer, description text,
  modified timestamp, variant_id bigint, status smallint, lib_template smallint, custom_stops integer, content text,
  thumbnail bytea, thumbnail_modified timestamp, default_alternatives text, content_data text, form_data bytea,
  viz_commands text, gh_row_id uuid not null unique default gen_random_uuid());
create table element_thumbnails (element_id bigint, template_id bigint, concept_id bigint, variant_id bigint,
  thumbnail bytea, gh_row_id uuid not null unique default gen_random_uuid());
create table pre_authenticated_hosts (pre_authenticated_host_id bigint, uri text, username text, password text,
  gh_row_id uuid not null unique default gen_random_uuid());
create table search_providers (search_provider_id bigint, search_provider_name text, uri text, source text, active text,
  gh_row_id uuid not null unique default gen_random_uuid());
create table mse_playlists_xml (playlist_id bigint, description text, content text, modified timestamp,
  gh_row_id uuid not null unique default gen_random_uuid());
create table changelog (changelog_id bigint, resource_id bigint, resource_type text, change_type text, changed timestamp,
  changed_by text, gh_row_id uuid not null unique default gen_random_uuid());
create table vcp_parameters (name text, value text, description text, xsdtype text,
  gh_row_id uuid not null unique default gen_random_uuid());
create table sys_import_history (status integer, doneby text, updated timestamp, started timestamp,
  sourcedbconnection text, sourcedbschemaversion text, currentversion text,
  gh_row_id uuid not null unique default gen_random_uuid());

-- Sequences are tables with one row and one column, value (the last value handed out).
do $$
declare s text;
begin
  foreach s in array array['seq_category_id', 'seq_changelog_id', 'seq_concept_id', 'seq_control_scene_id',
    'seq_template_id', 'seq_mse_playlist_id', 'seq_output_channel_id', 'seq_element_id',
    'seq_pre_authenticated_host_id', 'seq_search_provider_id', 'seq_tag_id', 'seq_variant_id'] loop
    execute format('create table %I (value bigint not null, gh_row_id uuid not null unique default gen_random_uuid())', s);
    execute format('insert into %I (value) values (0)', s);
  end loop;
end $$;

insert into gh_catalog (id, table_name, column_name) values
  ('81D026DA-8BE5-4BCF-82739BD93CB121AC', 'changelog', null),
  ('9B7427B4-83DE-0245-88F24D6E6022484C', 'vcp_parameters', null),
  ('AFD14BCF-D70C-1646-AF09EA448CBF46AE', 'mse_playlists_xml', null),
  ('C91FB09B-01EC-2C4A-B30DAC0AC91CB9CD', 'search_providers', null),
  ('D0DD6B7B-0CEA-9F4D-9CDCA326BF2831CB', 'pre_authenticated_hosts', null),
  ('EC7B5FC7-15E7-534A-804D9B71F337F1C8', 'element_thumbnails', null),
  ('EB678DC0-7934-0844-8079AE12CFEAC765', 'elements', null),
  ('9D6E2B75-4A82-A445-B19AD9ED6D3E10AC', 'variant_control_scenes', null),
  ('A03B940E-BD7E-9D43-95A6FA1B34216747', 'variants', null),
  ('C74DA56C-B474-E347-97BA19FEFFF52DFC', 'categories', null),
  ('4F2D1F03-3190-0D42-B5A8D6FC989DB34A', 'output_channels', null),
  ('A6B93C5D-72BA-8D4E-BDEF716971624FDD', 'tag_templates', null),
  ('A8EDEE5E-A987-884D-973CFA8ACABEAD6B', 'template_scripts', null),
  ('A110927F-D3D2-D543-98082AB18FEA7297', 'template_updatescript_commands', null),
  ('A5909324-7CA2-7641-A8D67A3F653BA422', 'template_control_scenes', null),
  ('A705D954-49DE-2C4D-9BB44732F0263699', 'template_concepts', null),
  ('14C18955-2627-E341-918C0136B8276716', 'templates', null),
  ('AFD60D07-087D-F34E-8205989C660086CE', 'script_units', null),
  ('A78AE35A-4F7F-A341-95348B37869C9A6B', 'tags', null),
  ('9AD8F071-9FAF-4745-97C2023CCA5735A1', 'control_scenes', null),
  ('95A5222F-A0F9-CD42-A0CDCBF8C46C4D22', 'concepts', null),
  ('FF1256C3-8680-4401-A6A085044B1112E2', 'sys_import_history', 'status'),
  ('84EEFCBC-68BE-4D90-BC453E37DF37AE71', 'sys_import_history', 'updated'),
  ('9AEE0745-4D0F-A742-85216E6F65AA22F5', 'vcp_parameters', 'value'),
  ('9AD3207A-7086-1041-8DFBFCCC3D36A86D', 'vcp_parameters', 'description'),
  ('9AAA50F6-AE5B-3645-86E6C68FC6A6A08E', 'vcp_parameters', 'xsdtype'),
  ('9DFB2196-333A-6949-BFE6A0C57A930F94', 'variants', 'category_id'),
  ('A4B0549F-AC3B-B948-8CC343F64C4605F3', 'categories', 'channel_id');
insert into gh_catalog (id, table_name, column_name)
  select gen_random_uuid(), c.table_name, null from information_schema.columns c
  where c.table_schema = current_schema() and c.column_name = 'gh_row_id'
    and not exists (select 1 from gh_catalog g where g.table_name = c.table_name and g.column_name is null);
insert into gh_catalog (id, table_name, column_name)
  select gen_random_uuid(), c.table_name, c.column_name from information_schema.columns c
  where c.table_schema = current_schema() and c.column_name <> 'gh_row_id'
    and exists (select 1 from gh_catalog g where g.table_name = c.table_name and g.column_name is null)
    and not exists (select 1 from gh_catalog g where g.table_name = c.table_name and g.column_name = c.column_name);

-- [seq].NEXTVAL: the next value of a sequence table.
create function gh_nextval(seq text) returns bigint as $$
declare v bigint;
begin
  execute format('update %I set value = value + 1 returning value', seq) into v;
  return v;
end $$ language plpgsql;

-- HQL DEL: deletes the row with that GH row id from whichever table holds it.
create function gh_del(row_id uuid) returns integer as $$
declare t text; n integer;
begin
  for t in select table_name from gh_catalog where column_name is null loop
    execute format('delete from %I where gh_row_id = $1', t) using row_id;
    get diagnostics n = row_count;
    if n > 0 then
      return n;
    end if;
  end loop;
  return 0;
end $$ language plpgsql;

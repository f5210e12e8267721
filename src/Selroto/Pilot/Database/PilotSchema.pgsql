-- Pilot database schema for PostgreSQL: the tables, sequences and triggers the named queries in
-- PgQueries/ work on. Table and column names are those of the service data model (the EDMX in
-- ODataServerLib/Views/Container.cs). Run it on an empty database (psql -f, or one command).

create table konsept (
  kid integer not null,
  navn varchar(4000),
  used smallint default 1,
  active smallint default 1,
  default_material varchar(4000),
  default_scene varchar(4000),
  audit_date timestamp default localtimestamp,
  primary key (kid)
);

create table plakat_variants (
  pid integer not null,
  kid integer not null,
  scene_path varchar(4000),
  default_background varchar(4000),
  used smallint,
  variant smallint,
  thumbnail bytea,
  primary key (pid, kid)
);

create table plakat_data (
  dnr integer not null,
  pid integer not null,
  konsept integer not null,
  gruppe integer,
  description varchar(4000),
  saved_date timestamp default localtimestamp,
  variant integer not null,
  status smallint,
  lib_template smallint,
  custom_stops integer,
  content text,
  thumbnail bytea,
  default_alternatives text,
  content_data text,
  primary key (dnr)
);

create table plakat_info (
  pid integer not null,
  navn varchar(4000),
  info varchar(4000),
  icon_no smallint,
  used smallint,
  has_template smallint,
  primary key (pid)
);

create table variant (
  pid integer not null,
  kid integer not null,
  vid integer not null,
  everest_scene varchar(4000),
  name varchar(4000),
  used smallint,
  material varchar(4000),
  externalid integer,
  externalname varchar(4000),
  stop_points integer,
  customcommands text,
  custom_id integer,
  category_id smallint,
  primary key (pid, kid, vid)
);

create table category (
  category_id smallint not null,
  category_name varchar(4000),
  channel_id smallint,
  created timestamp default localtimestamp,
  created_by varchar(4000),
  modified timestamp,
  modified_by varchar(4000),
  primary key (category_id)
);

create table vcp_parameters (
  name varchar(4000),
  value varchar(4000),
  description varchar(4000),
  xsdtype varchar(4000),
  primary key (name)
);

create table changelog (
  change_id bigint not null,
  resource_id bigint not null,
  resource_type varchar(4000),
  change_type varchar(4000),
  changed timestamp default localtimestamp,
  changed_by varchar(4000),
  primary key (change_id)
);

create table t_script_units (
  unitname varchar(4000),
  content bytea,
  file_hash bytea,
  created_by varchar(4000),
  created_date timestamp default localtimestamp,
  modified_by varchar(4000),
  modified_date timestamp default localtimestamp,
  primary key (unitname)
);

create table t_mse_playlist_xml (
  sid integer not null,
  description varchar(4000),
  content text,
  saved_date timestamp default localtimestamp,
  primary key (sid)
);

create table pre_authenticated_hosts (
  id integer not null,
  uri varchar(4000),
  username varchar(4000),
  password varchar(4000),
  primary key (id)
);

create table search_providers (
  id integer not null,
  name varchar(4000),
  uri varchar(4000),
  source varchar(4000),
  active varchar(4000),
  primary key (id)
);

create table generated_templates (
  gid integer not null,
  navn varchar(4000),
  project varchar(4000),
  scene_name varchar(4000),
  live_update smallint,
  guid varchar(4000),
  thumbnail bytea,
  created timestamp default localtimestamp,
  created_by varchar(4000),
  modified timestamp default localtimestamp,
  modified_by varchar(4000),
  custom_logic text,
  primary key (gid)
);

create table template_controls (
  gid integer not null,
  controls bytea,
  template_xml text,
  primary key (gid)
);

create table template_control_scenes (
  gid integer not null,
  cid integer not null,
  primary key (gid, cid)
);

create table control_scenes (
  cid integer not null,
  scene_name varchar(4000),
  description varchar(4000),
  background_scene varchar(4000),
  template_xml text,
  layer_name varchar(4000),
  layer_value varchar(4000),
  load_method varchar(4000),
  primary key (cid)
);

create table template_updatescript (
  update_script text,
  template_id integer not null,
  modified_date timestamp default localtimestamp,
  update_uri varchar(4000),
  runmode smallint,
  primary key (template_id)
);

create table variant_control_scenes (
  template_id integer not null,
  concept_id integer not null,
  variant_id integer not null,
  cid integer not null,
  primary key (template_id, concept_id, variant_id, cid)
);

create table plakat_data_cmd (
  dnr integer not null,
  strdata text,
  primary key (dnr)
);

create table plakat_data_struct (
  dnr integer not null,
  data bytea,
  primary key (dnr)
);

create table plakat_stops (
  dnr integer not null,
  data bytea,
  primary key (dnr)
);

create table output_channel (
  channel_id smallint not null,
  channel_name varchar(4000),
  primary key (channel_id)
);

create table plakat_data_thumbnail_variants (
  dnr integer not null,
  pid integer,
  kid integer,
  vid integer,
  thumbnail bytea,
  primary key (dnr)
);

create table t_template_scripts (
  template_id integer not null,
  unitname varchar(4000),
  primary key (template_id, unitname)
);

create table tag (
  id integer not null,
  name varchar(4000),
  updated_date timestamp default localtimestamp,
  primary key (id)
);

create table tag_template (
  tag_id integer not null,
  template_id integer not null,
  primary key (template_id)
);

create table template_updatescript_command (
  template_id integer not null,
  command_id integer not null,
  timeout integer
);
-- Commands of template update scripts, by the fixed ids template_updatescript_command stores.
create table update_script_command (
  command_id integer not null primary key,
  command_name varchar(100) not null
);
insert into update_script_command (command_id, command_name) values
  (1, 'take'), (2, 'read'), (3, 'update'), (4, 'cue'), (5, 'take_with_update_interval');

-- Access rights: the sections and keys a user group has in a Pilot program.
create table t_access_group (
  accessid integer not null primary key,
  groupname varchar(100) not null
);
insert into t_access_group (accessid, groupname) values (1, 'GUEST'), (2, 'PILOT_ADMINISTRATOR'), (3, 'PILOT_SUPERUSER');

create table t_pilot_program (
  programid integer not null primary key,
  programname varchar(100) not null
);

create table t_group_access_rights (
  accessid integer not null,
  programid integer not null,
  section varchar(100) not null,
  skey varchar(100)
);

create sequence seq_concept start with 1;
create sequence seq_variant start with 2;
create sequence seq_plakat_data start with 1;
create sequence seq_gen_template_id start with 10000;
create sequence seq_control_scene_id start with 1;
create sequence seq_search_providers_id start with 1;
create sequence seq_tag_id start with 1;
create sequence pre_authenticated_hosts_seq start with 1;
create sequence seq_category_id start with 1;
create sequence seq_output_channel_id start with 1;
create sequence seq_playlist_id start with 1;
create sequence seq_changelog_id start with 1;

-- The changelog rows the database writes itself: data elements (e), templates (t), control
-- scenes (s) and the external ids of variants (x), with change type i, u or d.
create function changelog_write(resource bigint, resource_type varchar, change_type varchar) returns void as $$
begin
  insert into changelog (change_id, resource_id, resource_type, change_type, changed, changed_by)
  values (nextval('seq_changelog_id'), resource, resource_type, change_type, localtimestamp, current_user);
end;
$$ language plpgsql;

create function changelog_code(op text) returns varchar as $$
  select case op when 'INSERT' then 'i' when 'UPDATE' then 'u' else 'd' end;
$$ language sql;

create function plakat_data_changed() returns trigger as $$
begin
  perform changelog_write(case when tg_op = 'DELETE' then old.dnr else new.dnr end, 'e', changelog_code(tg_op));
  return null;
end;
$$ language plpgsql;
create trigger plakat_data_changelog after insert or update or delete on plakat_data
  for each row execute function plakat_data_changed();

create function generated_templates_changed() returns trigger as $$
begin
  perform changelog_write(case when tg_op = 'DELETE' then old.gid else new.gid end, 't', changelog_code(tg_op));
  return null;
end;
$$ language plpgsql;
create trigger generated_templates_changelog after insert or update or delete on generated_templates
  for each row execute function generated_templates_changed();

create function control_scenes_changed() returns trigger as $$
begin
  perform changelog_write(case when tg_op = 'DELETE' then old.cid else new.cid end, 's', changelog_code(tg_op));
  return null;
end;
$$ language plpgsql;
create trigger control_scenes_changelog after insert or update or delete on control_scenes
  for each row execute function control_scenes_changed();

create function variant_changed() returns trigger as $$
begin
  if tg_op <> 'INSERT' and old.externalid is not null then
    perform changelog_write(old.externalid, 'x', changelog_code(tg_op));
  elsif tg_op <> 'DELETE' and new.externalid is not null then
    perform changelog_write(new.externalid, 'x', changelog_code(tg_op));
  end if;
  return null;
end;
$$ language plpgsql;
create trigger variant_changelog after insert or update or delete on variant
  for each row execute function variant_changed();

-- Listeners (LISTEN changelog_updated) hear of every new changelog row.
create function changelog_notify() returns trigger as $$
begin
  perform pg_notify('changelog_updated', '');
  return null;
end;
$$ language plpgsql;
create trigger changelog_updated after insert on changelog
  for each statement execute function changelog_notify();

-- A transition logic template is valid when each of its variants has control scenes.
create function validate_tl_template(template integer) returns integer as $$
declare
  missing integer;
begin
  select count(*) into missing from variant v
  where v.pid = template
    and not exists (select 1 from variant_control_scenes s
                    where s.template_id = v.pid and s.concept_id = v.kid and s.variant_id = v.vid);
  if missing > 0 then
    raise exception 'Transition logic template % has % variant(s) without control scenes', template, missing;
  end if;
  return 0;
end;
$$ language plpgsql;

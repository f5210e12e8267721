insert into template_updatescript (template_id, update_script, update_uri, runmode, modified_date)
values (@templateId, @script, @uri, @runmode, localtimestamp)
on conflict (template_id) do update set update_script = excluded.update_script, update_uri = excluded.update_uri,
  runmode = excluded.runmode, modified_date = excluded.modified_date

insert into t_script_units (unitname, content, file_hash, created_by, created_date, modified_by, modified_date)
values (@unitname, @content, @hash, current_user, localtimestamp, current_user, localtimestamp)
on conflict (unitname) do update set content = excluded.content, file_hash = excluded.file_hash,
  modified_by = excluded.modified_by, modified_date = excluded.modified_date

insert into plakat_variants (pid, kid, scene_path, default_background, used, variant, thumbnail)
values (@templateid, @conceptid, @scenePath, @background, @used, 1, cast(@thumbnail as bytea))
on conflict (pid, kid) do update set scene_path = excluded.scene_path, default_background = excluded.default_background,
  used = excluded.used, thumbnail = excluded.thumbnail

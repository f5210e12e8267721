insert into plakat_variants (pid, kid, used, scene_path, default_background, variant)
values (@templateId, @conceptId, @used, @scenePath, @background, 1)
on conflict (pid, kid) do update set used = excluded.used, scene_path = excluded.scene_path,
  default_background = excluded.default_background

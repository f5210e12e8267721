insert into plakat_variants (pid, kid, scene_path, used, variant, thumbnail)
values (@templateId, @conceptId, @scenePath, 1, 1, cast(@thumbnail as bytea));
insert into variant (pid, kid, vid, everest_scene, name, used, stop_points)
values (@templateId, @conceptId, 1, @sceneName, 'Default', 1, -1)

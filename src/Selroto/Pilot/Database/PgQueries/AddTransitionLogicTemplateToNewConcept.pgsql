insert into plakat_variants (pid, kid, scene_path, used, variant) values (@templateId, @conceptId, @scenePath, 1, 1);
insert into variant (pid, kid, vid, everest_scene, name, used, category_id, stop_points)
values (@templateId, @conceptId, 1, @backgroundScene, 'Default', 1, cast(@categoryId as smallint), -1)

insert into template_control_scenes (gid, cid) values (@templateId, @controlSceneId) on conflict do nothing

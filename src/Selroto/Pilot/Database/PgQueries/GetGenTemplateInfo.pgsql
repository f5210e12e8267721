select navn, project, scene_name, live_update from generated_templates where gid = @templateId

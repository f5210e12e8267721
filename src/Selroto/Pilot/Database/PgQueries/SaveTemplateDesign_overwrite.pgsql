update generated_templates set navn = @name, project = @project, scene_name = @sceneName, live_update = @liveUpdate,
  custom_logic = @customLogic, modified = localtimestamp, modified_by = current_user
where gid = @templateId;
update template_controls set controls = @controls, template_xml = @templateXml where gid = @templateId;
update plakat_info set navn = @name, info = '', icon_no = 1, used = 1, has_template = 1 where pid = @templateId

insert into generated_templates (gid, navn, project, scene_name, live_update, guid, custom_logic, created, created_by,
  modified, modified_by)
values (@templateId, @name, @project, @sceneName, @liveUpdate, @guid, @customLogic, localtimestamp, current_user,
  localtimestamp, current_user);
insert into template_controls (gid, controls, template_xml) values (@templateId, @controls, @templateXml);
insert into plakat_info (pid, navn, info, icon_no, used, has_template) values (@templateId, @name, '', 1, 1, 1)

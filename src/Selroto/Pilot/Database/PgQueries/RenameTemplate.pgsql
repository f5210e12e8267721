update plakat_info set navn = @newTemplateName where pid = @templateId;
update generated_templates set navn = @newTemplateName, modified = localtimestamp, modified_by = current_user
where gid = @templateId

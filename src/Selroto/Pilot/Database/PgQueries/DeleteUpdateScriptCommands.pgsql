delete from template_updatescript_command where template_id = @templateId

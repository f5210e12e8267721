delete from template_updatescript where template_id = @templateId

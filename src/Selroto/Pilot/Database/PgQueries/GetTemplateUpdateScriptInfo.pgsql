select update_script, update_uri, runmode from template_updatescript where template_id = @templateId

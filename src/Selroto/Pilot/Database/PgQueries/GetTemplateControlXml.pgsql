select template_xml from template_controls where gid = @templateId

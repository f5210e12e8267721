select count(*) from template_controls where gid = @templateId and template_xml is not null and template_xml <> ''

delete from generated_templates where gid = @templateId

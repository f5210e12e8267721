delete from plakat_info where pid = @templateId

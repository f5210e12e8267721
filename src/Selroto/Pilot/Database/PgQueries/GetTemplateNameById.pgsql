select navn as NAVN from plakat_info where pid = @templateId

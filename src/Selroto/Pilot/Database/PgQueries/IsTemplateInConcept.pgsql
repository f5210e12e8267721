select count(*) from plakat_variants where pid = @templateId and kid = @conceptId

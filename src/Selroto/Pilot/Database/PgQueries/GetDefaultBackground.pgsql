select default_background from plakat_variants where pid = @templateId and kid = @conceptId

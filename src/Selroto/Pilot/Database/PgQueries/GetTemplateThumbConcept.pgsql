select thumbnail as THUMBNAIL from plakat_variants where pid = @templateId and kid = @conceptId

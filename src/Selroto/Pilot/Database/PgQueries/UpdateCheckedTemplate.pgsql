update plakat_variants set used = @active where pid = @templateId and kid = @conceptId

update plakat_variants set thumbnail = cast(@thumbnail as bytea) where pid = @templateId and kid = @conceptId

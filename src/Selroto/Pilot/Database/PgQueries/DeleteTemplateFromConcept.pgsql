delete from plakat_variants where kid = @conceptId and pid = @templateId

select thumbnail as THUMBNAIL from plakat_variants where pid = @templateId and thumbnail is not null order by kid limit 1

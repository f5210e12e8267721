update plakat_variants set thumbnail = cast(@thumbnail as bytea)
where pid = @templateId and (select count(*) from plakat_variants c where c.pid = @templateId) = 1

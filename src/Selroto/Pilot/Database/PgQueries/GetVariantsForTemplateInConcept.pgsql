select name, vid, used from variant
where pid = @templateId and kid = @conceptId and (@onlyUsed = 0 or used = 1)
order by vid

select count(*) from plakat_data
where (@templateId = -1 or pid = @templateId) and (@conceptId = -1 or konsept = @conceptId)
  and coalesce(lib_template, 0) <> 1 and saved_date < @savedBefore

with deleted as (
  delete from plakat_data
  where (@templateId = -1 or pid = @templateId) and (@conceptId = -1 or konsept = @conceptId)
    and coalesce(lib_template, 0) <> 1 and saved_date < @savedBefore
  returning dnr),
cmd as (delete from plakat_data_cmd where dnr in (select dnr from deleted)),
stops as (delete from plakat_stops where dnr in (select dnr from deleted))
delete from plakat_data_struct where dnr in (select dnr from deleted)

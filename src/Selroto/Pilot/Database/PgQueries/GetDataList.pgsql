select d.dnr, case when @getThumbnails = 1 then d.thumbnail end as thumbnail, d.pid, pi.navn, d.lib_template,
  d.saved_date, d.description, pi.has_template
from plakat_data d
join plakat_info pi on pi.pid = d.pid
join konsept k on k.kid = d.konsept
join plakat_variants pv on pv.pid = d.pid and pv.kid = d.konsept
join variant v on v.pid = d.pid and v.kid = d.konsept and v.vid = d.variant
where (@onlyNotFinished = 0 or d.status = 0)
  and (@onlyLibraryItems = 0 or d.lib_template = 1)
  and ((k.used = 1 and k.active = 1 and pi.used = 1 and pv.used = 1 and v.used = 1)
    or (@templateId = -1 and @conceptId = -1 and d.pid = 12))
  and (@templateId = -1 or d.pid = @templateId)
  and (@conceptId = -1 or d.konsept = @conceptId)
  and (case when @numberOfDays > 0 then d.saved_date >= localtimestamp - make_interval(days => @numberOfDays)
            when @last24Hours = 1 then d.saved_date >= localtimestamp - interval '1 day'
            when @useDates = 1 then cast(d.saved_date as date) between cast(@startDate as date) and cast(@endDate as date)
            else true end)
-- order by d.saved_date desc, d.dnr desc --#if orderByDate
-- order by d.description, d.dnr --#if !orderByDate

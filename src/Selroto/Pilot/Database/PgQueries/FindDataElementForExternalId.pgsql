select d.dnr as DNR
from plakat_data d
join variant v on v.pid = d.pid and v.kid = d.konsept and v.vid = d.variant
where v.externalid = @externalId
-- and upper(d.description) = @dataName --#if ignoreCase
-- and d.description = @dataName --#if !ignoreCase
order by d.saved_date desc
limit 1

select cast(pi.pid as bigint), pi.navn, pv.thumbnail
from plakat_info pi
join plakat_variants pv on pv.pid = pi.pid
where pv.kid = @conceptId and (@generatedOnly = 0 or pi.has_template = 1)
order by pi.navn collate "C", pi.pid

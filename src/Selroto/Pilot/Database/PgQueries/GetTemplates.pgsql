select pi.pid as PID, pi.navn as NAVN, pv.used as USED
from plakat_variants pv
join plakat_info pi on pi.pid = pv.pid
where pv.kid = @conceptId
order by pi.navn collate "C", pi.pid

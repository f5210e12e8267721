select pi.pid as PID, pi.navn as NAVN
from plakat_info pi
where pi.has_template = @isTemplate
  and not exists (select 1 from plakat_variants pv where pv.pid = pi.pid and pv.kid = @conceptId)
order by pi.navn collate "C"

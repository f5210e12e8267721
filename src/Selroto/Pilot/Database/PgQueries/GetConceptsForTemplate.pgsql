select k.navn, k.kid
from plakat_variants pv
join konsept k on k.kid = pv.kid
where pv.pid = @templateId and (@onlyGetUsed = 0 or (pv.used = 1 and k.used = 1))
order by k.navn collate "C"

select pi.pid as PID, pi.navn as NAVN
from t_template_scripts s
join plakat_info pi on pi.pid = s.template_id
where s.unitname = @unitName
order by pi.navn collate "C"

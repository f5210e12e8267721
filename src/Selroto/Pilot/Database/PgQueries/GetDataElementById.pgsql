select pi.navn, d.pid, pi.has_template, d.saved_date, d.description, d.lib_template
from plakat_data d
left join plakat_info pi on pi.pid = d.pid
where d.dnr = @dataNumber

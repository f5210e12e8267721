select d.dnr as DNR, d.description as DESCRIPTION
from plakat_data d
join t_template_scripts s on s.template_id = d.pid
where s.unitname = @unitName
order by d.dnr

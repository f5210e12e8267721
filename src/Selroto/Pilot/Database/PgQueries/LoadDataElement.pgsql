select pi.navn, d.pid, d.konsept, d.variant, d.description, d.saved_date, d.status, d.lib_template, d.custom_stops,
  d.content, cmd.strdata, v.stop_points, v.customcommands, g.live_update
from plakat_data d
left join plakat_info pi on pi.pid = d.pid
left join generated_templates g on g.gid = d.pid
left join variant v on v.pid = d.pid and v.kid = d.konsept and v.vid = d.variant
left join plakat_data_cmd cmd on cmd.dnr = d.dnr
where d.dnr = @dataNumber

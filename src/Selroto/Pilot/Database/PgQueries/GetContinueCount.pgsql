select d.custom_stops, v.stop_points
from plakat_data d
left join variant v on v.pid = d.pid and v.kid = d.konsept and v.vid = d.variant
where d.dnr = @dataNumber

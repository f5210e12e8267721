select d.dnr as INSTANCE_ID, d.pid as PID, d.description as DESCRIPTION, c.category_name as CATEGORY_NAME,
  o.channel_name as CHANNEL_NAME, d.custom_stops as CUSTOM_STOPS, v.stop_points as STOP_POINTS,
  pi.navn as TEMPLATE_NAME, coalesce(g.live_update, 0) as LIVE_UPDATE, d.status as STATUS,
  d.content as CONTENT, d.content_data as CONTENT_DATA, cmd.strdata as STRDATA, d.default_alternatives
from plakat_data d
left join plakat_info pi on pi.pid = d.pid
left join generated_templates g on g.gid = d.pid
left join variant v on v.pid = d.pid and v.kid = d.konsept and v.vid = d.variant
left join category c on c.category_id = v.category_id
left join output_channel o on o.channel_id = c.channel_id
left join plakat_data_cmd cmd on cmd.dnr = d.dnr
where d.dnr = @elementId

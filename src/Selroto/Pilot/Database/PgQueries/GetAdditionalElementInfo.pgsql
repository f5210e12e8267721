select k.navn as CONCEPT_NAME, v.name as VARIANT_NAME, c.category_name as CATEGORY_NAME,
  o.channel_name as CHANNEL_NAME, g.navn as TEMPLATE_NAME
from plakat_data d
join konsept k on k.kid = d.konsept
join variant v on v.pid = d.pid and v.kid = d.konsept and v.vid = d.variant
join generated_templates g on g.gid = d.pid
left join category c on c.category_id = coalesce(v.category_id, 0)
left join output_channel o on c.category_id is not null and o.channel_id = coalesce(c.channel_id, 0)
where d.dnr = @dataNumber

select pi.navn as NAME, d.pid as PID, pi.has_template as TEMPLATE, d.saved_date as SAVED_DATE,
  d.description as DESCRIPTION, d.lib_template as LIB_TEMPLATE, d.content as CONTENT,
  k.navn as CONCEPT_NAME, v.name as VARIANT_NAME
from plakat_data d
left join plakat_info pi on pi.pid = d.pid
left join konsept k on k.kid = d.konsept
left join variant v on v.pid = d.pid and v.kid = d.konsept and v.vid = d.variant
where d.dnr = @instanceId

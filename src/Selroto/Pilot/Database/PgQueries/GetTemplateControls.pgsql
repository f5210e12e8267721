select tc.controls, coalesce(g.modified, localtimestamp)
from template_controls tc
left join generated_templates g on g.gid = tc.gid
where tc.gid = @templateId

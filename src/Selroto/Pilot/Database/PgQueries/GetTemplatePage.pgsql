select cs.template_xml, cs.cid
from template_control_scenes t
join control_scenes cs on cs.cid = t.cid
where t.gid = @templateId
order by cs.cid

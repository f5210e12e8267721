select cs.layer_name as LAYER_NAME, cs.layer_value as LAYER_VALUE
from control_scenes cs
where cs.cid in (select cid from template_control_scenes where gid = @templateId
                 union select cid from variant_control_scenes where template_id = @templateId)
order by cs.cid

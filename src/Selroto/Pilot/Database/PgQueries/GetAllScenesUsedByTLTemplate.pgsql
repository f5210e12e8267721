select cs.scene_name
from variant_control_scenes vcs
join control_scenes cs on cs.cid = vcs.cid
where vcs.template_id = @templateId
order by vcs.concept_id, vcs.variant_id, cs.cid

select cs.background_scene
from variant_control_scenes vcs
join control_scenes cs on cs.cid = vcs.cid
where vcs.template_id = @templateId and vcs.concept_id = @conceptId and vcs.variant_id = @variantId
order by cs.cid
limit 1

select vcs.variant_id as VARIANT_ID, cs.cid as CID, cs.scene_name as SCENE_NAME, cs.template_xml as TEMPLATE_XML,
  cs.background_scene as BACKGROUND_SCENE
from variant_control_scenes vcs
join control_scenes cs on cs.cid = vcs.cid
where vcs.template_id = @templateId and vcs.concept_id = @conceptId
order by vcs.variant_id, cs.cid

select cs.cid as CID, k.navn as CONCEPT_NAME, v.name as VARIANT_NAME, k.kid as CONCEPT_VALUE, v.vid as VARIANT_VALUE,
  cs.template_xml as TEMPLATE_XML, cs.layer_name as LAYER_NAME, cs.layer_value as LAYER_VALUE
from variant_control_scenes vcs
join konsept k on k.kid = vcs.concept_id
join variant v on v.pid = vcs.template_id and v.kid = vcs.concept_id and v.vid = vcs.variant_id
join control_scenes cs on cs.cid = vcs.cid
where vcs.template_id = @templateId
order by k.kid, v.vid, cs.cid

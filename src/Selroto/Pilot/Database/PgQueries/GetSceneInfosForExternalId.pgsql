select cs.cid as CID, k.navn as CONCEPT_NAME, v.name as VARIANT_NAME, k.kid as CONCEPT_VALUE, v.vid as VARIANT_VALUE,
  cs.template_xml as TEMPLATE_XML, cs.layer_name as LAYER_NAME, cs.layer_value as LAYER_VALUE
from variant v
join konsept k on k.kid = v.kid
join variant_control_scenes vcs on vcs.template_id = v.pid and vcs.concept_id = v.kid and vcs.variant_id = v.vid
join control_scenes cs on cs.cid = vcs.cid
where v.externalid = @externalId
order by cs.cid

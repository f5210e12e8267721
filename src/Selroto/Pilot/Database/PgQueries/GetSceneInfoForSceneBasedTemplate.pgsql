select cs.cid as CID, k.navn as CONCEPT_NAME, v.name as VARIANT_NAME, k.kid as CONCEPT_VALUE, v.vid as VARIANT_VALUE,
  cs.template_xml as TEMPLATE_XML, cs.layer_name as LAYER_NAME, cs.layer_value as LAYER_VALUE
from plakat_variants pv
join konsept k on k.kid = pv.kid
join variant v on v.pid = pv.pid and v.kid = pv.kid
join control_scenes cs on cs.scene_name = regexp_replace(case when right(pv.scene_path, 1) = '/' then pv.scene_path || v.everest_scene
    else pv.scene_path || '/' || v.everest_scene end, '^SCENE\*', '', 'i')
where pv.pid = @templateId
order by k.kid, v.vid, cs.cid

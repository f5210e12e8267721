select cs.cid as CID, cs.scene_name as SCENE_NAME, cs.template_xml as TEMPLATE_XML, cs.background_scene as BACKGROUND_SCENE
from template_control_scenes t
join control_scenes cs on cs.cid = t.cid
where t.gid = @templateId
order by cs.cid

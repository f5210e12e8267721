select cid as CID, scene_name as SCENE_NAME, template_xml as TEMPLATE_XML, background_scene as BACKGROUND_SCENE
from control_scenes where scene_name = @sceneName
order by cid

select g.project as PROJECT, g.scene_name as SCENE_NAME, tc.controls as CONTROLS, g.custom_logic as CUSTOM_LOGIC
from generated_templates g
left join template_controls tc on tc.gid = g.gid
where g.gid = @templateId

select navn as NAVN, project as PROJECT, scene_name as SCENE_NAME, live_update as LIVE_UPDATE, guid as GUID,
  created as CREATED, modified as MODIFIED, created_by as CREATED_BY, modified_by as MODIFIED_BY, custom_logic as CUSTOM_LOGIC
from generated_templates where gid = @templateId

select g.gid as GID, g.navn as NAVN, g.project as PROJECT, g.scene_name as SCENE_NAME, g.live_update as LIVE_UPDATE,
  g.guid as GUID, g.created as CREATED, g.created_by as CREATED_BY, coalesce(octet_length(tc.controls), 0) as LENGTH,
  g.modified as MODIFIED, g.modified_by as MODIFIED_BY
from generated_templates g
left join template_controls tc on tc.gid = g.gid
order by g.navn collate "C", g.gid

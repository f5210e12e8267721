insert into variant (pid, kid, vid, everest_scene, name, used, material, stop_points, customcommands, custom_id, category_id)
select pid, @destinationConceptId, vid, everest_scene, name, used, material, stop_points, customcommands, custom_id, category_id
from variant where pid = @templateId and kid = @sourceConceptId
order by vid
limit 1

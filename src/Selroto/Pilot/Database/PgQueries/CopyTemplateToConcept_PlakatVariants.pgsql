insert into plakat_variants (pid, kid, default_background, scene_path, used, variant)
select pid, @destinationConceptId, default_background, scene_path, used, variant
from plakat_variants where pid = @templateId and kid = @sourceConceptId
limit 1

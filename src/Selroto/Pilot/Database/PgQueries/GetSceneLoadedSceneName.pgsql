select pv.scene_path, v.everest_scene
from plakat_variants pv
join variant v on v.pid = pv.pid and v.kid = pv.kid
where pv.pid = @templateId and pv.kid = @conceptId and v.vid = @variantId

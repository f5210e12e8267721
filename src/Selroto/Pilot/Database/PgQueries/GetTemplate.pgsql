select pid as PID, kid as KID, scene_path as SCENE_PATH, default_background as DEFAULT_BACKGROUND, used as USED,
  thumbnail as THUMBNAIL
from plakat_variants where pid = @templateId and kid = @conceptId

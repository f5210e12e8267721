select kid as KID, navn as NAVN, used as USED, active as ACTIVE, default_material as DEFAULT_MATERIAL,
  default_scene as DEFAULT_SCENE, audit_date as AUDIT_DATE
from konsept where kid = @conceptId

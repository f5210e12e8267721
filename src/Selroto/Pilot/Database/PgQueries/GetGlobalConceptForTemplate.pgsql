select k.kid as KID, k.navn as NAVN, k.used as USED, k.active as ACTIVE, k.default_material as DEFAULT_MATERIAL,
  k.default_scene as DEFAULT_SCENE, k.audit_date as AUDIT_DATE
from konsept k
where k.active = 1 and exists (select 1 from plakat_variants pv where pv.pid = @templateId and pv.kid = k.kid)
order by k.navn collate "C"

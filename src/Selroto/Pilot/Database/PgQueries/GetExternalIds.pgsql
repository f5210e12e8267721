select v.vid as VID, v.name as NAME, v.pid as PID, v.kid as KID, v.used as USED, v.everest_scene as EVEREST_SCENE,
  pv.scene_path as SCENE_PATH, v.externalid as EXTERNALID, v.externalname as EXTERNALNAME, v.stop_points as STOP_POINTS,
  v.customcommands as CUSTOMCOMMANDS, v.custom_id as CUSTOM_ID, v.category_id as CATEGORY_ID, v.material as MATERIAL, k.navn as CONCEPTNAME
from variant v
left join plakat_variants pv on pv.pid = v.pid and pv.kid = v.kid
join konsept k on k.kid = v.kid
where v.externalid is not null
order by v.externalid

select xmlelement(name element, xmlattributes(pi.pid as name, pi.navn as description),
  xmlelement(name entry, xmlattributes('required_alternatives' as name), xmlelement(name entry, xmlattributes('concept' as name))),
  xmlelement(name entry, xmlattributes('layers' as name),
    xmlelement(name one_of, (
      select xmlagg(xmlelement(name ref, xmlattributes(k.navn as concept, v.name as variant),
        '/external/pilotdb/templates/' || cs.cid) order by k.kid, v.vid)
      from plakat_variants pv
      join konsept k on k.kid = pv.kid
      join variant v on v.pid = pv.pid and v.kid = pv.kid
      join control_scenes cs on cs.scene_name = regexp_replace(case when right(pv.scene_path, 1) = '/' then pv.scene_path || v.everest_scene
    else pv.scene_path || '/' || v.everest_scene end, '^SCENE\*', '', 'i')
      where pv.pid = pi.pid)))) :: text
from plakat_info pi
where pi.pid = @templateId
  and not exists (
    select 1 from plakat_variants pv
    join variant v on v.pid = pv.pid and v.kid = pv.kid
    where pv.pid = pi.pid
      and (select count(*) from control_scenes cs where cs.scene_name = regexp_replace(case when right(pv.scene_path, 1) = '/' then pv.scene_path || v.everest_scene
    else pv.scene_path || '/' || v.everest_scene end, '^SCENE\*', '', 'i')) <> 1)

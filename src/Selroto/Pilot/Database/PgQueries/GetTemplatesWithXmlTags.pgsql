select g.gid as ID, g.navn as NAME, g.modified as MODIFIED,
  xmlelement(name "TAGS", (select xmlagg(xmlelement(name "TAG", t.name)) from tag_template tt join tag t on t.id = tt.tag_id
    where tt.template_id = g.gid)) :: text as TAGS_XML,
  case when tc.template_xml is not null and xml_is_well_formed_document(tc.template_xml)
    and (xpath('/element/entry[@name="viz"]/entry[@name="load"]/text()', cast(tc.template_xml as xml)))[1] :: text = 'object'
    then 1 else 0 end as CONTROL_OBJECT_BASED,
  case when exists (select 1 from template_updatescript u where u.template_id = g.gid) then 1 else 0 end as HAS_UPDATESCRIPT
from generated_templates g
left join template_controls tc on tc.gid = g.gid
where exists (select 1 from plakat_variants pv where pv.pid = g.gid and pv.kid = @conceptId)
order by g.navn collate "C", g.gid

insert into t_template_scripts (template_id, unitname) values (@templateId, @unitName) on conflict do nothing

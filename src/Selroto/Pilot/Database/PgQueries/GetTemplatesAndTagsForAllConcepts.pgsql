select pi.pid as Identity_Identifier, pi.navn as Identity_Text, coalesce(t.id, -1) as Tag_Identifier, t.name as Tag_Text
from plakat_info pi
left join tag_template tt on tt.template_id = pi.pid
left join tag t on t.id = tt.tag_id
where (@generatedOnly = 0 or pi.has_template = 1)
order by pi.navn collate "C", pi.pid

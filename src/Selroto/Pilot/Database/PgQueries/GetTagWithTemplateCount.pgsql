select t.id, t.name, (select count(*) from tag_template tt where tt.tag_id = t.id) as template_count, t.updated_date
from tag t
where cast(t.id as text) = @tagId

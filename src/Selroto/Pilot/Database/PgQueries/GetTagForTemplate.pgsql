select t.name as NAME, t.id as ID from tag_template tt join tag t on t.id = tt.tag_id where tt.template_id = @templateId

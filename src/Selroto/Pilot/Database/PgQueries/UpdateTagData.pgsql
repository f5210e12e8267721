delete from tag_template where template_id = @templateId;
insert into tag_template (template_id, tag_id) select @templateId, id from tag where id = @tagId

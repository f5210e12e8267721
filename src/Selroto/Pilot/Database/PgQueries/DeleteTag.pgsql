delete from tag_template where tag_id = @id;
delete from tag where id = @id

update tag set name = @name, updated_date = localtimestamp where id = @tagId

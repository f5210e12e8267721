delete from search_providers where id = @id

select id from search_providers where source = @source

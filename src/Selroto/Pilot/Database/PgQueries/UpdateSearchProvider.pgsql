update search_providers set uri = @uri, name = @name, source = @source, active = @active where id = @id

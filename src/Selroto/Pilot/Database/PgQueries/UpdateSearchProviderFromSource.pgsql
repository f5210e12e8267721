update search_providers set uri = @uri where source = @source

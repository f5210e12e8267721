select name, uri from search_providers order by name collate "C"

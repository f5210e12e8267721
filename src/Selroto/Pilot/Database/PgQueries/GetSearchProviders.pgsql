select id as ID, name as NAME, uri as URI, source as SOURCE, active as ACTIVE from search_providers order by id

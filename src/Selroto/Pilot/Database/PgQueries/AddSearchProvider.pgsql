insert into search_providers (id, name, uri, source, active)
values (nextval('seq_search_providers_id'), @name, @uri, @source, @active)

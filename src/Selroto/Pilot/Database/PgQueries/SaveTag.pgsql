insert into tag (id, name, updated_date) values (nextval('seq_tag_id'), @tagName, localtimestamp) returning id

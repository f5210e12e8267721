with found as (select id from tag where name = @name),
inserted as (
  insert into tag (id, name, updated_date) select nextval('seq_tag_id'), @name, localtimestamp
  where not exists (select 1 from found)
  returning id)
select id from found union all select id from inserted
limit 1

insert into category (category_id, category_name, channel_id, created, created_by, modified, modified_by)
values (nextval('seq_category_id'), @categoryName, cast(@channelId as smallint), localtimestamp, current_user, localtimestamp, current_user)

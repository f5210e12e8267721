insert into t_mse_playlist_xml (sid, description, content, saved_date)
values (nextval('seq_playlist_id'), @description, @content, localtimestamp)
returning sid

update t_mse_playlist_xml set description = @description, content = @content, saved_date = localtimestamp
where sid = @playlistId

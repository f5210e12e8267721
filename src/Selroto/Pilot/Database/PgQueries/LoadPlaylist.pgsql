select description, content, saved_date from t_mse_playlist_xml where sid = @playlistId

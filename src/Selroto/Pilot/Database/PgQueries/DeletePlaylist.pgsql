delete from t_mse_playlist_xml where sid = @playlistId

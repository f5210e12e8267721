select sid, description, saved_date from t_mse_playlist_xml order by sid

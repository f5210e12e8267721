update t_script_units set content = @content, file_hash = @hash, modified_by = current_user, modified_date = localtimestamp
where unitname = @unitname

select character_maximum_length from information_schema.columns
where table_schema = current_schema() and table_name = 'plakat_data' and column_name = 'description'

select count(*) from information_schema.columns
where table_schema = current_schema() and table_name = 'generated_templates' and column_name = 'guid'

select cast(current_schema() as text)

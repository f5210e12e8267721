select unitname, content, file_hash, created_by, created_date, modified_by, modified_date
from t_script_units
where cast(@unitName as varchar) is null or unitname = @unitName
order by unitname collate "C"

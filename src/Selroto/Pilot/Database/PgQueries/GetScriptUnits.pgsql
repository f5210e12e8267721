select unitname as UNITNAME, created_date as CREATED_DATE, created_by as CREATED_BY, modified_date as MODIFIED_DATE,
  modified_by as MODIFIED_BY
from t_script_units
order by unitname collate "C"

select u.unitname as UNITNAME, u.content as CONTENT, u.file_hash as FILE_HASH, u.created_date as CREATED_DATE,
  u.created_by as CREATED_BY, u.modified_date as MODIFIED_DATE, u.modified_by as MODIFIED_BY
from t_template_scripts s
join t_script_units u on u.unitname = s.unitname
where s.template_id = @templateId
order by u.unitname collate "C"

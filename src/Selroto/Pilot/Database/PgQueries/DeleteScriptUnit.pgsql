delete from t_template_scripts where unitname = @unitName;
delete from t_script_units where unitname = @unitName

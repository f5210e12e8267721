delete from t_template_scripts where template_id = @templateId

select count(distinct concept_id) from variant_control_scenes where template_id = @templateId

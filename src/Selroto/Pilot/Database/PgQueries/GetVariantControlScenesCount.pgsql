select count(*) from variant_control_scenes where template_id = @templateId and concept_id = @conceptId

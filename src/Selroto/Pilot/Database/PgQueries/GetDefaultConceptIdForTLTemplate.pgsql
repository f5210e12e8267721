select concept_id as Id from variant_control_scenes where template_id = @templateId order by concept_id limit 1

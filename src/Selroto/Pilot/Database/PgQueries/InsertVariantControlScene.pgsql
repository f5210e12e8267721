insert into variant_control_scenes (template_id, concept_id, variant_id, cid)
values (@templateId, @conceptId, @variantId, @controlSceneId) on conflict do nothing

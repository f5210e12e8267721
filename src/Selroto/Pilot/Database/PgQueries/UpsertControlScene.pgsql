with updated as (
  update control_scenes set template_xml = @xml, background_scene = @backgroundScene, layer_name = @layerName,
    layer_value = @layerValue, load_method = @loadMethod
  where scene_name = @sceneName
  returning cid),
inserted as (
  insert into control_scenes (cid, scene_name, template_xml, background_scene, layer_name, layer_value, load_method)
  select nextval('seq_control_scene_id'), @sceneName, @xml, @backgroundScene, @layerName, @layerValue, @loadMethod
  where not exists (select 1 from updated)
  returning cid)
select cid from updated union all select cid from inserted

insert into variant (pid, kid, vid, everest_scene, name, used, externalid, externalname, stop_points,
-- custom_id, --#if customId
  customcommands, category_id)
values (@templateId, @conceptId, @variantId, @sceneName, @variantName, @used, cast(@externalId as integer), @externalName,
  cast(@stopPoints as integer),
-- @customId, --#if customId
  @customCommands, cast(@category_id as smallint))

update variant set
  everest_scene = @sceneName,
  name = @variantName,
  used = @used,
  externalid = cast(@externalId as integer),
  externalname = @externalName,
  stop_points = @stopPoints,
-- custom_id = @customId, --#if customId
-- category_id = cast(@categoryId as smallint), --#if categoryId
  customcommands = @customCommands
where pid = @templateId and kid = @conceptId and vid = @variantId

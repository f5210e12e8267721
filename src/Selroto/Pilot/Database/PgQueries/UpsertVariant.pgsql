with updated as (
  update variant set everest_scene = @sceneName, used = @used, externalid = cast(@externalId as integer),
    externalname = @externalName, stop_points = cast(@stopPoints as integer),
-- custom_id = cast(@customId as integer), --#if customId
    customcommands = @customCommands, category_id = cast(@category_id as smallint)
  where pid = @templateId and kid = @conceptId and upper(name) = upper(@variantName)
  returning vid),
inserted as (
  insert into variant (pid, kid, vid, everest_scene, name, used, externalid, externalname, stop_points,
-- custom_id, --#if customId
    customcommands, category_id)
  select @templateId, @conceptId, @variantId, @sceneName, @variantName, @used, cast(@externalId as integer), @externalName,
    cast(@stopPoints as integer),
-- cast(@customId as integer), --#if customId
    @customCommands, cast(@category_id as smallint)
  where not exists (select 1 from updated)
  returning vid)
select vid from updated union all select vid from inserted

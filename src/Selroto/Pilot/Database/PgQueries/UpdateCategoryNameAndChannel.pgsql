update category set category_name = @categoryName, channel_id = cast(@channelId as smallint), modified = localtimestamp,
  modified_by = current_user
where category_id = @categoryId

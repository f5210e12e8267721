select category_id, category_name, coalesce(channel_id, 0) from category where category_name = @name

update category set category_name = @categoryName, modified = localtimestamp, modified_by = current_user
where category_id = @categoryId

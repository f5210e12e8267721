delete from category where category_id = @categoryId

select category_id as CATEGORY_ID, category_name as CATEGORY_NAME, coalesce(channel_id, 0) as CHANNEL_ID
from category
order by upper(category_name) collate "C"

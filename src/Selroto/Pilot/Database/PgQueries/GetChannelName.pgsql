select o.channel_name
from variant v
join category c on c.category_id = v.category_id
join output_channel o on o.channel_id = c.channel_id
where v.pid = @templateId and v.kid = @conceptId and v.vid = @variantId

select channel_id as CHANNEL_ID, channel_name as CHANNEL_NAME
from output_channel
order by upper(channel_name) collate "C"

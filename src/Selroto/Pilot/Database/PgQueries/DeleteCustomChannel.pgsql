delete from output_channel where channel_id = @channelId;
update category set channel_id = 0 where channel_id = @channelId

update output_channel set channel_name = @channelName where channel_id = @channelId

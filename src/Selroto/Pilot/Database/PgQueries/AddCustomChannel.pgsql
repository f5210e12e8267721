insert into output_channel (channel_id, channel_name) values (nextval('seq_output_channel_id'), @channelName)

insert into template_updatescript_command (template_id, command_id, timeout)
select @templateId, command_id, @timeout from update_script_command where command_name = @command

select c.command_name as COMMAND_NAME, t.timeout as TIMEOUT
from template_updatescript_command t
join update_script_command c on c.command_id = t.command_id
where t.template_id = @templateId

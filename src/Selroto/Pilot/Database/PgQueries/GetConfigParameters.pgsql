select name, value from vcp_parameters order by name collate "C"

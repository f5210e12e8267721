delete from vcp_parameters where name = @name

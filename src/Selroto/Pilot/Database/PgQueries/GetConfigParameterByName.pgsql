select value as VALUE from vcp_parameters where name = @name

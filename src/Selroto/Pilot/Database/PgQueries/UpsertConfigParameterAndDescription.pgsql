insert into vcp_parameters (name, value, description, xsdtype) values (@name, @value, @description, @xsdtype)
on conflict (name) do update set value = excluded.value, description = excluded.description, xsdtype = excluded.xsdtype

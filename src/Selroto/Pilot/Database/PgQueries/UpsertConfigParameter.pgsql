insert into vcp_parameters (name, value) values (@name, @value)
on conflict (name) do update set value = excluded.value

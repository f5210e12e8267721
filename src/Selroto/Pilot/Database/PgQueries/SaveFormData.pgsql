insert into plakat_data_struct (dnr, data) values (@dataNumber, cast(@formData as bytea))
on conflict (dnr) do update set data = excluded.data

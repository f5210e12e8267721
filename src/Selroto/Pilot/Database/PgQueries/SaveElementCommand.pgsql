insert into plakat_data_cmd (dnr, strdata) values (@dataNumber, @vizCommands)
on conflict (dnr) do update set strdata = excluded.strdata

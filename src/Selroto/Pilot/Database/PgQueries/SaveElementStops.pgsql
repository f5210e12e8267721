insert into plakat_stops (dnr, data) values (@dataNumber, cast(@stopEvents as bytea))
on conflict (dnr) do update set data = excluded.data

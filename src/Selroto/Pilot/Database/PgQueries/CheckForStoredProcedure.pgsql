select count(*) from pg_proc where proname = lower(@name)

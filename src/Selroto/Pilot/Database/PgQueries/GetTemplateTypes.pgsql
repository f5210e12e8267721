select pid as PID, navn as NAVN, used as USED from plakat_info order by navn collate "C", pid

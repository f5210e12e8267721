select cast(pid as bigint), navn from plakat_info where (@generatedOnly = 0 or has_template = 1) order by navn collate "C", pid

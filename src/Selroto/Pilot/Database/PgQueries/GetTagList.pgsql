select name as NAME, id as ID from tag order by name collate "C"

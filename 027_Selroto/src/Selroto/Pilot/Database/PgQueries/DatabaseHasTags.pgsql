select count(*) from tag

delete from changelog

delete from pre_authenticated_hosts where id = @id

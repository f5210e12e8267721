update pre_authenticated_hosts set uri = @uri, username = @username, password = @password where id = @id

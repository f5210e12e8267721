select id as ID, uri as URI, username as USERNAME, password as PASSWORD from pre_authenticated_hosts order by id

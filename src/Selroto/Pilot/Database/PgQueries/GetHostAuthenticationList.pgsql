select uri, username, password from pre_authenticated_hosts order by uri collate "C"

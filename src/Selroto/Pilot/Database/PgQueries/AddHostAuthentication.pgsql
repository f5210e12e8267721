insert into pre_authenticated_hosts (id, uri, username, password)
values (nextval('pre_authenticated_hosts_seq'), @uri, @username, @password)

insert into changelog (change_id, resource_id, resource_type, change_type, changed, changed_by)
values (nextval('seq_changelog_id'), @resourceId, @resourceType, @changeType, @changed, current_user)

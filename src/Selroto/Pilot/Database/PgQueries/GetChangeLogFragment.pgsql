select change_id as CHANGE_ID, resource_id as RESOURCE_ID, resource_type as RESOURCE_TYPE,
  change_type as CHANGE_TYPE, changed as CHANGED
from changelog
where (@lastKnownId = -1 or change_id >= @lastKnownId) and (@startId = -1 or change_id <= @startId)
order by change_id desc
limit @pageSize

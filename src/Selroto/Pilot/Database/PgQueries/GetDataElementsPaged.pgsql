select saved_date as SAVED_DATE, dnr as INSTANCE_ID, description as DESCRIPTION, pid as TEMPLATE_ID
from plakat_data
where (@templateId = -1 or pid = @templateId) and (@conceptId = -1 or konsept = @conceptId)
order by saved_date desc, dnr desc
offset @startIndex
limit (@endIndex - @startIndex)

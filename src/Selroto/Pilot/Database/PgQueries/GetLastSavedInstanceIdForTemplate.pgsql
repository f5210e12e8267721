select dnr as DNR from plakat_data where pid = @templateId order by saved_date desc, dnr desc limit 1

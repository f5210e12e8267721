select count(*) from plakat_data where upper(description) = @dataName and (@ignoreId <= 0 or dnr <> @ignoreId)

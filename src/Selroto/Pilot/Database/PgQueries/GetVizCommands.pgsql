select strdata as STRDATA from plakat_data_cmd where dnr = @dataNumber

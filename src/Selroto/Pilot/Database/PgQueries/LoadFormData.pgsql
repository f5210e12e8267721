select data from plakat_data_struct where dnr = @dataNumber

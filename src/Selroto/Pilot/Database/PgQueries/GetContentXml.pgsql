select content from plakat_data where dnr = @dataNumber

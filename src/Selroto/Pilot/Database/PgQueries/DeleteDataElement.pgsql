delete from plakat_data_cmd where dnr = @dataNumber;
delete from plakat_stops where dnr = @dataNumber;
delete from plakat_data_struct where dnr = @dataNumber;
delete from plakat_data where dnr = @dataNumber

select k.navn from plakat_data d join konsept k on k.kid = d.konsept where d.dnr = @dataNumber

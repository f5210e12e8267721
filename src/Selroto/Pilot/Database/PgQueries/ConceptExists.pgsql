select count(*) from konsept where upper(navn) = upper(@conceptName)

select count(*) from konsept where upper(navn) = @conceptName

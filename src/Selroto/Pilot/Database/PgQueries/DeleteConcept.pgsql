delete from konsept where kid = @conceptId

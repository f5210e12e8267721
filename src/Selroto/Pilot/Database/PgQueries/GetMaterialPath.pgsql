select default_material from konsept where kid = @conceptId

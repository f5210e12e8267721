update konsept set used = @active, audit_date = localtimestamp where kid = @conceptId

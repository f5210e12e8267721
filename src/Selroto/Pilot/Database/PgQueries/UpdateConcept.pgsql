update konsept set navn = @conceptName, used = @used, default_material = cast(@material as varchar),
  default_scene = @defaultScene, audit_date = localtimestamp
where kid = @conceptId

insert into konsept (kid, navn, used, active, default_material, default_scene, audit_date)
values (nextval('seq_concept'), @conceptName, 1, 1, @defaultMaterial, @defaultScene, localtimestamp)
returning kid

select nextval('seq_variant')

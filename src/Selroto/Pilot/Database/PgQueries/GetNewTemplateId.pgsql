select nextval('seq_gen_template_id')

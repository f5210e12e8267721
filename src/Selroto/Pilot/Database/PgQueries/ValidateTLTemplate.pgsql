select validate_tl_template(@templateId)

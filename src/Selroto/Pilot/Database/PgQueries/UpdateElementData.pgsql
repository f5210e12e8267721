update plakat_data set pid = @templateId, konsept = @conceptId, variant = @variantId, description = @description,
  status = @status, lib_template = @libTemplate, custom_stops = @customStops, content = @content,
  default_alternatives = @defaultAlternatives, content_data = @contentData, saved_date = localtimestamp
where dnr = @dataNumber

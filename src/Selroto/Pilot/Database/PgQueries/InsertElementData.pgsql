insert into plakat_data (dnr, pid, konsept, variant, description, status, lib_template, custom_stops, content,
  default_alternatives, content_data, saved_date)
values (nextval('seq_plakat_data'), @templateId, @conceptId, @variantId, @description, @status, @libTemplate, @customStops,
  @content, @defaultAlternatives, @contentData, localtimestamp)
returning dnr

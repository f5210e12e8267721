delete from variant where pid = @templateId and kid = @conceptId and vid = @variantId

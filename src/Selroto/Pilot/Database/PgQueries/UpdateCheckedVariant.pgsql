update variant set used = @active where pid = @templateId and kid = @conceptId and vid = @variantId

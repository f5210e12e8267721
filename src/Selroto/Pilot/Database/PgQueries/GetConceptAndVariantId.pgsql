select cast(k.kid as bigint) as KID, cast(v.vid as bigint) as VID
from plakat_variants pv
join konsept k on k.kid = pv.kid
join variant v on v.pid = pv.pid and v.kid = pv.kid
where pv.pid = @templateId and v.name = @variantName and k.navn = @conceptName

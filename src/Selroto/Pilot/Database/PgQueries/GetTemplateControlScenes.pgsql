select cs.cid as CID, cs.template_xml as TEMPLATE_XML
from variant_control_scenes vcs
join control_scenes cs on cs.cid = vcs.cid
where vcs.template_id = @templateId and vcs.concept_id = @conceptId
order by cs.cid

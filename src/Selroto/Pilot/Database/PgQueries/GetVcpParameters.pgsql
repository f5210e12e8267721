select name as NAME, value as VALUE, xsdtype as XSDTYPE, description as DESCRIPTION from vcp_parameters order by name collate "C"

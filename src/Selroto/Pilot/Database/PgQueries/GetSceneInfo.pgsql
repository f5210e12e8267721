select template_xml as TEMPLATE_XML from control_scenes where cid = @cid

using System.Collections.Generic;
using Selroto.Mse.MseClient.Common;
using Selroto.Utilities.General;

namespace Selroto.Mse.MseClient.Protocol
{
    public class PepTalkServer
    {
        private DomNode vdom;
        private readonly IDictionary<string, string> pathToUri = new Dictionary<string, string>();

        /// <summary>
        /// The default model is a single empty root entry named "/", so every path lookup starts
        /// from an existing root.
        /// </summary>
        public PepTalkServer() : this("<entry name='/'/>") { }

        /// <summary>
        /// Each successful edit enqueues one "*"-addressed notification here; nothing dequeues it
        /// in this class, so the caller must drain it or it keeps growing.
        /// </summary>
        private Queue<PlainTalkMessage> messages = new Queue<PlainTalkMessage>();
        public Queue<PlainTalkMessage> Messages{
            get { return messages; }
        }

        public PepTalkServer(string xml)
        {
            vdom = new DomNode(xml);
        }

        public bool PrettyPrint { get; set; }

        public DomNode Root
        {
            get { return vdom; }
        }

        /// <summary>
        ///  Process an input with structure similar to an Http request.
        ///  The first field is the instance (channel/request) identifier
        ///  The second field is the command. Valid commands are: copy, delete, ensure-path, get, uri, insert, move, replace, set, schedule and schedule-xml.
        ///  The remaining fields are the arguments.
        /// </summary>
        /// <param name="msg"> Command message (plaintalk) </param>
        /// <returns> Response message (plaintalk) </returns>
        public PlainTalkMessage ProcessMessage(PlainTalkMessage msg)
        {
            // Stays null for commands with no payload (delete, ensure-path), so the "ok" reply
            // then has exactly two fields.
            string result = null;
            try
            {
                // Three fields is the minimum for every command: instance id, command name and a
                // path. Handlers that need more check again themselves.
                ValidateParameterCount(msg, 3);
                switch (msg[1])
                {
                    case "copy":
                        result = HandleCopyMessage(msg);
                        break;
                    case "delete":
                        HandleDeleteMessage(msg);
                        break;
                    case "ensure-path":
                        HandleEnsurePath(msg);
                        break;
                    case "get":
                        result = HandleGetMessage(msg);
                        break;
                    case "uri":
                        result = HandleUriMessage(msg);
                        break;
                    case "insert":
                        result = HandleInsertMessage(msg);
                        break;
                    case "move":
                        result = HandleMoveMessage(msg);
                        break;
                    case "replace":
                        result = HandleReplaceMessage(msg);
                        break;
                    case "set":
                        result = HandleSetMessage(msg);
                        break;
                    case "schedule":
                        // Scheduling commands are echoed back unchanged instead of being answered
                        // with "ok", and they leave the model untouched.
                        return msg; // don't have pep talk object from scheduled xml list
                    case "schedule-xml":
                        return msg; // don't have pep talk object from scheduled xml list
                    default:
                        return new PlainTalkMessage(msg[0], "error", "unknown command: " + msg[1]);
                }
            }
            catch (DomException e)
            {
                // Only DomException becomes an "error" reply; any other exception thrown by a
                // handler reaches the caller of ProcessMessage.
                return new PlainTalkMessage(msg[0], "error", e.Message);
            }
            var response = new PlainTalkMessage(msg[0], "ok");
            if (result != null)
            {
                response.AddField(result);
            }
            return response;
        }

        public PlainTalkMessage ProcessMessage(params string[] fields)
        {
            return ProcessMessage(new PlainTalkMessage(fields));
        }

        internal void AddUri(string path, string uri)
        {
            // Dictionary.Add throws on a duplicate path, so each path can be mapped to a uri only
            // once.
            pathToUri.Add(path, uri);
        }

        ///<summary>
        /// [*,set,text, /top/second/actual_text, some-actual-text]
        /// [*,set,attribute, /top/first, attribute-to-change, my-new-attribute-value]
        /// [*,set,trailing-text, /top/first, some-trailing-text]
        /// 
        /// return: html escaped value of the attribute value if specified.
        /// 
        ///</summary>
        private string HandleSetMessage(PlainTalkMessage msg)
        {
            // Five fields cover text and trailing-text; the attribute form needs a sixth, the
            // value, which is checked inside its own branch.
            ValidateParameterCount(msg, 5);
            DomNode node = FindNode(msg[3]);
            string result = null;
            switch (msg[2])
            {
                case "text":
                    node.ChildText = msg[4];
                    messages.Enqueue(new PlainTalkMessage("*", "set", "text", msg[3], msg[4]));
                    break;
                case "attribute":
                    ValidateParameterCount(msg, 6);
                    node.SetAttribute(msg[4], msg[5], out result);
                    // When SetAttribute yields an escaped value, the notification carries that
                    // instead of the raw value, so listeners see what was actually stored.
                    messages.Enqueue(new PlainTalkMessage("*", "set", "attribute", msg[3], msg[4], (result != null) ? result : msg[5]));
                    break;
                case "trailing-text":
                    node.TrailingText = msg[4];
                    messages.Enqueue(new PlainTalkMessage("*", "set", "trailing-text", msg[3], msg[4]));
                    break;
                default:
                    throw new DomException("Unknown set argument: " + msg[2]);
            }
            return result; // html escaped
        }
        ///<summary>
        /// This command is used to ensure that a path exists in the data model. When data needs to be written to the data model, it is sometimes useful
        /// to just blindly place it in the data model at a specific location. This command allows the client to provide a full path and will expand the
        /// path as needed in order to be able to place data at the requested location. Nothing be removed by this command.
        /// </summary>
        private void HandleEnsurePath(PlainTalkMessage msg)
        {
            // Empty entries are dropped, so "/a//b/" and "a/b" both become ["a", "b"].
            var pathFields = msg[2].Split(new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
            string subpath = null;
            string nodeXml = string.Empty;
            string tailXml = string.Empty;
            var node = vdom;
            for (var i = 0; i < pathFields.Length; i++)
            {
                string nodeName = pathFields[i];
                // Existing levels are walked while they are found; from the first missing level
                // on, subpath stays set and every remaining level goes into one nested XML
                // fragment.
                if (subpath == null)
                {
                    var child = node.GetChild(nodeName);
                    if (child != null)
                    {
                        node = child;
                    }
                    else
                    {
                        // Example: for "/a/b/c" with only "a" present, the failure happens at i =
                        // 1 and subpath becomes "/a/b".
                        subpath = "/" + string.Join("/", pathFields, 0, i + 1);
                    }
                }
                if (subpath != null)
                {
                    if (i < pathFields.Length - 1)
                    {
                        // Intermediate levels are opened here and closed by tailXml, so the last
                        // level ends up as the innermost empty element.
                        nodeXml += "<entry name=\"" + nodeName + "\">";
                        tailXml += "</entry>";
                    }
                    else
                    {
                        string moved;
                        var xmlPart = nodeXml + "<entry name=\"" + nodeName + "\"/>" + tailXml;
                        // The whole missing branch is inserted in one call under the deepest
                        // existing node, so only one insert notification is sent. If every level
                        // already exists, nothing is inserted or queued.
                        node.InsertChild(xmlPart, null, Selroto.Collections.Trees.Where.Last, out moved);
                        messages.Enqueue(new PlainTalkMessage("*", "insert", subpath, "last", xmlPart));
                    }
                }
            }
        }
        ///<summary>
        /// [*,copy, /from/path, /to/copy/path, last|first|before|after ]
        ///</summary>
        private string HandleCopyMessage(PlainTalkMessage msg)
        {
            string result = null;
            ValidateParameterCount(msg, 5);
            var fromNode = FindNode(msg[2]);
            // The target path names the copy itself, which does not exist yet, so the lookup uses
            // its parent.
            var toNode = FindNode(msg[3].RemoveLastPathLevel()); // Copy to path will not exist 
            if (msg[4] == "last" || msg[4] == "first")
            {
                var where = msg[4] == "last" ? Selroto.Collections.Trees.Where.Last : Selroto.Collections.Trees.Where.First;
                // The source is serialised at full depth and parsed again, which gives a separate
                // subtree that is then renamed to the last path level.
                var copyNode = new DomNode(new XmlBuilder(fromNode, int.MaxValue).Xml);
                copyNode.Name = msg[3].GetLastPathLevel();
                var copied = toNode.InsertChild(copyNode, null, where, out result);
                // The notification path is built from the name the inserted node actually got,
                // which may differ from the requested name.
                var insertedPath = msg[3].RemoveLastPathLevel().AddPath(copied.Name);
                messages.Enqueue(new PlainTalkMessage("*", "insert", insertedPath, msg[4], (new XmlBuilder(copied, int.MaxValue)).Xml));
            }
            else if (msg[4] == "after" || msg[4] == "before")
            {
                ValidateParameterCount(msg, 6);
                var where = msg[4] == "after" ? Selroto.Collections.Trees.Where.After : Selroto.Collections.Trees.Where.Before;
                var copyNode = new DomNode(new XmlBuilder(fromNode, int.MaxValue).Xml);
                copyNode.Name = msg[3].GetLastPathLevel();
                var copied = toNode.InsertChild(copyNode, msg[5], where, out result);
                var insertedPath = msg[3].RemoveLastPathLevel().AddPath(copied.Name);
                messages.Enqueue(new PlainTalkMessage("*", "insert", insertedPath, msg[4], msg[5], new XmlBuilder(copied, int.MaxValue).Xml));
            }
            else
            {
                throw new DomException("Unknown position : " + msg[4] + ". first, last, before or after expected:");
            }
            return result;
        }
        ///<summary>
        ///  [*,delete,/top/first]
        ///</summary>
        private void HandleDeleteMessage(PlainTalkMessage msg)
        {
            // Deletion goes through the parent, so a path that does not exist still fails in
            // FindNode or RemoveChild rather than being ignored.
            var toDelete = FindNode(msg[2].RemoveLastPathLevel());
            toDelete.RemoveChild(msg[2].GetLastPathLevel());
            messages.Enqueue(new PlainTalkMessage("*", "delete", msg[2]));
        }

        ///<summary>
        ///  [*,insert,/top/first,last|first,path_name_no, new/element/unknown/subpath]
        ///  [*,insert,/top/first,after|before, reference_node_path, path_name_no, new/element/unknown/subpath]
        /// </summary>
        /// <param name="msg"></param>
        private string HandleInsertMessage(PlainTalkMessage msg)
        {
            ValidateParameterCount(msg, 5);
            string result = null;
            // msg[2] gives the location; only its parent is looked up and becomes the insertion
            // target. The new node's own name comes from the inserted XML.
            var parent = FindNode(msg[2].RemoveLastPathLevel());
            if (msg[3] == "last" || msg[3] == "first")
            {
                var where = msg[3] == "last" ? Selroto.Collections.Trees.Where.Last : Selroto.Collections.Trees.Where.First;
                // The parent variable is reused to hold the newly inserted node, so the XML and
                // name that follow describe the new child.
                parent = parent.InsertChild(msg[4], null, where, out result);
                var xml = new XmlBuilder(parent, int.MaxValue).Xml;
                var insertedPath = msg[2].RemoveLastPathLevel().AddPath(parent.Name);
                messages.Enqueue(new PlainTalkMessage("*", "insert", insertedPath, msg[3], xml));
            }
            else if (msg[3] == "after" || msg[3] == "before")
            {
                ValidateParameterCount(msg, 6);
                var where = msg[3] == "after" ? Selroto.Collections.Trees.Where.After : Selroto.Collections.Trees.Where.Before;
                parent = parent.InsertChild(msg[5], msg[4], where, out result);
                var xml = new XmlBuilder(parent, int.MaxValue).Xml;
                var insertedPath = msg[2].RemoveLastPathLevel().AddPath(parent.Name);
                messages.Enqueue(new PlainTalkMessage("*", "insert", insertedPath, msg[3], msg[4], xml));
            }
            else
            {
                throw new DomException("Unknown position : " + msg[3] + ". first, last, before or after expected:");
            }
            return result;
        }

        ///<summary>
        /// [*,replace,path,element]
        /// [*,replace,/,&lt;root>&lt;entry name="new_root"/>&lt;/root>]
        /// 
        /// Replace the entry denoted by path, with the xml element text given in element.
        ///</summary>
        private string HandleReplaceMessage(PlainTalkMessage msg)
        {
            ValidateParameterCount(msg, 4);
            string result = null;
            // Replacing "/" swaps the whole model and discards the old tree.
            if ("/".Equals(msg[2]))
            {
                vdom = new DomNode(msg[3]);
                messages.Enqueue(new PlainTalkMessage("*", "replace", "/", new XmlBuilder(vdom, int.MaxValue).Xml));
            }
            else
            {
                var toReplace = FindNode(msg[2].RemoveLastPathLevel());
                toReplace = toReplace.ReplaceChild(msg[3], msg[2].GetLastPathLevel(), out result);
                messages.Enqueue(new PlainTalkMessage("*", "replace", msg[2], new XmlBuilder(toReplace, int.MaxValue).Xml));
            }
            return result;
        }

        ///<summary>
        /// [*,move,/from/path, /to/move/path, first|last]
        /// [*,move,/from/path, /to/move/path, before|after, /new/path/from/reference/node]
        ///</summary>
        private string HandleMoveMessage(PlainTalkMessage msg)
        {
            ValidateParameterCount(msg, 5);
            string result = null;
            string subPath = null;
            string nameAttribute = null;
            var fromParent = FindNode(msg[2].RemoveLastPathLevel());
            var toParent = FindNode(msg[3].RemoveLastPathLevel());
            var moved = fromParent.GetChild(msg[2].GetLastPathLevel());

            // The check runs before anything is removed, so a rejected move leaves the tree
            // intact.
            if (PathMethods.IsVdomSubPathOf(msg[3], msg[2]))
            {
                throw new DomException("Unable to move a node below itself!");
            }

            // The position and the reference node are checked before the node is removed, so a
            // bad position or a missing reference (the moved node itself cannot be one) leaves the
            // tree intact.
            Selroto.Collections.Trees.Where where = default(Selroto.Collections.Trees.Where); // Need to be set to something, but will be overwritten in next step
            if (msg[4].Equals("first") || msg[4].Equals("last"))
            {
                where = msg[4].Equals("first") ? Selroto.Collections.Trees.Where.First : Selroto.Collections.Trees.Where.Last;
            }
            else if (msg[4].Equals("before") || msg[4].Equals("after"))
            {
                ValidateParameterCount(msg, 6);
                subPath = msg[5];
                where = msg[4].Equals("before") ? Selroto.Collections.Trees.Where.Before : Selroto.Collections.Trees.Where.After;
                DomNode reference;
                if (!toParent.ChildMap.TryGetValue(subPath, out reference) || reference == moved)
                {
                    throw new DomException("What? Unable to find node: " + subPath);
                }
            }
            else
            {
                throw new DomException("Unknown position : " + msg[4] + ". first, last, before or after expected:");
            }

            fromParent.RemoveChild(msg[2].GetLastPathLevel());
            // A move that also renames rewrites the "name" attribute before the node is serialised
            // for reinsertion.
            if (moved.Name != msg[3].GetLastPathLevel()) 
            {   // need to change name attribute
                moved.SetAttribute("name", msg[3].GetLastPathLevel(), out nameAttribute);
            }

            // The node is reinserted from its serialised XML, so a new node is created in the
            // target parent rather than the same object being attached.
            var inserted = toParent.InsertChild(new XmlBuilder(moved, int.MaxValue).Xml, subPath, where, out result);
            // A non-null result means the insert altered the name, so the notification path is
            // rebuilt from the node's actual name.
            var newPath = (result == null) ? msg[3] : msg[3].RemoveLastPathLevel().AddPath(inserted.Name);
            if (subPath == null)
            {
                messages.Enqueue(new PlainTalkMessage("*", "move", msg[2], newPath, msg[4], (new XmlBuilder(inserted, int.MaxValue)).Xml));
            }
            else
            {
                messages.Enqueue(new PlainTalkMessage("*", "move", msg[2], newPath, msg[4], msg[5], (new XmlBuilder(inserted, int.MaxValue)).Xml));
            }
            return result;
        }

        ///<summary>
        /// [*,get,/top]
        ///</summary>
        private string HandleGetMessage(PlainTalkMessage msg)
        {
            var nodeToGet = FindNode(msg[2]);
            var depth = int.MaxValue;
            if (msg.Count > 3)
            {
                // A fourth field starting with '<' is taken as an XML filter; an empty fourth
                // field makes this index throw IndexOutOfRangeException, which is not turned into
                // an error reply.
                if(msg[3][0] == '<'){
                  return new XmlBuilder(nodeToGet, msg[3]).Xml;
                }
                // A fourth field that is neither XML nor an integer is ignored and the full depth
                // is returned.
                if (int.TryParse(msg[3], out depth))
                {
                    return new XmlBuilder(nodeToGet, depth, PrettyPrint).Xml;
                }
            }
            return new XmlBuilder(nodeToGet, int.MaxValue, PrettyPrint).Xml;
          }

        ///<summary>
        /// return uri to get data context node from:
        /// [*,uri,some_path,return_uri]
        /// For nodes below data context nodes, the name of the node inside the data context node will be used in the url.
        ///</summary>
        private string HandleUriMessage(PlainTalkMessage msg)
        {
            var path = msg[2];
            string result;
            if (pathToUri.TryGetValue(path, out result))
            {
                return result;
            }
            throw new DomException("path not found: " + path);
        }

        private DomNode FindNode(string path)
        {
            var result = vdom.GetChild(path);
            if (result == null)
            {
                throw new DomException("path not found: " + path);
            }
            return result;
        }

        private void ValidateParameterCount(PlainTalkMessage msg, int count)
        {
            if (msg.Count < count)
            {
                throw new DomException("Too few arguments. Expected: " + count);
            }
        }
    }
}

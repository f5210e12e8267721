/*
 * Reads a scene-info XML document into typed properties: how the scene loads, its layer,
 * description, scene paths, state, location and its directors with keyframes. Each value is taken
 * by XPath from under /element/entry[@name='viz'] or from root attributes, once, in ParseDocument,
 * when a document is given to a constructor. Missing nodes leave empty strings or false rather
 * than throwing. CreateDefaultValueDictionary and GetSchemaFields query the stored document on
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Converters.Vdom
{
    public class SceneInfo : ISceneInfo, ISceneInfoBase
    {
        private readonly XDocument doc;
        private LoadMethod load;
        private string layerName = string.Empty;
        private string layerValue = string.Empty;
        private string description = string.Empty;
        private string scenePath = string.Empty;
        private List<Director> directors = new List<Director>();

        /// <summary>
        /// Leaves the document null; load then holds the enum default, Object, so IsTransitionLogic
        /// is true until Load is set.
        /// </summary>
        public SceneInfo()
        {
        }

        /// <summary>
        /// XDocument.Parse throws on malformed XML before any property is filled.
        /// </summary>
        public SceneInfo(string xml)
        {
            doc = XDocument.Parse(xml);
            ParseDocument();
        }

        public SceneInfo(XDocument sceneinfoXml)
        {
            doc = sceneinfoXml;
            ParseDocument();
        }

        public XDocument Document
        {
            get { return doc; }
        }

        public LoadMethod Load
        {
            get { return load; }
            set { load = value; }
        }

        public string LayerName
        {
            get { return layerName; }
            set { layerName = value; }
        }

        public string LayerValue
        {
            get { return layerValue; }
            set { layerValue = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string ScenePath
        {
            get { return scenePath; }
            private set { scenePath = value; }
        }

        public bool IsTransitionLogic
        {
            get { return Load == LoadMethod.Object; }
        }

        public string BackgroundScenePath { get; private set; }

        public string State { get; private set; }

        public string Location { get; private set; }

        public bool HasJumpToTag { get; private set; }

        /// <summary>
        /// Always "pilot1", the same tag whose presence GetHasJumpToTag checks.
        /// </summary>
        public string JumpToTag
        {
            get { return "pilot1"; }
        }

        public List<Director> Directors
        {
            get { return directors; }
        }

        /// <summary>
        /// Returns the schema's field elements; any exception while navigating, such as a null
        /// document, yields an empty list.
        /// </summary>
        public IEnumerable<XElement> GetSchemaFields()
        {
            try
            {
                return doc.Element("element").Element("schema").Elements("field");
            }
            catch (Exception)
            {
                return new List<XElement>();
            }
        }

        /// <summary>
        /// Takes the data entry's grandchild entries when any exist, else its direct entries. For
        /// data &gt; entry "g" &gt; entry "title", the result is {"title": its text}; when nesting
        /// exists, top-level leaves are left out.
        /// </summary>
        public IDictionary<string, string> CreateDefaultValueDictionary()
        {
            // SingleOrDefault throws if the root has more than one "data" entry.
            XElement dataEntry = Document.Elements("element").Elements("entry")
                .SingleOrDefault(entry => entry.NameAttribute() == "data");
            if (dataEntry == null)
            {
                return new Dictionary<string, string>();
            }

            IEnumerable<XElement> entries = dataEntry.XPathSelectElements("entry/entry");
            if (entries.Count() == 0)
            {
                entries = dataEntry.XPathSelectElements("entry");
            }
            // ToDictionary throws if two selected entries share a name.
            return entries.ToDictionary(entry => entry.NameAttribute(), entry => entry.Value);
        }

        protected void ParseDocument()
        {
            // Load is read first because layer name and value are only read for object loads; for
            // scene loads they stay as they were.
            load = GetLoadMethod(doc);
            if (load == LoadMethod.Object)
            {
                layerName = GetLayerName(doc);
                layerValue = GetLayerValue(doc);
            }
            description = GetDescription(doc);
            ScenePath = GetScenePath(doc);
            BackgroundScenePath = GetBackgroundScenePath(doc);
            State = GetState(doc);
            Location = GetLocation(doc);
            HasJumpToTag = GetHasJumpToTag(doc);
            directors = GetDirectors(doc);
            GetSchemaFields();
        }

        /// <summary>
        /// Only the exact, case-sensitive text "object" gives Object; any other text or a missing
        /// node gives Scene.
        /// </summary>
        private static LoadMethod GetLoadMethod(XDocument root)
        {
            XPathNodeIterator iterator = root.CreateNavigator().Select("/element/entry[@name='viz']/entry[@name='load']/text()");
            if (iterator.MoveNext() && iterator.Current.Value.Equals("object"))
            {
                return LoadMethod.Object;
            }
            return LoadMethod.Scene;
        }

        private static string GetLayerName(XDocument root)
        {
            XPathNodeIterator iterator = root.CreateNavigator().Select("/element/entry[@name='viz']/entry[@name='layer']/text()");
            if (iterator.MoveNext())
            {
                return iterator.Current.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// The layer value is the root element's own name attribute, not a viz entry.
        /// </summary>
        private static string GetLayerValue(XDocument root)
        {
            if (root.Root.Attribute("name") != null)
            {
                return root.Root.Attribute("name").Value;
            }
            return string.Empty;
        }

        private static string GetDescription(XDocument root)
        {
            if (root.Root.Attribute("templatedescription") != null)
            {
                return root.Root.Attribute("templatedescription").Value;
            }
            return string.Empty;
        }

        private static string GetScenePath(XDocument root)
        {
            XPathNodeIterator iterator = root.CreateNavigator().Select("/element/entry[@name='viz']/entry[@name='front']/entry[@name='scene']/text()");
            if (iterator.MoveNext())
            {
                return iterator.Current.Value;
            }
            return string.Empty;
        }

        private static string GetBackgroundScenePath(XDocument root)
        {
            XPathNodeIterator iterator = root.CreateNavigator().Select("/element/entry[@name='viz']/entry[@name='background_scene']/text()");
            if (iterator.MoveNext())
            {
                return iterator.Current.Value;
            }
            return string.Empty;
        }

        private static string GetState(XDocument root)
        {
            XPathNodeIterator iterator = root.CreateNavigator().Select("/element/entry[@name='viz']/entry[@name='state']/text()");
            if (iterator.MoveNext())
            {
                return iterator.Current.Value;
            }
            return string.Empty;
        }

        private static string GetLocation(XDocument root)
        {
            XPathNodeIterator iterator = root.CreateNavigator().Select("/element/entry[@name='viz']/entry[@name='location']/text()");
            if (iterator.MoveNext())
            {
                return iterator.Current.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// True only when the pilot1 flag's text is exactly "true".
        /// </summary>
        private static bool GetHasJumpToTag(XDocument root)
        {
            return root.CreateNavigator().SelectSingleNode("/element/entry[@name='viz']/entry[@name='directors']/entry[@name='namedkeyframes']/entry[@name='exists']/entry[@name='pilot1' and text()='true']") != null;
        }

        /// <summary>
        /// Every child element of the directors entry becomes a Director except "namedkeyframes",
        /// which holds the tag flags read by GetHasJumpToTag.
        /// </summary>
        private static List<Director> GetDirectors(XDocument root)
        {
            var result = new List<Director>();
            XPathNavigator directorsNode = root.CreateNavigator().SelectSingleNode("/element/entry[@name='viz']/entry[@name='directors']");
            if (directorsNode == null)
            {
                return result;
            }

            foreach (XPathNavigator directorNode in directorsNode.SelectChildren(XPathNodeType.Element))
            {
                // XPathNavigator.GetAttribute returns an empty string for a missing attribute, so
                // absent names, directions and types come through as "".
                string name = directorNode.GetAttribute("name", string.Empty);
                if (name == "namedkeyframes")
                {
                    continue;
                }

                var director = new Director();
                director.Name = name;
                XPathNavigator keyframesNode = directorNode.SelectSingleNode("entry[@name='keyframes']");
                if (keyframesNode != null)
                {
                    foreach (XPathNavigator keyframeNode in keyframesNode.SelectChildren(XPathNodeType.Element))
                    {
                        var keyframe = new Keyframe();
                        keyframe.Name = keyframeNode.GetAttribute("name", string.Empty);
                        double time;
                        // Time is parsed with the invariant culture, so "1.5" means one and a half
                        // on every machine; an unparsable or missing time leaves Time as Keyframe
                        // sets it.
                        if (double.TryParse(keyframeNode.GetAttribute("time", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out time))
                        {
                            keyframe.Time = time;
                        }
                        keyframe.Direction = keyframeNode.GetAttribute("direction", string.Empty);
                        keyframe.Type = keyframeNode.GetAttribute("type", string.Empty);
                        director.Keyframes.Add(keyframe);
                    }
                }
                result.Add(director);
            }
            return result;
        }

        public enum LoadMethod
        {
            Object = 0,
            Scene = 1,
        }
    }
}

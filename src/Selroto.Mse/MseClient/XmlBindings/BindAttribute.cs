namespace Selroto.Mse.MseClient.XmlBindings
{
    /// <summary>
    /// Binds the value of a attribute of the current node to a property of type string.
    /// </summary>
    public class BindAttribute : BindBase
    {
        public BindAttribute(string attributeName)
        {
                 AttributeName = attributeName;
        }

        /// <summary>
        /// Gets or sets the relative path (from the XmlScope) to the binding. This path may include
        /// element names (e.g. "Root/Node1/Node2") and the "@" placeholders to indicate which 
        /// attribute name to bind to.
        /// </summary>
        public string SubPath
        {
            // The value is kept in BindBase, so the base class and this property always read the
            // same path.
            get { return base.SubPath; }
            set { base.SubPath = value; }
        }

        internal string AttributeName { get; private set; }

        /// <summary>
        /// Fills the specified data into the bound property.
        /// </summary>
        /// <param name="xmlParser">The XmlParser to fetch the data from.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        internal override void FillData(XmlParser.VdomParser xmlParser, ListenerTree.ElementDispatcher dispatcher)
        {
            // A missing attribute is documented to return the empty string, so the bound property
            // gets "" rather than null when the node lacks the attribute.
            SetValue(xmlParser.GetAttributeValue(AttributeName), dispatcher.Receiver);
        }
    }
}

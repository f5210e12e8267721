namespace Selroto.Mse.Directory.Model
{
    using Selroto.Mse.MseClient.XmlBindings;
    using Selroto.Mse.MseClient.XmlParser;

    using System;

    /// <summary>Instanciates directory item models depending on element type and depth.</summary>
    public class ShowDirectoryItemModelFactory : IElementFactory
    {
        /// <summary>Create an element depending on the context in the parser.</summary>
        /// <param name="xmlParser">The xml parser.</param>
        /// <returns>An object instance corresponding to the current xml element.</returns>
        public object CreateElement(VdomParser xmlParser)
        {
            switch (xmlParser.NodeTag)
            {
                case "entry":
                    // Entries named "*.show" are not created as items; only "ref" elements and
                    // other "entry" elements become items.
                    if (xmlParser.NodeName.EndsWith(".show"))
                    {
                        return null;
                    }

                    break;

                case "ref":
                    return new ShowDirectoryItemModel();

                default:
                    // Any other tag is ignored.
                    return null;
            }

            return new ShowDirectoryItemModel();
        }
    }
}

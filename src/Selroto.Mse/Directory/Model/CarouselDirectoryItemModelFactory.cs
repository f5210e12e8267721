namespace Selroto.Mse.Directory.Model
{
    using Selroto.Mse.MseClient.XmlBindings;
    using Selroto.Mse.MseClient.XmlParser;

    using System;

    /// <summary>Instanciates directory item models depending on element type and depth.</summary>
    public class CarouselDirectoryItemModelFactory : IElementFactory
    {
        /// <summary>Create an element depending on the context in the parser.</summary>
        /// <param name="xmlParser">The xml parser.</param>
        /// <returns>An object instance corresponding to the current xml element.</returns>
        public object CreateElement(VdomParser xmlParser)
        {
            string tag = xmlParser.NodeTag;
            // Depth 2 is the carousel entry itself. At depth 3 only "playlist" and "pool" nodes
            // become items, matched without regard to case; every other element returns null,
            // which the parser treats as one to ignore.
            if (tag == "entry" && xmlParser.Depth == 2)
            {
                return new CarouselDirectoryItemModel();
            }
            else if (xmlParser.Depth == 3)
            {
                if (xmlParser.NodeName.Equals("playlist", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new CarouselDirectoryItemModel();
                }
                else if (xmlParser.NodeName.Equals("pool", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new CarouselDirectoryItemModel();
                }
            }

            return null;
        }
    }
}

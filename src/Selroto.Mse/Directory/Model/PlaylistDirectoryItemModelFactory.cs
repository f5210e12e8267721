namespace Selroto.Mse.Directory.Model
{
    using Selroto.Mse.MseClient.XmlBindings;
    using Selroto.Mse.MseClient.XmlParser;

    using System;

    /// <summary>Instanciates directory item models depending on element type and depth.</summary>
    public class PlaylistDirectoryItemModelFactory : IElementFactory
    {
        /// <summary>Create an element depending on the context in the parser.</summary>
        /// <param name="parser">The xml parser.</param>
        /// <returns>An object instance corresponding to the current xml element.</returns>
        public object CreateElement(VdomParser parser)
        {
            // Elements whose names begin with "image_path" are skipped; every other child element
            // becomes a directory item.
            if (parser.NodeName.StartsWith("image_path"))
            {
                return null;
            }
            return new PlaylistDirectoryItemModel();
        }
    }
}

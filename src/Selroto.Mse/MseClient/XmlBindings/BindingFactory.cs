using Selroto.Mse.MseClient.XmlParser;

namespace Selroto.Mse.MseClient.XmlBindings
{
    /// <summary>
    /// Defines object which can create instances from XMLModel
    /// </summary>
    public interface IElementFactory
    {
        /// <summary>
        /// Creates the object for the element the parser is currently on.
        /// </summary>
        object CreateElement(VdomParser parser);
    }

    /// <summary>
    /// Provides type info as well as object creation routines for VDOM parser
    /// </summary>
    public interface IElementFactoryEx : IElementFactory
    {
        /// <summary>
        /// Lets the parser learn the type of the element it is on, separately from creating the
        /// object.
        /// </summary>
        System.Type GetElementType(VdomParser parser);
    }
}

using System.Collections.Generic;

namespace Selroto.Vdf.Converters.Vdom
{
    /// <summary>
    /// Rudimentary representation 
    /// of a VIZ layer.
    /// </summary>
    public class Layer
    {
        public Layer(string name, params string[] alternatives)
        {
            Name = name;
            // Copies the alternatives into a new list; throws if null is passed explicitly as the
            // array.
            Alternatives = new List<string>(alternatives);
        }

        /// <summary>
        /// Gets the alternatives for this layer.
        /// </summary>
        /// <value>The alternatives.</value>
        public IList<string> Alternatives
        {
            get; 
            private set;
        }

        /// <summary>
        /// Gets or sets the name of the layer.
        /// </summary>
        public string Name
        {
            get;
            set;
        }
    }
}

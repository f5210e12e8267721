namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// A model element supporting display attributes that convey extra information, typically to be displayed in a GUI.
    /// </summary>
    public interface IDisplayable
    {
        /// <summary>
        /// Gets the DisplayAttributes for this element.
        /// </summary>
        DisplayAttributes DisplayAttributes { get; }
    }
}

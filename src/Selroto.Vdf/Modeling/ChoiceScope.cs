using System.Diagnostics.CodeAnalysis;

namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// Defines the scope of the validation of the values of a MonoValueField with defined choices.
    /// </summary>
    public enum ChoiceScope
    {
        /// <summary>
        /// Used by default. The defined choices are suggestions, and the user can use any custom value not specified in the choices.
        /// </summary>
        Suggest,
        /// <summary>
        /// The user can only choose values that are in the specified choices.
        /// </summary>
        Limit,
    }
}

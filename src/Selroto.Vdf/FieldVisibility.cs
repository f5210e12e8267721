using System;


namespace Selroto.Vdf
{
    /// <summary>
    /// Indicates the visibility properties of this field. This is intended for 
    /// controller control panels to be able to render custom or simplified views.
    /// </summary>
    [Flags]
    public enum FieldVisibility
    {
        /// <summary>
        /// Always visible
        /// </summary>
        Visible = 0,
        /// <summary>
        /// Only visible if a value exists.
        /// </summary>
        VisibleIfChanged = 0x1,
        /// <summary>
        /// Only visible based on a check box or similar.
        /// </summary>
        InitiallyHidden = 0x2,
        /// <summary>
        /// Never visible to the user.
        /// </summary>
        Hidden = 0x3,        
    }
}

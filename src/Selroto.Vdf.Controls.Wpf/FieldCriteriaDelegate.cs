using System;
using System.Windows.Controls;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf
{
    /// <summary>
    /// Delegate used in order to decouple mandatory marker criteria from the rendering of the field marker.
    /// </summary>
    public delegate bool FieldCriteriaDelegate(Field field);
}

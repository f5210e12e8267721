using System.Windows;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.APISuggestion
{
    /// <summary>
    /// Abstraction for providing data templates for specified fields.
    /// </summary>
    internal interface IFieldDataTemplateProvider
    {
        /// <summary>
        /// Matches the specified <paramref name="field"/> and if matching, returns
        /// the <see cref="DataTemplate"/> that should be used as view for the field.
        /// </summary>
        /// <returns>A data template instance, if the field matched, otherwise null.</returns>
        DataTemplate GetItemTemplate(Field field, out FieldVm fieldVm);
    }
}

/*
 * Selects whether boolean values are combined with And or Or.
 */
namespace Selroto.Vdf.Controls.Wpf.Converter
{
    public enum BooleanToVisibilityOperatorEnum
    {
        And,
        Or
    }
}

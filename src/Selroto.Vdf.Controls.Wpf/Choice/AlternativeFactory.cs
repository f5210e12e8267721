using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.Choice
{
    /// <summary>
    /// Creates the view model of an alternative: one with a sub-choice gets a
    /// <see cref="SubChoiceAlternativeVm"/>, any other a <see cref="AlternativeSingleCheckVm"/>.
    /// </summary>
    public static class AlternativeFactory
    {
        public static AlternativeVmBase CreateAlternativeVm(Alternative alternative, FieldVm parentField)
        {
            if (alternative.SubChoice != null)
                return new SubChoiceAlternativeVm(alternative, parentField);
            return new AlternativeSingleCheckVm(alternative, parentField);
        }
    }
}

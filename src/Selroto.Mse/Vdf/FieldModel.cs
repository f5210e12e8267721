using Selroto.Mse.MseClient.Common;

namespace Selroto.Mse.Vdf
{
    /// <summary>
    /// Event delegate for changes to a value in a FieldModel.
    /// It transmits the name of the field and the new value.
    /// </summary>
    public delegate void FieldValueChangedEventHandler(string name, string newValue);
}

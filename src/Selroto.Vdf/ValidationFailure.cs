namespace Selroto.Vdf
{
    /// <summary>
    /// One validation failure, passed to the validation failure sink.
    /// </summary>
    public class ValidationFailure
    {
        /// <summary>
        /// This is the error message that wil be displayed to the user
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// This field contains the name of the field that contains the invalid value
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// This field contains the value of the element that contains the invalid value
        /// </summary>
        public string Value { get; set; }

        public override string ToString()
        {
            // Shows only the message; FieldName and Value are not included.
            return ErrorMessage;
        }
    }
}

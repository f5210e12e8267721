namespace Selroto.Vdf
{
    /// <summary>
    /// Sink for validation events.
    /// </summary>
    public interface IValidationFailureSink
    {
        /// <summary>
        /// Indicates whether validation should stop as soon as possible. Typically set by the validation code, not the user.
        /// </summary>
        bool StopValidating { get; }

        /// <summary>
        /// Called each time validation fails.
        /// </summary>
        /// <param name="failure">An instance of ValidationFailure representing the failure.</param>
        void ValidationFailed(ValidationFailure failure);
    }
}

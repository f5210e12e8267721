namespace Selroto.Vdf
{
    /// <summary>
    /// A validation type stopping on first failure. This class is viral, i.e. it
    /// will always say that it wants to stop.
    /// </summary>
    internal class StopOnFirstFailureSink : IValidationFailureSink
    {
        /// <summary>
        /// Always asks to stop, so any sink wrapped with this one stops on the first failure.
        /// </summary>
        public bool StopValidating { get { return true; } }

        /// <summary>
        /// Failures are thrown away on purpose; callers get only the boolean result.
        /// </summary>
        public void ValidationFailed(ValidationFailure failure)
        {
        }
    }
}

namespace Selroto.Vdf
{
    /// <summary>
    /// Indicates that an object can validate itself.
    /// </summary>
    public interface IValidating
    {
        /// <summary>
        /// Performs validation on this object and returns true if the object is valid, otherwise false.
        /// </summary>
        /// <param name="sink">Optional parameter referring to a class that implements IValidationFailureSink, a way to get a detailed description of validation failures.</param>
        /// <returns>True if the object is valid, otherwise false.</returns>
        bool IsValid(IValidationFailureSink sink = null);
    }
}

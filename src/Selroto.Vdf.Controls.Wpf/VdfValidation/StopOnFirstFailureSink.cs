/*
 * Discards every failure and always reports StopValidating as true, signalling validation to halt
 * after the first failure.
 */
namespace Selroto.Vdf.Controls.Wpf.VdfValidation {
    class StopOnFirstFailureSink : IValidationFailureSink {
        public bool StopValidating {
            get {
                return true;
            }
        }

        public void ValidationFailed(ValidationFailure failure) {}
    }
}

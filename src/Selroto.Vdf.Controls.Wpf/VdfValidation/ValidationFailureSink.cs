/*
 * Gathers every validation failure into an observable collection that bindings can watch, and
 * never asks validation to stop.
 */
using System.Collections.ObjectModel;

namespace Selroto.Vdf.Controls.Wpf.VdfValidation {
    public class ValidationFailureSink : IValidationFailureSink {
        readonly ObservableCollection<ValidationFailure> failures = new ObservableCollection<ValidationFailure>();

        public bool StopValidating {
            get {
                return false;
            }
        }

        public ObservableCollection<ValidationFailure> Failures {
            get {
                return failures;
            }
        }

        /// <summary>
        /// Each call appends its failure, including repeats, and no check for duplicates or null is
        /// made.
        /// </summary>
        public void ValidationFailed( ValidationFailure failure ) {
            Failures.Add( failure );
        }
    }
}

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// An error reported by the profile configuration. A listener that deals with it sets
    /// <see cref="Handled"/>, so the view model does not report it again.
    /// </summary>
    public class ErrorHandledEventArgs : System.EventArgs
    {
        public ErrorHandledEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// The text of the error.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Gets/sets whether a listener has dealt with the error.
        /// </summary>
        public bool Handled { get; set; }
    }
}

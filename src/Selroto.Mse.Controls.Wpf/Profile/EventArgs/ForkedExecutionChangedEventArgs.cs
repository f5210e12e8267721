using System;

namespace Selroto.Mse.Controls.Wpf.Profile.EventArgs
{
    /// <summary>
    /// Event args for a change of forked execution.
    /// </summary>
    public class ForkedExecutionChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// A <see cref="bool"/> indicating whether or not we are now forked.
        /// </summary>
        public bool IsForkedExecution { get; set; }
    }
}

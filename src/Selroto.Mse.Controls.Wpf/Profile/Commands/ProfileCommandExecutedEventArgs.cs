using System;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
    /// <summary>
    /// Eventargs describing a profile command that has been executed.
    /// </summary>
    public class ProfileCommandExecutedEventArgs : System.EventArgs
    {
        private readonly ProfileCommandBase executedCommand;
        private readonly object parameter;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="executedCommand">Which command was executed.</param>
        /// <param name="parameter">Which parameter was used for execution.</param>
        public ProfileCommandExecutedEventArgs(ProfileCommandBase executedCommand, object parameter)
        {
            // Parameter may be null; the command may not.
            if (executedCommand == null) { throw new ArgumentNullException("executedCommand"); }
            this.executedCommand = executedCommand;
            this.parameter = parameter;
        }

        /// <summary>
        /// Which command was executed.
        /// </summary>
        public ProfileCommandBase ExecutedCommand
        {
            get
            {
                return executedCommand;
            }
        }

        /// <summary>
        /// Which parameter was used for execution.
        /// </summary>
        public object Parameter
        {
            get
            {
                return parameter;
            }
        }
    }
}
